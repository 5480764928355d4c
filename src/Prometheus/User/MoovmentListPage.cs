using Prometheus.FirstTheme.Resources;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Strings = Valsaria.Resources.Strings;
using UI = Prometheus.UI;
using IscrittoCorso = Prometheus.Core.Entities.IscrittoCorso;

namespace Prometheus.User {
    /// <summary>
    /// Themed wrapper for the movement list of an enrolled member, forwarding the member and list
    /// mode.
    /// </summary>
    public class MoovmentListPage : Valsaria.UI.Themes.IThemedPage {

        #region Properties

        private IscrittoCorso _iscritto { get; set; }
        private string _mode { get; set; }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor for the MoovmentListPage with parametrized args
        /// </summary>
        /// <param name="iscritto">The enrolled member</param>
        /// <param name="mode">The list mode</param>
        public MoovmentListPage(IscrittoCorso iscritto, string mode = "movimenti")
        {
            _iscritto = iscritto;
            _mode = mode;
        }
        # endregion
        #region Public Methods


        /// <summary>
        /// This method load the specific themed page with the NavigationArgs as parameter
        /// </summary>
        /// <param name="args">Navigation arguments</param>
        /// <returns>Xamarin.form Page</returns>
        public Page GetThemedPage(params object[] args) {
           switch (Configs.CurrentTheme) {
                case 1:
                default:
                    FirstTheme.User.MoovmentListPage firstThemeCustomerSheetPage= new FirstTheme.User.MoovmentListPage(_iscritto, _mode);
                    return firstThemeCustomerSheetPage;
            }
        }


        #endregion
    }
}
