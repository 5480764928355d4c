using Prometheus.FirstTheme.Resources;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Strings = Valsaria.Resources.Strings;
using UI = Prometheus.UI;


namespace Prometheus.User {
    /// <summary>
    /// Themed wrapper that passes the customer code and identification code to the first-theme
    /// page.
    /// </summary>
    public class CustomerCodePage : Valsaria.UI.Themes.IThemedPage {

        #region Properties
        /// <summary>Property for the CustomerCode field</summary>
        public string CustomerCode { get; set; }
        
        /// <summary>Property for the CustomerIDCode field</summary>

        public string CustomerIDCode { get; set; }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor for the CustomerCodePage with parametrized args
        /// </summary>
        /// <param name="customerCode">Specific code of the user</param>
        /// <param name="codice">Identification code of the user</param>
        public CustomerCodePage(string customerCode, string codice)
        {
            CustomerCode = customerCode;
            CustomerIDCode=codice;
            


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
                    FirstTheme.User.CustomerCodePage firstThemeCustomerSheetPage= new FirstTheme.User.CustomerCodePage(CustomerCode,CustomerIDCode);
                    return firstThemeCustomerSheetPage;
            }
        }


        #endregion
    }
}
