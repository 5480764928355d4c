/*
 * Loads one submitted form from api_azienda_forms.php with action get_form_detail. The request
 * carries the submission id and a preventivi flag sent as "1" or "0". The first appearance
 * triggers Refresh. LoadView rebuilds DetailStack from the result: sender rows first, then one row
 * per field, with optional section headings. AddRow drops blank values, so only filled-in data
 * appears.
 */
using System.Collections.Generic;
using System.Linq;
using Prometheus.Admin.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Forms
{
    /// <summary>
    /// One received form: who sent it and every answered field. Opening it marks it read on the
    /// server.
    /// </summary>
    public class FormDetailPage : LoadingPage, IRefreshablePage
    {
        private readonly string _idFormIscritto;
        private readonly bool _preventivi;
        private readonly StackLayout DetailStack;
        /// <summary>
        /// Set on the first appearance, so returning to the page does not fetch the form again.
        /// Refresh can still be called directly.
        /// </summary>
        private bool _loaded;

        public FormDetailPage(string idFormIscritto, bool preventivi)
        {
            _idFormIscritto = idFormIscritto;
            _preventivi = preventivi;
            Title = "Dettaglio";
            BackgroundColor = Color.White;
            DetailStack = new StackLayout { Padding = new Thickness(0, 10), Spacing = 0 };
            InnerContent = new ScrollView { Content = DetailStack };
            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
            };
        }

        public void Refresh()
        {
            IsLoading = true;
            var http = new HttpHelper();
            http.Get<FormDetailHttpResponse>("api_azienda_forms.php", new Dictionary<string, string>
            {
                { "action", "get_form_detail" },
                { "id_form_iscritto", _idFormIscritto },
                { "preventivi", _preventivi ? "1" : "0" }
            });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<FormDetailHttpResponse>)e).response;
                IsLoading = false;
                // A success without a detail object counts as a failure and shows response.Error.
                if (response.Success == 1 && response.detail != null)
                {
                    LoadView(response.detail);
                    return;
                }
                Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                IsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        void LoadView(FormDetailObj detail)
        {
            // Clearing first keeps a repeated Refresh from adding the rows twice.
            DetailStack.Children.Clear();
            if (detail.form != null)
            {
                Title = detail.form.titolo;
                AddRow("Ricevuto il", detail.form.DataParsed);
            }
            // Trim removes the space left when one name part is missing. A name that is blank on
            // both sides then becomes empty and AddRow skips it.
            AddRow("Nome", (detail.nome_utente + " " + detail.cognome_utente).Trim());
            AddRow("Email", detail.email);
            // The mobile number is preferred, and the landline is used only when cellulare is
            // blank.
            AddRow("Telefono", string.IsNullOrWhiteSpace(detail.cellulare) ? detail.telefono : detail.cellulare);
            if (detail.inviato_da != null)
                AddRow("Inviato da", (detail.inviato_da.nome_utente + " " + detail.inviato_da.cognome_utente).Trim());

            if (detail.campi == null)
                return;
            foreach (var campo in detail.campi)
            {
                if (!string.IsNullOrWhiteSpace(campo.IntestazioneBig))
                    DetailStack.Children.Add(new Label { Text = campo.IntestazioneBig.ToUpper(), FontAttributes = FontAttributes.Bold, FontSize = 16, Margin = new Thickness(25, 15, 25, 5), TextColor = Color.FromHex("#303030") });

                // Fallback order: the single Answer, then the Answers joined with ", ", then the
                // file paths one per line. For example, a blank Answer with Answers "a" and "b"
                // shows "a, b".
                string value = campo.Answer;
                if (string.IsNullOrWhiteSpace(value) && campo.Answers != null)
                    value = string.Join(", ", campo.Answers);
                if (string.IsNullOrWhiteSpace(value) && campo.Files != null)
                    value = string.Join("\n", campo.Files.Select(f => f.path));
                // The row title is Intestazione, or Name when Intestazione is blank.
                AddRow(string.IsNullOrWhiteSpace(campo.Intestazione) ? campo.Name : campo.Intestazione, value);
            }
        }

        /// <summary>
        /// Skips blank values entirely, so an empty field leaves neither a row nor a separator.
        /// Otherwise it adds a grey title over a HyperLinkLabel value, followed by a 0.5-high line.
        /// </summary>
        void AddRow(string title, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;
            DetailStack.Children.Add(new StackLayout
            {
                Padding = new Thickness(25, 8),
                Spacing = 1,
                Children =
                {
                    new Label { Text = title, FontSize = 12, TextColor = Color.FromHex("#AFAFAF") },
                    new HyperLinkLabel { Text = value, FontSize = 15, TextColor = Color.FromHex("#303030") }
                }
            });
            DetailStack.Children.Add(new BoxView { HeightRequest = .5, Color = Color.Gray });
        }
    }
}
