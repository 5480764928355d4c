/*
 * Wraps a single Movimento in movimento.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class VerifyLinkHttpResponse : HttpResponse
    {
        public Movimento movimento { get; set; }
    }
}
