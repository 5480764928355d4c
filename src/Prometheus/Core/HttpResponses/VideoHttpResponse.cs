/*
 * Holds a single Video read from the video key.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class VideoHttpResponse : HttpResponse
    {
        public Video video { get; set; }
    }
}
