/*
 * Response type that adds one EventoP payload, evento, to HttpResponse.
 */
using Valsaria.Utils;

namespace Prometheus.Product
{
    public class EventoHttpResponse : HttpResponse
    {
        public EventoP evento { get; set; }
    }
}
