/*
 * Builds a three-step form that activates a gift card: pick a customer through a picker set to
 * ShowOnlyGestioneCredito, scan the card's QR code, type an amount, then confirm. LoadView builds
 * the form on the first DidAppear. It rebuilds it from scratch after a reset or a successful
 * activation, which empties every field. Confirm leads through SendData, which checks the required
 * fields and the amount, to SendRequest, which posts to the gift card API and reports the outcome.
 * While the user types, ValidateText keeps the amount formatted as a currency value and remembers
 * its last output in _oldImportoText.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Prometheus.Admin.Customers.Core;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Resources;
using Lorvara;
using Lorvara.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;

namespace Prometheus.Admin.Customers
{
    public partial class ActivateGiftCardPage : Valsaria.UI.Pages.LoadingPage
    {
        TaggedCustomerPicker _custPicker { get; set; }
        GiftCardField _giftCardPicker { get; set; }

        /// <summary>
        /// Parses the amount field into a number. It strips a " €" suffix, turns a decimal comma
        /// into a dot and parses with the invariant culture, so "12,50 €" becomes "12.50" and then
        /// 12.5. Any failure, including null or non-numeric text, returns 0, which SendData rejects
        /// as invalid.
        /// </summary>
        double ImportoCard(string fieldVal) {
            try {
                var normalizedText = (fieldVal.Replace(" €", "")).Replace(",", ".").Trim();
                return double.Parse(normalizedText, System.Globalization.CultureInfo.InvariantCulture);
            } catch (Exception ex) {
                return 0;
            }
        }

        /// <summary>
        /// Set at the first DidAppear so appearing again does not rebuild the form; later rebuilds
        /// come only from explicit LoadView calls.
        /// </summary>
        bool _loaded { get; set; } = false;

        public ActivateGiftCardPage()
        {
            InitializeComponent();

            Title = "Gift Card";

            FormListView.DefaultNecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired");

            DidAppear += (object sender, EventArgs e) => {
                if (!_loaded) {
                    _loaded = true;
                    LoadView();
                }
            };
        }

        /// <summary>
        /// Clears the form and recreates every section and control, so _custPicker and
        /// _giftCardPicker are replaced with fresh instances that SendData reads later.
        /// </summary>
        public void LoadView() {
            FormListView.ClearAll();

            FormListView.AddSection();

            Label titleLabel = new Label {
                Text = "Attiva una Nuova Gift Card in pochi semplici passaggi",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = 20,
                TextColor = Color.FromHex("#333333"),
                FontSize = 20
            };
            // based on each platform, the font may have a different name
            titleLabel.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            FormListView.AddCustomView("title", titleLabel);

            FormListView.AddSection("1 - Seleziona il cliente", null);

            _custPicker = new TaggedCustomerPicker {
                Title = "Cliente",
                ShowOnlyGestioneCredito = true
            };

            FormListView.AddCustomView("cliente", _custPicker, true, false);

            FormListView.AddSection("2 - Inquadra il Qr-Code sulla tessera", null);

            _giftCardPicker = new GiftCardField {
                Title = "Gift Card"
            };

            FormListView.AddCustomView("card", _giftCardPicker, true, false);

            FormListView.AddSection("3 - Inserisci un importo", null);

            // The amount is required, and ValidateText rewrites its text on every change to keep
            // it a currency amount with a suffix.
            LorvaraTextObject textObjImporto = new LorvaraTextObject {
                KeyboardType = Keyboard.Numeric,
                Tag = "importo",
                Text = "Importo",
                IsNecessary = true,
                ValidateText = ValidateText
            };

            FormListView.AddToForm(textObjImporto);




            FormListView.AddSection();

            var deleteButtView = new FirstTheme.Product.Core.ConfirmDeleteButtonsView(null, null, false);
            // Only an affirmative answer to the confirmation dialog sends the data.
            deleteButtView.Confirm += async (sender, e) => {
                var response = await Prometheus.DisplayAlert("Conferma Operazione", "Sei sicuro di voler attivare questa Gift Card con i valori impostati?",
                                           "Conferma", "Annulla");

                if (response == true) {
                    SendData();
                }
            };
            // The second button acts as a reset: it rebuilds the form and discards all entered
            // values.
            deleteButtView.Delete += (sender, e) => {
                LoadView();
            };

            FormListView.AddCustomView(null, deleteButtView, false, false);

            FormListView.ReloadListView(false);
        }

        void SendData() {
            try {
                // CheckFields covers the fields marked necessary; if any is missing, nothing is
                // sent.
                bool send = FormListView.CheckFields();

                if (send == false) {
                    return;
                }

                Dictionary<string, string> dict = FormListView.GetAllValues();

                // Values are keyed by tag, so "importo" is the amount field. A missing key,
                // unparseable text, or a value of zero or below stops the request.
                if (!dict.ContainsKey("importo") || ImportoCard(dict["importo"]) <= 0) {
                    Prometheus.DisplayError("Inserisci un importo valido per proseguire.");
                    return;
                }

                Dictionary<string, string> postParams = new Dictionary<string, string>();
                // "F" formats with the current culture, so where the decimal separator is a comma,
                // 12.5 becomes "12,50"; the replace turns it into "12.50" so the server gets a
                // dot.
                postParams["value"] = ImportoCard(dict["importo"]).ToString("F").Replace(",", ".");
                postParams["card"] = _giftCardPicker.Value;
                // The ids come from the picker's selected customer; if none is selected this
                // throws, and the catch below shows the generic error.
                postParams["customer_id"] = _custPicker.selectedCliente.id_cliente;
                postParams["selected_activity_id"] = _custPicker.selectedCliente.id_attivita;

                SendRequest("activate_gift_card", postParams);

            }catch (Exception ex) {
                Prometheus.DisplayUnknownError(ex);
            }
        }

        void SendRequest(string action, Dictionary<string,string> postParams) {
            // Puts the page into its loading state; both the result handler and the error handler
            // clear it.
            IsLoading = true;
            HttpHelper httpUtility = new HttpHelper();

            // The action name travels in its own dictionary, separate from the form values.
            httpUtility.Post<HttpResponse>("api_azienda_gift_card.php", new Dictionary<string, string>() { { "action", action } }, postParams);
            httpUtility.OnResult += async (object sender, EventArgs e) => {
                var response = (e as HttpHelperEventArgs<HttpResponse>).response;
                IsLoading = false;


                // A Success of 1 means the card was activated: after the alert, the form is
                // rebuilt empty for the next card. Otherwise the server's Error text is shown.
                if (response.Success == 1) {
                    await Prometheus.DisplayAlert("Gift Card Attivata", "Questa Gift Card è stata attivata correttamente!", "Chiudi", AlertKind.Success);
                    LoadView();
                } else {
                    await Prometheus.DisplayError(response.Error);
                }
            };
            httpUtility.OnError += (sender, exc) => {
                IsLoading = false;
                Prometheus.DisplayUnknownError(exc);
            };
        }

        string _oldImportoText { get; set; }
        /// <summary>
        /// Formats the amount text on every edit. It strips the currency suffix from both the new
        /// and the previous text and lets ValidateCurrencyAmmountString produce the amount. It then
        /// adds the suffix back unless the field is blank, and stores the result as the next
        /// previous text.
        /// </summary>
        string ValidateText(string newText) {
            var cleanedNewText = newText?.Replace(" " + Configs.Valuta, "").Trim();
            var cleanedOldText = _oldImportoText?.Replace(" " + Configs.Valuta, "").Trim();

            // A shorter text means a deletion. Since the suffix is stripped, erasing one of its
            // characters would otherwise change nothing. If the old text was "12" plus suffix and
            // the user erases the last character, the cleaned text is "12" and this cut makes it
            // "1", so a backspace removes a digit.
            if (!string.IsNullOrWhiteSpace(_oldImportoText) && newText != null && _oldImportoText.Length > newText.Length) {
                //then we would need to cancel.. but do it separately

                if (cleanedNewText.Length > 0) {
                    cleanedNewText = cleanedNewText.Substring(0, cleanedNewText.Length - 1);
                }else {
                    cleanedNewText = "";
                }
            }

            var result = Prometheus.ValidateCurrencyAmmountString(cleanedOldText, cleanedNewText);


            if (!string.IsNullOrWhiteSpace(newText)) {
                result += " " + Configs.Valuta;
            }


            _oldImportoText = result;
            return result;

        }
    }
}
