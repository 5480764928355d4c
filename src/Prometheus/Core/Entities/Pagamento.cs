/*
 * Payment option record with two strings and three ints: ritiro_in_sede, consegna and checkin.
 * Each int defaults to 0.
 */
namespace Prometheus.Core.Entities
{
    public class Pagamento
    {
        public string ecommerce { get; set; }
        public string id { get; set; }
        public string metodo { get; set; }
        public int ritiro_in_sede { get; set; }
        public int consegna { get; set; }
        public int checkin { get; set; }
    }
}
