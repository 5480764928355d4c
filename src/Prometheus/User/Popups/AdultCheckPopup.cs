/*
 * Theme factory for the boolean age-check popup. Any value of Configs.CurrentTheme, 1 or unknown,
 * yields the first theme's AdultCheckPopup, and the arguments are ignored.
 */
using Prometheus.Core;
using Valsaria.UI.Themes;
using AdultCheckPopup1 = Prometheus.FirstTheme.User.Popups.AdultCheckPopup;

namespace Prometheus.User.Popups
{
    public class AdultCheckPopup : Valsaria.UI.Themes.IThemedPopupForResult<bool>
    {
        public Valsaria.UI.Pages.IPopupForResult<bool> GetThemedPopup(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                case 1:
                default:
                    return new AdultCheckPopup1();
            }
        }
    }
}
