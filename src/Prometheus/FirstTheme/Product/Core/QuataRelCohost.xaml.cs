/*
 * Shows one co-host of a quatarel: their name, the date range, and either the vote already given
 * or a button to give one. The constructor fills the labels from the CoHost and decides which
 * panel is visible. The vote button asks FromPage.VotaAction for product data, then opens a
 * QuatarelVoto popup. When that popup is dismissed, ItemRefreshed is raised so the owner can
 * reload.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Utils;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;

using Valsaria.UI.Widgets;
using Valsaria.Resources;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class QuataRelCohost : ContentView
	{
        public CoHost CurrentCoHost { get; set; }
        public string CanVoto { get; set; }
        QuataRelPage FromPage { get; set; }
        public EventHandler ItemRefreshed { get; set; }

        public QuataRelCohost (string can_voto, CoHost cohost, QuataRelPage fromPage)
		{
			InitializeComponent ();
            CanVoto = can_voto;
            CurrentCoHost = cohost;
            FromPage = fromPage;
            Cohost1Lbl.Text = CurrentCoHost.nome_utente+" "+CurrentCoHost.cognome_utente;
            string format = "dd/MM/yyyy";
            // DateTime.Parse uses the current culture and throws if dal or al cannot be parsed.
            // Both dates are shown as dd/MM/yyyy.
            DateTime dal = DateTime.Parse(CurrentCoHost.dal);
            DateTime al = DateTime.Parse(CurrentCoHost.al);
            Cohost1DalAl.Text = dal.ToString(format)+" - "+al.ToString(format);
            // Any voto_host_data other than this literal timestamp counts as a vote already given,
            // so the stored vote and comment are shown instead of the button.
            if (CurrentCoHost.voto_host_data != "0000-00-00 00:00:00")
            {
                VisualizzaVotiCohost1.IsVisible = true;
                DaiVotoCohost1.IsVisible = false;
                TuoVotoLbl1.Text = CurrentCoHost.voto_host;
                TuoCommentoLbl1.Text = CurrentCoHost.voto_host_commento;
            }
            else
            {
                // The vote button appears only when CanVoto is "1", the quatarel type is HOST, and
                // the co-host is neither the quatarel's own client nor the current user. Otherwise
                // neither panel's visibility is set here.
                if (CanVoto == "1" && fromPage.Quatarel.tipo_quatarel == "HOST" && CurrentCoHost.id_cliente != FromPage.Quatarel.id_cliente && CurrentCoHost.id_cliente != Configs.GetCurrentUser().id)
                {
                    VisualizzaVotiCohost1.IsVisible = false;
                    DaiVotoCohost1.IsVisible = true;
                }
            }
        }

        private void VotaCohost1Action(object sender, System.EventArgs e)
        {
            // FromPage.VotaAction calls this with the product response; its immagine field
            // supplies the popup's image.
            var action = new Action<global::Prometheus.Core.HttpResponses.GetProductHttpResponse>((response) =>
            {
                var popup = new global::Prometheus.Popups.QuatarelVoto(CurrentCoHost.id_prenotazioni_prodotti, "COHOST", CurrentCoHost.id_cliente, response.immagine, "DAI UN VOTO AL COHOST").GetThemedPopup();
                popup.isBlocking = false;
                (Xamarin.Forms.Application.Current as Valsaria.UI.Pages.IPopupHelper).RegisterPopup(popup);
                popup.OnDismiss += (s, a) =>
                {
                    // Dismissal, not a successful vote, triggers the refresh.
                    ItemRefreshed?.Invoke(this, new EventArgs());
                };
            });
            FromPage.VotaAction(action);
        }
    }
}
