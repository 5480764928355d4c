/*
 * Theme factory for a popup that returns a string result. Whatever Configs.CurrentTheme holds, it
 * builds the first theme's CheckPasswordPopup and ignores the arguments.
 */
using Prometheus.Core;
using Valsaria.UI.Themes;
using CheckPasswordPopup1 = Prometheus.FirstTheme.User.Popups.CheckPasswordPopup;

namespace Prometheus.User.Popups
{
    public class CheckPasswordPopup : Valsaria.UI.Themes.IThemedPopupForResult<string>
    {
        public Valsaria.UI.Pages.IPopupForResult<string> GetThemedPopup(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                case 1:
                default:
                    return new CheckPasswordPopup1();
            }
        }
    }
}
