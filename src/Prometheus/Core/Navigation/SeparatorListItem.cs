/*
 * A separator entry with one flag, linea, which defaults to false.
 */
namespace Prometheus.Core.Navigation {
    public class SeparatorListItem {
        public bool linea { get; set; }
    }
}
