/*
 * Carries one string, id_cliente, on the HttpResponse base.
 */
using Newtonsoft.Json;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SaveCustomerHttpResponse:HttpResponse
    {
        public string id_cliente { get; set; }
    }
}
