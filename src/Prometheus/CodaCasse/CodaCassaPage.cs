using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.CodaCasse
{
    /// <summary>
    /// The customer's place in the till queue: the ticket number, its state, how many wait before
    /// it and the number being served. Opened from the menu it first puts the customer in the
    /// queue; the queue socket and pushes refresh it through RefreshBackground.
    /// </summary>
    public class CodaCassaPage : LoadingPage, IRefreshablePage
    {
        private readonly Label NumeroLabel, StatoLabel, CodaLabel, AttesaLabel, ServitoLabel;
        private bool _mettiInCoda;

        public CodaCassaPage(bool mettiInCoda)
        {
            _mettiInCoda = mettiInCoda;
            Title = Strings.Get("coda_casse");
            BackgroundColor = Color.White;

            NumeroLabel = new Label { FontSize = 48, FontAttributes = FontAttributes.Bold, TextColor = Configs.MainColors[0], HorizontalTextAlignment = TextAlignment.Center };
            StatoLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#303030"), HorizontalTextAlignment = TextAlignment.Center };
            CodaLabel = new Label { FontSize = 15, TextColor = Color.FromHex("#303030"), HorizontalTextAlignment = TextAlignment.Center };
            AttesaLabel = new Label { FontSize = 15, TextColor = Color.FromHex("#303030"), HorizontalTextAlignment = TextAlignment.Center };
            ServitoLabel = new Label { FontSize = 15, TextColor = Color.FromHex("#303030"), HorizontalTextAlignment = TextAlignment.Center };

            InnerContent = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 20,
                    Spacing = 12,
                    Children = { NumeroLabel, StatoLabel, CodaLabel, AttesaLabel, ServitoLabel }
                }
            };
            DidAppear += (sender, e) => Refresh();
        }

        public void Refresh()
        {
            IsLoading = true;
            Load(true, null);
        }

        /// <summary>
        /// Reloads without the loading overlay. tuoTurno is "true" when the refresh comes from the
        /// customer's own turn or handling, "false" for a plain queue change.
        /// </summary>
        public void RefreshBackground(string tuoTurno)
        {
            Load(false, tuoTurno);
        }

        /// <summary>
        /// The first load of a page opened with mettiInCoda joins the queue; every other load only
        /// reads the customer's ticket.
        /// </summary>
        void Load(bool withLoader, string tuoTurno)
        {
            var query = new Dictionary<string, string> { { "action", _mettiInCoda ? "metti_in_coda" : "get_coda" } };
            if (tuoTurno != null)
                query["tuo_turno"] = tuoTurno;
            _mettiInCoda = false;

            var http = new HttpHelper();
            http.Get<CodaHttpResponse>("api_coda_casse.php", query);
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<CodaHttpResponse>)e).response;
                if (withLoader) IsLoading = false;
                if (response.Success == 1)
                {
                    LoadView(response);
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

        void LoadView(CodaHttpResponse response)
        {
            var coda = response.coda;
            // The ticket id is what queue pushes and socket messages are matched against.
            if (coda != null && coda.gestito != "1")
                Prometheus.idCoda = coda.id;

            NumeroLabel.Text = coda == null ? "" : "N° " + coda.numero;
            if (coda == null)
                StatoLabel.Text = response.can_coda ? "Non sei in coda" : "Al momento non è possibile mettersi in coda";
            else if (response.tuo_turno)
                StatoLabel.Text = "È il tuo turno!" + (string.IsNullOrWhiteSpace(response.cassa) ? "" : "\n" + response.cassa);
            else if (coda.in_gestione == "1")
                StatoLabel.Text = "In gestione";
            else if (coda.gestito == "1")
                StatoLabel.Text = "Servito";
            else
                StatoLabel.Text = "Sei in coda";
            CodaLabel.Text = "Persone in coda: " + response.quanti_coda;
            AttesaLabel.Text = "Attesa stimata: " + response.attesa;
            AttesaLabel.IsVisible = coda != null && !response.tuo_turno && !string.IsNullOrWhiteSpace(response.attesa);
            ServitoLabel.Text = "Numero servito: " + response.numero_servito;
            ServitoLabel.IsVisible = !string.IsNullOrWhiteSpace(response.numero_servito);
        }
    }
}
