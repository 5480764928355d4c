/*
 * Carries one search hit as strings, with a colour read from Configs.ColorCycler each time the
 * property is read.
 */
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    public class SearchResult
    {
        public string testo { get; set; }
        public string sottotitolo { get; set; }
        public string titolo { get; set; }
        public string tipo { get; set; }
        public string url { get; set; }
        public string id_elemento { get; set; }
        public string color => Configs.ColorCycler;
    }
}
