/*
 * Plain holder of five strings for one banner image entry. Wheel keeps a list of these.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    public class BannerImage
    {
        public string file { get; set; }
        public string file_path { get; set; }
        public string detail_file_path { get; set; }
        public string premio { get; set; }
        public string premio_testo { get; set; }
    }
}
