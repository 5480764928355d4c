/*
 * Shows the details of one invitation-style booking record, either handed in by the caller or
 * fetched from the server by its id. Each time the page appears, it can show a one-time payment
 * success alert and then, while _refresh is true, either renders the record it holds or calls
 * Refresh. Refresh sends a GET to api_order_list.php and, on a successful non-empty reply, stores
 * the first record in CurrentPrenotazione before calling LoadView. LoadView clears and rebuilds
 * the summary and product stacks from that shared record.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Resources;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product
{
    public partial class InvitoDetailPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Starts true and gates the reload in the DidAppear handler, so every appearance
        /// re-renders or refetches while it stays true.
        /// </summary>
        private bool _refresh { get; set; } = true;
        public global::Prometheus.Core.Entities.PrenotazioneNew CurrentPrenotazione { get; set; }

        private NewOrderPage FromPage { get; set; }

        /// <summary>
        /// Retrieve a variable for take id_order where user click and if prenotObj is null,
        /// so start to refresh data from server
        /// </summary>
        private string IdOrder { get; set; }

        /// <summary>
        /// Take a boolean for display a success alert when user have done a payment.
        /// If no nedd this alert, set to false.
        /// </summary>
        private bool DisplaySuccessAlert { get; set; }

        /// <summary>
        /// A passed record takes priority and its id becomes IdOrder. If the record is null and
        /// idOrder is blank, the appearance handler shows an unknown error.
        /// </summary>
        public InvitoDetailPage(global::Prometheus.Core.Entities.PrenotazioneNew currentPrenotazione, NewOrderPage fromPage, string idOrder = null, bool displaySuccessAlert = false)
        {
            InitializeComponent();

            Title = Strings.Get("Detail");

            CurrentPrenotazione = currentPrenotazione;
            FromPage = fromPage;
            DisplaySuccessAlert = displaySuccessAlert;

            if (CurrentPrenotazione != null)
            {
                IdOrder = CurrentPrenotazione.id;
            }
            else
            {
                IdOrder = idOrder;
            }

            // Runs on every appearance, not only the first, so the content is rebuilt each time
            // the page comes back into view.
            DidAppear += async (sender, args) =>
            {
                if (DisplaySuccessAlert)
                {
                    // The flag is cleared before the alert is awaited, so a later appearance does
                    // not show it again.
                    DisplaySuccessAlert = false;
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), Strings.Get("PaymentSuccess"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
                }

                if (_refresh)
                {
                    if (CurrentPrenotazione != null)
                    {
                        // A record already in memory is rendered directly, with no server call.
                        LoadView();
                    }
                    else if (!string.IsNullOrWhiteSpace(IdOrder))
                    {
                        Refresh();
                    }
                    else
                    {
                        await Prometheus.DisplayUnknownError(null);
                    }
                }
            };

            Prometheus.TrackEvent("Page: \"Orders Detail Page\" visited (OrderDetailPage)");
        }

        public void Refresh()
        {
            IsLoading = true;

            var dic = new Dictionary<string, string>();
            // The same id is sent under both keys.
            dic["id_prenotazione"] = IdOrder;
            dic["id_invito"] = IdOrder;
            var helper = new HttpHelper();
            helper.Get<global::Prometheus.Core.HttpResponses.OrderListHttpResponse>("api_order_list.php", dic);

            helper.OnResult += async (sender, e) =>
            {
                var args = (HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.OrderListHttpResponse>)e;
                var response = args.response;

                IsLoading = false;

                // Only the first returned record is used, even if several come back.
                if (response.Success == 1 && response.prenotazioni != null && response.prenotazioni.Count > 0)
                {
                    CurrentPrenotazione = response.prenotazioni[0];
                    LoadView();
                }
                else if (response.Success == 1)
                {
                    // A successful reply with a null or empty list lands here.
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), "Non trovo la prenotazione desiderata...", Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
                else
                {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    // On this error code the whole request is repeated after the alert and a 200
                    // ms pause, with a new HttpHelper each time, for as long as the server keeps
                    // returning it.
                    if (response.ErrorCode == "need_refresh")
                    {
                        await Task.Delay(200);
                        Refresh();
                    }
                }
            };

            // Transport-level failures clear the loading state and pass the exception to the
            // generic error display.
            helper.OnError += async (sender, e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        private void LoadView()
        {
            // Clearing first stops repeated calls, one per appearance, from stacking duplicate
            // children; a null record then leaves both stacks empty.
            ProdStack.Children.Clear();
            DetailStack.Children.Clear();

            if (CurrentPrenotazione == null)
                return;

            #region SUMMARY

            TitleView.BackgroundColor = Xamarin.Forms.Color.FromHex("#008a10");
            TitleLabel.TextColor = Xamarin.Forms.Color.White;
            TitleLabel.Text = CurrentPrenotazione.cliente;
            EditLabel.IsVisible = true;
            EditLabel.Text = "ti ha invitato";

            var numProds = CurrentPrenotazione.conto_prodotti.HasValue ? CurrentPrenotazione.conto_prodotti.Value : 0;

            // ActivityName is only made visible here and never hidden by this method.
            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.Ombrellone))
            {
                ActivityName.IsVisible = true;
                ActivityName.Text = CurrentPrenotazione.Ombrellone;
            }

            DetailStack.Children.Add(new Product.Core.OrderView(CurrentPrenotazione));
            
            #endregion

            #region PRODUCTS

            if (CurrentPrenotazione.prodotti != null)
            {
                foreach (var prenProd in CurrentPrenotazione.prodotti)
                {
                    // Each product gets its own view followed by a 0.5-high gray divider, so the
                    // last product is also followed by one.
                    var view = new Product.Core.PrenotazioneProdottoView(prenProd, null, false, null, false, this);
                    
                    ProdStack.Children.Add(view);

                    StackLayout divider = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Xamarin.Forms.Color.Gray, HeightRequest = 0.5 };
                    ProdStack.Children.Add(divider);
                }
            }

            NumProdLbl.Text = ("numero prodotti: ".ToUpper() + CurrentPrenotazione.num_prodotti);

            #endregion

            // Reached only when a non-null record was rendered, so the final section stays hidden
            // until then.
            FinalStack.IsVisible = true;
        }

        private void LeaveInvite(object sender, EventArgs e)
        {
            
        }
    }
}
