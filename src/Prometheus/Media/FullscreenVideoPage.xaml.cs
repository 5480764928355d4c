/*
 * Full-screen page that stores a video URL and uses itself as the binding context for its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Media
{
    public partial class FullscreenVideoPage : ContentPage
    {
        public string VideoUrl { get; set; } = "";

        public FullscreenVideoPage(string videoUrl)
        {
            VideoUrl = videoUrl;
            BindingContext = this;
            InitializeComponent();
        }

    }
}
