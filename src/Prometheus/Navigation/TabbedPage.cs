/*
 * Chooses the tabbed root page for the current theme: on iOS a native tabbed page, elsewhere a
 * shared custom one, both colored with index 0 of the main and text color lists.
 */
using FFImageLoading.Forms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Valsaria;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Navigation
{
    public class TabbedPage : IThemedPage
    {
        /// <summary>
        /// Holds the most recently built page through its badge interface; each GetThemedPage call
        /// replaces it.
        /// </summary>
        private IBadgedTabbedPage _badgedTabbedPage;
        public Page GetThemedPage(params object[] args)
        {
            switch (global::Prometheus.Core.Configs.CurrentTheme)
            {
                case 0:
                default:
                    // The check compares against lowercase "ios" from Valsaria.Configs.DeviceOs;
                    // any other value, including a different casing, takes the shared page.
                    if(Valsaria.Configs.DeviceOs == "ios"){
                        var nativePage = new global::Prometheus.FirstTheme.Navigation.NativeTabbedPage()
                        {
                            MainColor = global::Prometheus.Core.Configs.MainColors[0],
                            TextColor = global::Prometheus.Core.Configs.TextColors[0],
                        };
                        _badgedTabbedPage = nativePage;
                        return nativePage;
                    }else{
                        var customPage = new global::Prometheus.FirstTheme.Navigation.SharedTabbedPage()
                        {
                            MainColor = global::Prometheus.Core.Configs.MainColors[0],
                            TextColor = global::Prometheus.Core.Configs.TextColors[0],
                        };
                        _badgedTabbedPage = customPage;
                        return customPage;
                    }
            }
        }
    }
}
