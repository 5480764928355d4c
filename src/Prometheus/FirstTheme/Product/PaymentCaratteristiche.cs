/*
 * Plain data holder for an id and three integer values, without behaviour.
 */
namespace Prometheus.FirstTheme.Product
{
    public class PaymentCaratteristiche
    {
        public string id { get; set; }
        public int consegna { get; set; }
        public int ritiro_in_sede { get; set; }
        public int checkin { get; set; }
    }
}
