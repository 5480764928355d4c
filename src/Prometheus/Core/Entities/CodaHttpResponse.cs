/*
 * Extends HttpResponse with two booleans, four string values and one nested Coda. Counts and waits
 * arrive as strings and need parsing before arithmetic.
 */
using Valsaria.Utils;
using Valsaria.Entities;
using Prometheus.Core.Entities;

namespace Prometheus.Core.Entities
{
    public class CodaHttpResponse : HttpResponse
    {
        public bool can_coda { get; set; }
        public bool tuo_turno { get; set; }
        public string quanti_coda { get; set; }
        public string attesa { get; set; }
        public string numero_servito { get; set; }
        public string cassa { get; set; }
        public Coda coda { get; set; }
    }
}
