/*
 * Holds the VideoGallery list under gallerie_video, plus a titolo and a testo string.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class VideoGalleryHttpResponse : HttpResponse
    {
        public List<VideoGallery> gallerie_video { get; set; }
        public string titolo { get; set; }
        public string testo { get; set; }
    }
}
