/*
 * Carries one string, gift_code, on the HttpResponse base.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class CreditTransferHttpResponse : HttpResponse
    {
        public string gift_code { get; set; }
    }
}
