/*
 * Carries two strings, title and url, on the HttpResponse base.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class WebPageHttpResponse : HttpResponse
    {
        public string title { get; set; }
        public string url { get; set; }
    }
}
