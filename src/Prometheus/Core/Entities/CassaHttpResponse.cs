/*
 * Extends HttpResponse with a Cassa, an active flag, two counts and the next id kept as strings,
 * and a Coda read from cliente.
 */
using Valsaria.Utils;
using Valsaria.Entities;
using Prometheus.Core.Entities;

namespace Prometheus.Core.Entities
{
    public class CassaHttpResponse : HttpResponse
    {
        public Cassa cassa { get; set; }
        public bool attivo_incassa { get; set; }
        public string quanti_coda { get; set; }
        public string quanti_gestione { get; set; }
        public string id_coda_next { get; set; }
        public Coda cliente { get; set; }
    }

}
