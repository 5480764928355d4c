/*
 * Holds the AppGallery list under gallerie, together with a titolo and a testo string.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class GalleryHttpResponse : HttpResponse
    {
        public List<AppGallery> gallerie { get; set; }
        public string titolo { get; set; }
        public string testo { get; set; }

    }

}
