/*
 * Shows a customer's code as a barcode and a second identifier as text, under a custom header bar
 * whose title comes from configuration. All values are set once in the constructor, after
 * InitializeComponent has created the named views.
 */
using Prometheus.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Navigation;
using Prometheus;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.User
{
    public partial class CustomerCodePage : BaseContentPage
    {
        public SearchNavigationBar SearchNavBar;
        public string CustomerCode { get; set; }
        public string CustomerIDCode { get; set; }
        public CustomerCodePage(string customerCode,string customerIDCode)
        {
            InitializeComponent();
            CustomerCode = customerCode;
            CustomerIDCode = customerIDCode;
            // The barcode encodes CustomerCode, while the label at codiceLbl shows CustomerIDCode,
            // so the two arguments reach different views.
            BarCodeView.BarcodeValue = CustomerCode;
            // Hiding the platform navigation bar leaves the SearchNavigationBar placed in
            // HeaderContent as the only visible header.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            SearchNavBar = new SearchNavigationBar(true, false);
            // A null, empty or whitespace-only configured title falls back to the literal "Scan
            // me".
            if (!string.IsNullOrWhiteSpace(global::Prometheus.Core.Configs.DicituraScanMe))
            {
                SearchNavBar.Title = global::Prometheus.Core.Configs.DicituraScanMe;
            }
            else
            {
                SearchNavBar.Title = "Scan me";
            }
            
            HeaderContent = SearchNavBar;
            HeaderContentView.HeightRequest = 78;

            testo1Lbl.Text = "il tuo codice:";
            codiceLbl.Text = CustomerIDCode;
            Prometheus.TrackEvent("Page: \"Scan Me Page\" visited (CustomerCodePage)");
            CustomerIDCode = customerIDCode;
        }
    }
}
