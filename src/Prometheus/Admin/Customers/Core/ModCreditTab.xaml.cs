/*
 * Lets a user add or remove credit on one customer and sends the change to the server.
 * Handle_TextChanged reformats the amount entry on every keystroke and appends the currency
 * suffix, and ImportVariazione parses the text back into a number. The add and remove buttons
 * check the customer's gestione_buono_spesa flag and then call LoadRequesr. LoadRequesr asks for
 * confirmation and posts the change. On success it copies the returned balances and movement lists
 * into the Clienti object it shares with the parent page, then asks that page to reload. If the
 * server answers with an alert and the user accepts it, the request is sent again with skip_check
 * set to true.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus.Core.Utils;
using Prometheus.Core.Entities;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Prometheus.Resources;
using Prometheus;

namespace Prometheus.Admin.Customers.Core
{
    public partial class ModCreditTab : ContentView
    {
        /// <summary>
        /// Strips the " €" suffix, turns commas into dots and parses with the invariant culture, so
        /// "12,50 €" becomes 12.5. Null, empty or unparsable text throws inside the try and yields
        /// 0, which LoadRequesr treats as nothing to send.
        /// </summary>
        private double ImportVariazione
        {
            get
            {
                try
                {
                    System.Globalization.CultureInfo formatProvider = System.Globalization.CultureInfo.InvariantCulture;
                    string stringDouble = ImportoEntry.Text.Replace(" €", "").Replace(",", ".").Trim();
                    double d = double.Parse(stringDouble, formatProvider);
                    return d;
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// The same Clienti instance the parent page shows; LoadRequesr overwrites its credit
        /// fields in place before asking the parent to reload.
        /// </summary>
        Clienti _currentCliente { get; set; }
        CustomerModCheckCreditPage _parentPage { get; set; }
        public ModCreditTab(Clienti currentCliente, CustomerModCheckCreditPage parentPage)
        {
            InitializeComponent();
            _currentCliente = currentCliente;
            _parentPage = parentPage;

            ImportoEntry.Placeholder = "Importo";

            if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399")
            {
                ImportoEntry.Placeholder = "Smart Credit";
            }
        }

        /// <summary>
        /// Callers pass action as "add" or "remove". The local confirmation is skipped only on the
        /// resend after a server alert, and the same flag is posted as skip_check.
        /// </summary>
        async void LoadRequesr(string action, bool skip_check = false)
        {
            if (ImportVariazione == 0) return;
            if (!skip_check)
            {
                bool confirm = await Prometheus.DisplayAlert(Strings.Get("modifica_buono"), Strings.Get("modifica_buono_conferma"), Strings.Get("continua"), Strings.Get("annulla"), AlertKind.Undefined);
                if (!confirm) return;
            }

            // Both the OnResult and OnError handlers clear this flag, so every finished request
            // turns the loading state off again.
            Prometheus.AppIsLoading = true;

            HttpHelper httpHelper = new HttpHelper();

            Dictionary<string, string> urlData = new Dictionary<string, string>();
            urlData["action"] = "modifica_credito";

            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData["mode"] = action;
            postData["selected_activity_id"] = _currentCliente.id_attivita;
            postData["customer_id"] = _currentCliente.id_cliente;
            // ToString uses the current culture and may write a decimal comma; the Replace makes
            // sure a dot is sent, so 12.5 under an Italian culture becomes "12,5" and then "12.5".
            string s_value = ImportVariazione.ToString();
            s_value = s_value.Replace(",", ".");
            postData["value"] = s_value;
            postData["note"] = NoteEntry.Text;
            postData["skip_check"] = skip_check ? "true" : "false";



            httpHelper.Post<CreditChangedHttpResponse>("api_azienda_clienti_modifica.php", urlData, postData);

            httpHelper.OnResult += async (object sender, EventArgs e) =>
            {
                HttpHelperEventArgs<CreditChangedHttpResponse> ev = (HttpHelperEventArgs<CreditChangedHttpResponse>)e;
                CreditChangedHttpResponse r = ev.response;
                Prometheus.AppIsLoading = false;
                if (r.Success == 1)
                {
                    // An alert means the server wants an extra confirmation. Accepting it calls
                    // this method again with skip_check true, so no second local prompt appears.
                    if (r.alert == 1)
                    {
                        bool continue_operation = await Prometheus.DisplayAlert(Strings.Get("attenzione"), r.alert_text, Strings.Get("continua"), Strings.Get("annulla"), AlertKind.Generic);
                        if (continue_operation)
                        {
                            LoadRequesr(action, skip_check: true);
                        }
                    }
                    else
                    {
                        // Clearing the entries also raises Handle_TextChanged for the amount
                        // field.
                        ImportoEntry.Text = "";
                        NoteEntry.Text = "";

                        // The response fields are copied into the shared customer before LoadView,
                        // so the reloaded parent page shows the server's new balances and
                        // movements.
                        _currentCliente.valore_credito = r.valore_credito;
                        _currentCliente.crediti = r.crediti;
                        _currentCliente.movimenti = r.movimenti_updated;
                        _currentCliente.movimenti_crediti = r.movimenti_crediti_updated;
                        _currentCliente.tessera_fidelity = r.tessera_fidelity;
                        _currentCliente.tessera_fidelity_movimenti = r.tessera_fidelity_movimenti;
                        _parentPage.LoadView();

                    }
                }
                else
                {
                    await Prometheus.DisplayError(r.Error);
                }
            };

            httpHelper.OnError += (object sender, Exception e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// The add and remove buttons work only when the customer's gestione_buono_spesa flag is
        /// set; otherwise the user sees a no-authorization alert and nothing is sent.
        /// </summary>
        void AddButtonCliecked(object sender, EventArgs e)
        {
            if (_currentCliente.gestione_buono_spesa)
            {
                LoadRequesr("add");
            }
            else
            {
                Prometheus.DisplayAlert(Strings.Get("attenzione"), Strings.Get("no_auth"), Strings.Get("close"), AlertKind.Error);
            }
        }
        void RemoveButtonCliecked(object sender, EventArgs e)
        {
            if (_currentCliente.gestione_buono_spesa)
            {
                LoadRequesr("remove");
            }
            else
            {
                Prometheus.DisplayAlert(Strings.Get("attenzione"), Strings.Get("no_auth"), Strings.Get("close"), AlertKind.Error);

            }
        }

        /// <summary>
        /// Guards against re-entry. When Handle_TextChanged writes ImportoEntry.Text it raises
        /// TextChanged again, and this flag makes that nested call only reset itself instead of
        /// reformatting a second time.
        /// </summary>
        bool _skip { get; set; }


        /// <summary>
        /// Both the old and new text have the currency suffix removed before they are compared, so
        /// the validation works on the bare numbers.
        /// </summary>
        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (!_skip)
            {
                _skip = true;
                string newText = null;
                if (e.NewTextValue != null) newText = e.NewTextValue.Replace(" " + Configs.Valuta, "").Trim();
                string oldText = null;
                if (e.OldTextValue != null) oldText = e.OldTextValue.Replace(" " + Configs.Valuta, "").Trim();
                //cancellare carattere
                if (!String.IsNullOrWhiteSpace(e.OldTextValue) && e.NewTextValue != null && e.OldTextValue.Length > e.NewTextValue.Length)
                {
                    // A deletion that hit only the suffix leaves the digits unchanged after
                    // stripping, so one more character is dropped. For example, old "12 €" and new
                    // "12 " strip to "12", which is then cut to "1".
                    if (newText.Length > 0)
                        newText = newText.Substring(0, newText.Length - 1);
                    else
                        newText = "";
                }

                // An empty or whitespace result from validation is written back as is, with no
                // suffix.
                string val = Prometheus.ValidateCurrencyAmmountString(oldText, newText);
                if (!String.IsNullOrWhiteSpace(val))
                {
                    // For this whitelabel and admin app id pairing the value is shown without the
                    // currency suffix, which matches the "Smart Credit" placeholder set in the
                    // constructor.
                    if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399")
                    {
                        val = val;
                    }
                    else
                    {
                        val = val + " " + Configs.Valuta;
                    }

                }
                // This assignment re-enters the handler while _skip is true, and that nested call
                // only clears the flag.
                ImportoEntry.Text = val;
            }
            else
            {
                _skip = false;
            }
        }

        /// <summary>
        /// Pressing return in an entry removes focus from it.
        /// </summary>
        void Handle_Completed(object sender, System.EventArgs e)
        {
            if (sender is Entry)
            {
                ((Entry)sender).Unfocus();
            }
        }

    }

    /// <summary>
    /// LoadRequesr copies the balance, credits, movement lists and fidelity card data from this
    /// response into Clienti. It uses alert and alert_text to decide whether to ask for an extra
    /// confirmation.
    /// </summary>
    public class CreditChangedHttpResponse : HttpResponse
    {
        public String valore_credito { get; set; }
        public String crediti { get; set; }
        public List<Movimento> movimenti_updated { get; set; }
        public List<Movimento> movimenti_crediti_updated { get; set; }
        public List<TesseraMovimento> tessera_fidelity_movimenti { get; set; }
        public TesseraFidelity tessera_fidelity { get; set; }

        public int alert { get; set; }
        public string alert_text { get; set; }
        public int success_punti { get; set; }
        public String punti_guadagnati { get; set; }
        public String punti_guadagnati_netti { get; set; }
        public String punti_disponibili { get; set; }
    }
}
