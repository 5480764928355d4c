/*
 * Extends HttpResponse with one string, id_coda_next, taken from the matching key.
 */
using Valsaria.Utils;
using Valsaria.Entities;
using Prometheus.Core.Entities;

namespace Prometheus.Core.Entities
{
    public class CassaSuccessivoHttpResponse : HttpResponse
    {
        public string id_coda_next { get; set; }
    }

}
