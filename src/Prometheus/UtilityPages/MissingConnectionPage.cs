using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Themes;
using Prometheus.UtilityPages.Core;

namespace Prometheus.UtilityPages {
    /// <summary>
    /// Shown when the app has never loaded its settings. The refresh button starts the first load
    /// again, as the app does on launch.
    /// </summary>
    public class MissingConnectionPage : IThemedPage {

        public Page GetThemedPage(params object[] args)
        {
            var courtesy = new CourtesyView(Strings.Get("ConnectionError"), "image_404.png", true);
            courtesy.RefreshClicked += (sender, e) =>
            {
                Application.Current.MainPage = new Valsaria.UI.Pages.NavigationPage(new Navigation.FirstLoadPage()) { BarTextColor = Color.FromHex("#D3DEDE"), BarBackgroundColor = Color.FromHex("#69BFBB") };
            };

            return new ContentPage { Content = courtesy };
        }
    }
}
