/*
 * Wraps a ready-made view and, when asked for the themed popup, builds a FirstTheme EmptyPopup
 * around it. The result is kept in PopUpReturned. The theme value and args are not used, and each
 * call replaces the previous instance.
 */
using Prometheus.FirstTheme.Popups;
using Prometheus.Core;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Xamarin.Forms;

namespace Prometheus.Popups
{
    public class EmptyPopup :IThemedPopup
    {
        #region Properties
        public IPopup PopUpReturned { get; set; }
        public View PopUpContent { get; set; }
        #endregion

        #region Constructors
        public EmptyPopup(View popUpContent)
        {
            PopUpContent = popUpContent;
        }
        #endregion

        #region Methods
        public IPopup GetThemedPopup(params object[] args)
        {
            int theme = Configs.CurrentTheme;

            PopUpReturned = new FirstTheme.Popups.EmptyPopup( PopUpContent);

            return PopUpReturned;
        }
        #endregion
    }
}
