/*
 * Carries one string, bt_token, on the HttpResponse base.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class BraintreeTokenHttpResponse:HttpResponse
    {
        public string bt_token { get; set; }
    }
}
