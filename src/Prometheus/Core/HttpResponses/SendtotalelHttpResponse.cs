/*
 * Carries one string, totale, so parse it before numeric use.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SendtotalelHttpResponse:HttpResponse
    {
        public string totale { get; set; }
    }
}
