/*
 * A list cell bound to a Candidatura that offers two actions. Decline asks for confirmation, then
 * sends a GET with action=decline to api_quatarel.php and refreshes the owning page on success.
 * Gestione opens a QuataRelPage for the candidatura's id.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Resources;
using Valsaria.Utils;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class CandidaturaCell : ViewCell
    {
        public EventHandler OnModalClosed { get; set; }

        public CandidaturaCell()
		{
			InitializeComponent ();
		}

        async void Decline(object sender, EventArgs e)
        {
            var answer = await Prometheus.DisplayAlert(Strings.Get("Confirm"),"Confermi l'operazione?", global::Prometheus.Resources.Strings.Get("Confirm"), Strings.Get("Cancel"), AlertKind.Success);

            // Proceeds only if the user confirmed and the cell is bound to a Candidatura;
            // otherwise nothing is sent.
            if (answer && this.BindingContext != null && this.BindingContext is Candidatura)
            {
                Candidatura candidatura = (Candidatura)this.BindingContext;
                var param = new System.Collections.Generic.Dictionary<string, string>();
                // The server identifies the row by the candidatura id under the key
                // id_prenotazioni_prodotti.
                param["id_prenotazioni_prodotti"] = candidatura.id;
                param["action"] = "decline";
                var http = new global::Prometheus.Core.Utils.HttpHelper();
                // The result arrives through the OnResult and OnError events, which are subscribed
                // right after this call.
                http.Get<Valsaria.Utils.HttpResponse>("api_quatarel.php", param);
                http.OnResult += async (sender1, e1) =>
                {
                    Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse> responseEventArgs = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e1;
                    Valsaria.Utils.HttpResponse response = responseEventArgs.response;

                    // On success, the candidatura's page is cast to NewCandidaturePage, so page
                    // must hold that type for the refresh to work.
                    if (response.Success == 1)
                    {
                        ((NewCandidaturePage)candidatura.page).Refresh();
                    }
                    else
                    {
                        // Any other Success value shows the server's error text, and the list is
                        // not refreshed.
                        await Prometheus.DisplayError(response.Error);
                    }
                };

                http.OnError += async (sender1, e1) =>
                {
                    await Prometheus.DisplayUnknownError(e1);
                };
            }
        }

        async void Gestione(object sender, EventArgs e){
            if (this.BindingContext != null && this.BindingContext is Candidatura)
            {
                Candidatura candidatura = (Candidatura)this.BindingContext;
                // The new page receives only the id and loads the rest itself.
                var newpage = new QuataRelPage(candidatura.id);
                await ControllerPage.PushNewPage(newpage);
            }
        }
	}
}
