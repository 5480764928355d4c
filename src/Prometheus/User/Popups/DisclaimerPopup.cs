/*
 * Theme factory that builds the disclaimer popup from the text passed as the first argument and
 * returns its boolean result source. Every theme value resolves to the first theme's
 * DisclaimerPopup.
 */
using System;
using Prometheus.Core;
using Valsaria.UI.Themes;
using DisclaimerPopup1 = Prometheus.FirstTheme.User.Popups.DisclaimerPopup;

namespace Prometheus.User.Popups
{
    public class DisclaimerPopup : Valsaria.UI.Themes.IThemedPopupForResult<bool>
    {
        public Valsaria.UI.Pages.IPopupForResult<bool> GetThemedPopup(params object[] args)
        {
            string disclaimerContent;
            if (args.Length > 0)
            {
                object sender = args[0];
                if (sender is string param)
                {
                    disclaimerContent=param;
                }
                else
                {
                    // A first argument that is not a string, including null, is rejected instead
                    // of being shown.
                    throw new NotSupportedException();
                }
            }
            else
            {
                // With an empty argument array there is no disclaimer text, so creation fails
                // here.
                throw new ArgumentNullException();
            }
            switch (Configs.CurrentTheme)
            {
                case 1:
                default:
                    return new DisclaimerPopup1(disclaimerContent);
            }
        }
    }
}
