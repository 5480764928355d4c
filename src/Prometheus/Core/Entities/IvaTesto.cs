/*
 * Plain holder of three strings. ProdottoPrenotazione keeps one as iva_testo.
 */
namespace Prometheus.Core.Entities
{
    public class IvaTesto
    {
        public string id { get; set; }
        public string testo { get; set; }
        public string valore { get; set; }
    }
}
