/*
 * Lets staff run the queue of one till against api_azienda_coda_casse.php. Load fetches the till
 * state with get_cassa and LoadView writes it into the labels and buttons. LoadGestione then
 * fetches the customers being served with get_gestione and adds a row with a "Gestito" button for
 * each. The commands to open or close the till, call the next customer or mark one as served are
 * POSTed, and each success calls Refresh. _aperta carries the last loaded open state, and it
 * decides which command the toggle button sends.
 */
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Button = Xamarin.Forms.Button;

namespace Prometheus.Admin.CodaCasse
{
    /// <summary>
    /// The queue of one till: how many wait and are being served, the customer at the till, and
    /// the commands to open or close the till and call the next number. The queue socket refreshes
    /// it through RefreshBackground while it is on screen.
    /// </summary>
    public class CassaPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Only its id and name are used: the name as the title, the id in every request.
        /// </summary>
        private readonly Cassa _cassa;
        private readonly Label StatoLabel, CodaLabel, GestioneLabel, ClienteLabel;
        private readonly Button ApriChiudiButton, SuccessivoButton;
        private readonly StackLayout GestioneStack;
        /// <summary>
        /// Set only by LoadView. Before the first load it is false, so an early tap on the toggle
        /// sends apri_cassa.
        /// </summary>
        private bool _aperta;

        public CassaPage(Cassa cassa)
        {
            _cassa = cassa;
            Title = cassa.cassa;
            BackgroundColor = Color.White;

            StatoLabel = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            CodaLabel = new Label { FontSize = 15, TextColor = Color.FromHex("#303030") };
            GestioneLabel = new Label { FontSize = 15, TextColor = Color.FromHex("#303030") };
            ClienteLabel = new Label { FontSize = 28, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#303030"), HorizontalTextAlignment = TextAlignment.Center };
            ApriChiudiButton = new Button { TextColor = Color.White, CornerRadius = 8 };
            // The action is chosen when the button is clicked, from the state of the last load.
            ApriChiudiButton.Clicked += (sender, e) => SendAction(_aperta ? "chiudi_cassa" : "apri_cassa");
            SuccessivoButton = new Button { Text = "Chiama il successivo", BackgroundColor = Configs.MainColors[0], TextColor = Configs.TextColors[0], CornerRadius = 8 };
            SuccessivoButton.Clicked += (sender, e) => ChiamaSuccessivo();
            GestioneStack = new StackLayout { Spacing = 6 };

            InnerContent = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 20,
                    Spacing = 12,
                    Children = { StatoLabel, ClienteLabel, CodaLabel, GestioneLabel, SuccessivoButton, ApriChiudiButton, GestioneStack }
                }
            };
            DidAppear += (sender, e) => Refresh();
        }

        public void Refresh()
        {
            // The overlay is raised here and cleared by Load's handlers when withLoader is true.
            IsLoading = true;
            Load(true);
        }

        /// <summary>
        /// Reloads without the loading overlay, for the queue socket.
        /// </summary>
        public void RefreshBackground()
        {
            Load(false);
        }

        /// <summary>
        /// withLoader decides both the overlay and the error messages. A background load changes no
        /// overlay and shows no error, and a failed one leaves the screen as it was. On success the
        /// gestione list is requested only after LoadView has run.
        /// </summary>
        void Load(bool withLoader)
        {
            var http = new HttpHelper();
            http.Get<CassaHttpResponse>("api_azienda_coda_casse.php", new Dictionary<string, string> { { "action", "get_cassa" }, { "id_cassa", _cassa.id } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<CassaHttpResponse>)e).response;
                if (withLoader) IsLoading = false;
                if (response.Success == 1)
                {
                    LoadView(response);
                    LoadGestione();
                    return;
                }
                if (withLoader) Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                if (withLoader)
                {
                    IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                }
            };
        }

        void LoadView(CassaHttpResponse response)
        {
            // When the response has no cassa object, the open state falls back to attivo_incassa.
            _aperta = response.cassa != null ? response.cassa.aperta : response.attivo_incassa;
            StatoLabel.Text = _aperta ? "Cassa aperta" : "Cassa chiusa";
            StatoLabel.TextColor = _aperta ? Color.FromHex("#079b65") : Color.FromHex("#D73232");
            ApriChiudiButton.Text = _aperta ? "Chiudi cassa" : "Apri cassa";
            ApriChiudiButton.BackgroundColor = _aperta ? Color.FromHex("#D73232") : Color.FromHex("#079b65");
            // Calling the next customer is allowed only while the till is open.
            SuccessivoButton.IsEnabled = _aperta;
            CodaLabel.Text = "Clienti in coda: " + response.quanti_coda;
            GestioneLabel.Text = "Clienti in gestione: " + response.quanti_gestione;
            // With a customer numbered 12 the label reads "N° 12", then the first and last name on
            // a second line. With none it reads "Nessun cliente".
            ClienteLabel.Text = response.cliente == null ? "Nessun cliente" : "N° " + response.cliente.numero + "\n" + response.cliente.nome_utente + " " + response.cliente.cognome_utente;
        }

        /// <summary>
        /// The stack is cleared as soon as any response arrives, so a failed or empty reply leaves
        /// no stale rows. This request has no error handler, so on a transport error the old rows
        /// stay.
        /// </summary>
        void LoadGestione()
        {
            var http = new HttpHelper();
            http.Get<CassaGestioneHttpResponse>("api_azienda_coda_casse.php", new Dictionary<string, string> { { "action", "get_gestione" }, { "id_cassa", _cassa.id } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<CassaGestioneHttpResponse>)e).response;
                GestioneStack.Children.Clear();
                if (response.Success != 1 || response.code == null)
                    return;
                foreach (var coda in response.code)
                {
                    var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                    row.Children.Add(new Label { Text = "N° " + coda.numero + " - " + coda.nome_utente + " " + coda.cognome_utente, TextColor = Color.FromHex("#303030"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand });
                    var gestito = new Button { Text = "Gestito", FontSize = 12, BackgroundColor = Color.FromHex("#3367d6"), TextColor = Color.White };
                    // Each button captures its own coda, because a foreach variable is new on
                    // every pass, so it sends that entry's id as id_coda.
                    gestito.Clicked += (s, a) => SendAction("gestito", coda.id);
                    row.Children.Add(gestito);
                    GestioneStack.Children.Add(row);
                }
            };
        }

        /// <summary>
        /// The till id goes in the POST body and the action in the query. A blank id_coda_next
        /// means nobody was waiting: an alert says so, and the page is still reloaded.
        /// </summary>
        void ChiamaSuccessivo()
        {
            IsLoading = true;
            var http = new HttpHelper();
            http.Post<CassaSuccessivoHttpResponse>("api_azienda_coda_casse.php", new Dictionary<string, string> { { "action", "chiama_successivo" } }, new Dictionary<string, string> { { "id_cassa", _cassa.id } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<CassaSuccessivoHttpResponse>)e).response;
                IsLoading = false;
                if (response.Success == 1)
                {
                    if (string.IsNullOrWhiteSpace(response.id_coda_next))
                        Prometheus.DisplayAlert("Coda", "Nessun cliente in coda", "Ok", AlertKind.Generic);
                    Refresh();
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

        /// <summary>
        /// Shared by the toggle and the "Gestito" buttons. id_coda is added only when given. A
        /// success reloads through Refresh, which raises the overlay again until the new state
        /// arrives.
        /// </summary>
        void SendAction(string action, string idCoda = null)
        {
            IsLoading = true;
            var post = new Dictionary<string, string> { { "id_cassa", _cassa.id } };
            if (idCoda != null)
                post["id_coda"] = idCoda;
            var http = new HttpHelper();
            http.Post<HttpResponse>("api_azienda_coda_casse.php", new Dictionary<string, string> { { "action", action } }, post);
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;
                IsLoading = false;
                if (response.Success == 1)
                {
                    Refresh();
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
    }
}
