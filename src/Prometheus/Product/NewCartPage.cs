/*
 * Builds the first-theme cart page with no preset reservation or payment method, passing through
 * whether it is shown modally.
 */
using Prometheus.Product;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Xamarin.Forms;
using Prometheus.Resources;
using Prometheus.Core.Utils;
using Prometheus.Core.Entities;
using Prometheus.Core;
using Prometheus.Navigation;

namespace Prometheus.Product
{
    public class NewCartPage : IThemedPage
    {
        public bool isModal { get; set; }
        public NewCartPage(bool ismodal=false)
        {
            this.isModal = ismodal;
        }

        public Page GetThemedPage(params object[] args)
        {
            // The casts give the null arguments their types, so the call binds to the overload
            // that takes a PrenotazioneNew and a PaymentMethod.
            return new global::Prometheus.FirstTheme.Product.NewCartPage((PrenotazioneNew)null, (PaymentMethod)null, true)
            {
                isModal = this.isModal
            };
        }
    }
}
