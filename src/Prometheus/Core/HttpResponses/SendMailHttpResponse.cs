/*
 * Carries one string, form, on the HttpResponse base.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SendMailHttpResponse:HttpResponse
    {
        public string form { get; set; }
    }
}
