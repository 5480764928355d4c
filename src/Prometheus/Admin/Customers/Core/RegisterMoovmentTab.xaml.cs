/*
 * Lets an operator register a spending on a customer. The amount entry is kept formatted with the
 * currency suffix, and the add button, if the customer allows points edits, sends a credit change
 * to the server. The reply can ask for a second confirmation, in which case the same request is
 * resent with skip_check set; otherwise the updated credit, movements and fidelity card data are
 * copied into the shared customer object and the parent page redraws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Prometheus.FirstTheme.User;
using Prometheus.Core;
using Prometheus.Product;
using Prometheus.Core.Utils;
using Valsaria.UI.Pages;
using Prometheus.Utils;
using Valsaria.UI.Forms;
using Prometheus.Navigation;
using Valsaria.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.Admin.Customers.Core
{
    public partial class RegisterMoovmentTab : ContentView
    {
        /// <summary>
        /// Strips the " €" suffix, turns commas into dots and parses invariantly, e.g. "12,50 €"
        /// becomes 12.5; text that fails to parse, or a null entry, yields 0.
        /// </summary>
        private double ImportVariazione
        {
            get
            {
                try
                {
                    string valore = ImportoEntry.Text.Replace(" €", "").Replace(",", ".").Trim();
                    return double.Parse(valore, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return 0d;
                }
            }
        }

        public RegisterMoovmentTab(Clienti currentCliente, CustomerModCheckCreditPage parentPage)
        {
            InitializeComponent();
            _currentCliente = currentCliente;
            _parentPage = parentPage;
        }

        Clienti _currentCliente { get; set; }
        CustomerModCheckCreditPage _parentPage { get; set; }

        /// <summary>
        /// skip_check is true only on the retry after the server's alert, which skips the local
        /// confirmation and tells the server to skip its check.
        /// </summary>
        private async void LoadRequesr(string action, bool skip_check = false)
        {

            // A zero or unparseable amount ends the call without any message.
            if (ImportVariazione == 0)
            {
                return;
            }

            if(!skip_check)
            {
                bool add_confirm = await Prometheus.DisplayAlert("Registra spesa", "Sei sicuro di voler registrare questa spesa su questo cliente del valore inserito?", "Continua", "Annulla", AlertKind.Generic);
                if(!add_confirm)
                {
                    return;
                }
            }

            Prometheus.AppIsLoading = true;

            HttpHelper httpHelper = new HttpHelper();
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["action"] = "modifica_credito";
            Dictionary<string, string> formData = new Dictionary<string, string>();
            formData["mode"] = action;
            formData["selected_activity_id"] = _currentCliente.id_attivita;
            formData["customer_id"] = _currentCliente.id_cliente;

            // ToString uses the current culture, so a comma decimal separator is changed to a dot,
            // e.g. "12,5" becomes "12.5".
            string valore_credito = ImportVariazione.ToString().Replace(",", ".");

            // The same amount is sent as both importo_dovuto and importo_versato, with value fixed
            // at "0".
            formData["value"] = "0";
            formData["importo_dovuto"] = valore_credito;
            formData["importo_versato"] = valore_credito;
            formData["note"] = NoteEntry.Text;
            formData["skip_check"] = skip_check ? "true" : "false";

            httpHelper.Post<CreditChangedHttpResponse>("api_azienda_clienti_modifica.php", parameters, formData);
            httpHelper.OnResult += async (object sender, EventArgs e) =>
            {
                var args = (HttpHelperEventArgs<CreditChangedHttpResponse>)e;

                var response = args.response;

                // The loading flag is cleared before any alert is shown.
                Prometheus.AppIsLoading = false;
                if (response.Success == 1)
                {
                    if (response.alert == 1)
                    {
                        bool continua_alert = await Prometheus.DisplayAlert("Attenzione", response.alert_text, "Continua", "Annulla", AlertKind.Generic);
                        if(continua_alert)
                        {
                            LoadRequesr(action, true);
                        }
                    } else
                    {
                        if (response.success_punti == 1)
                        {
                            if (!string.IsNullOrWhiteSpace(response.punti_guadagnati_netti) && !string.IsNullOrWhiteSpace(response.punti_guadagnati) && !string.IsNullOrWhiteSpace(response.punti_disponibili))
                            {
                                // When the net points differ from the gross ones, the message
                                // reports both plus the remaining availability; otherwise only the
                                // availability is shown.
                                if (response.punti_guadagnati_netti != response.punti_guadagnati)
                                {
                                    await Prometheus.DisplayAlert("Attenzione", "I Punti tessera da accreditare sarebbero " + response.punti_guadagnati + " ma causa la tua disponibilità limitata sono stati accreditati solo " + response.punti_guadagnati_netti + " punti. La tua attuale disponibilità punti è " + response.punti_disponibili, "Continua", AlertKind.Generic);
                                }
                                else if (!string.IsNullOrWhiteSpace(response.punti_disponibili))
                                {
                                    await Prometheus.DisplayAlert("Attenzione", "La tua attuale disponibilità punti è " + response.punti_disponibili, "Continua", AlertKind.Generic);
                                }
                            }
                        }
                        else
                        {
                            await Prometheus.DisplayAlert("Attenzione", "La tua attuale disponibilità punti è 0", "Continua", AlertKind.Generic);

                        }

                        ImportoEntry.Text = "";
                        // These writes change the Clienti object shared with the parent page,
                        // which LoadView then redraws from.
                        _currentCliente.valore_credito = response.valore_credito;
                        _currentCliente.crediti = response.crediti;
                        _currentCliente.movimenti = response.movimenti_updated;
                        _currentCliente.movimenti_crediti = response.movimenti_crediti_updated;


                        _currentCliente.tessera_fidelity = response.tessera_fidelity;
                        _currentCliente.tessera_fidelity_movimenti = response.tessera_fidelity_movimenti;

                        _parentPage.LoadView();

                    }


                }
                else
                {
                    await Prometheus.DisplayError(response.Error);
                }
            };
            // Failures reported by HttpHelper reset the loading flag and show a generic error.
            httpHelper.OnError += (object sender, Exception e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };

        }
                
        void AddButtonCliecked(object sender, EventArgs e)
        {
            // Only customers with tessera_punti_edit can be charged; otherwise an error alert is
            // shown without being awaited.
            if(_currentCliente.tessera_punti_edit)
            {
                LoadRequesr("add");
            } else
            {
                Prometheus.DisplayAlert("Errore","Non hai le autorizzazioni","Chiudi",AlertKind.Error);
            }

        }

		void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Setting ImportoEntry.Text below fires TextChanged again; _skip makes that echoed
			// event be ignored and then resets itself.
			if (!_skip) {
				_skip = true;

				string newString = null;
				if (e.NewTextValue != null) {
					newString = e.NewTextValue.Replace(" " + Configs.Valuta, "").Trim ();
				}

				string oldString = null;
				if (e.OldTextValue != null) {
					oldString = e.OldTextValue.Replace (" " + Configs.Valuta, "").Trim ();
				}

				// When the text got shorter, one more character is dropped from the stripped
				// value, so with a " €" suffix, deleting the symbol from "12 €" leaves "12 ",
				// which becomes "1".
				if(!string.IsNullOrWhiteSpace(e.OldTextValue) && e.NewTextValue != null && e.OldTextValue.Length > e.NewTextValue.Length ) {
					if (newString.Length > 0) {
						newString = newString.Substring (0, newString.Length - 1);
					} else {
						newString = "";
					}
				}

				// The suffix is added back only to a non-blank result, so an empty amount leaves
				// the entry empty.
				string parsedString = Prometheus.ValidateCurrencyAmmountString (oldString, newString);
				if(!string.IsNullOrWhiteSpace(parsedString)) {
					parsedString = parsedString + " " + Configs.Valuta;
				}
				ImportoEntry.Text = parsedString;

			} else {
				_skip = false;
			}
		}

		bool _skip { get; set; }

		/// <summary>
		/// Dismisses the keyboard when the entry is completed.
		/// </summary>
		void Handle_Completed(object sender, EventArgs e)
		{
			if (sender is Entry) {
				(sender as Entry).Unfocus ();
			}
		}
    }
}
