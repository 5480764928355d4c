/*
 * Opens the first-theme Braintree 3D payment page with an amount in cents, a mode, reservation ids
 * and optional GET and POST parameter maps. When the payment completes, it may first show a
 * thank-you alert. It then replaces the navigation root with a fresh order page and updates the
 * notification badge with false and zero.
 */
using System;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Valsaria.UI.Themes;

namespace Prometheus.Product.Payments
{
    public class Braintree3DPage:IThemedPage
    {
        /// <summary>
        /// An amount in cents, so 1250 stands for 12.50 in the main unit.
        /// </summary>
        public int AmmountToPayInCents { get; set; }
        public string IdPrenotazione { get; set; } = "9999";
        public string Mode { get; set; }
        public string IdPrenotazionePagamento { get; set; }
        public System.Collections.Generic.Dictionary<string, string> GetParams { get; set; }
        public System.Collections.Generic.Dictionary<string, string> PostParams { get; set; }
		/// <summary>
		/// The constructor does not set this. The handler reads it when the payment completes, so
		/// it can be set at any time before then.
		/// </summary>
		public bool Invita { get; set; }

        public Braintree3DPage(string mode, int ammountToPayInCents,string idPrenotazione,string idPrenotazionePagamento="", System.Collections.Generic.Dictionary<string, string> getParams = null, System.Collections.Generic.Dictionary<string, string> postParams = null)
        {
            AmmountToPayInCents = ammountToPayInCents;
            IdPrenotazione = idPrenotazione;
            IdPrenotazionePagamento = idPrenotazionePagamento;
            GetParams = getParams;
            PostParams = postParams;
            Mode = mode;
        }
        public Page GetThemedPage(params object[] args)
        {
            var page = new global::Prometheus.FirstTheme.Product.Payments.Braintree3DPage(Mode,AmmountToPayInCents,IdPrenotazione,IdPrenotazionePagamento,GetParams,PostParams);
            page.PaymentCompleted += async (sender, e) =>
            {
				// Because the handler captures this instance, the current value of Invita is used,
				// not the value it had when the page was built.
				if (Invita)
				{
					await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("ThankYou"), Strings.Get("InvitaPartecipanti"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
				}

                // Uses NewOrderPage's defaults: no success alert, no table cart and no reservation
                // list.
                Page c = new NewOrderPage().GetThemedPage();
				ControllerPage.PushNewRootPage(c);                
				NotificationManager.UpdateBadge(false, 0);
			};
            return page;
        }
    }
}
