/*
 * Lists the user's orders, or the table orders when built for a table cart, and routes a tapped
 * entry to the cart, order or invitation screen. Entries come either from the reservations passed
 * to the constructor or from Refresh, which fetches them from the order list endpoint. LoadView
 * then binds them, or shows a courtesy message when there are none. On each appearance, DidAppear
 * uses ReloadFlag to decide whether to fetch again or just rebind the list already held.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Core.Entities;
using Prometheus.Resources;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.UtilityPages.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product
{
    public partial class NewOrderPage : LoadingPage, IRefreshablePage {

        private List<PrenotazioneNew> Prenotazioni { get; set; }

        /// <summary>
        /// Shows a payment success alert once, on the first appearance.
        /// </summary>
        private bool DisplaySuccessAlert { get; set; }

        private bool IsTableCart { get; set; }

        private ContentView NothingToShowContent { get; set; }

        /// <summary>
        /// When true, the next appearance fetches from the server and clears the flag; otherwise
        /// the held list is only rebound. Setting it to true forces a fetch on the next appearance.
        /// </summary>
        public bool ReloadFlag { get; set; } = true;

        public NewOrderPage (bool displaySuccessAlert = false, bool isTableCart = false, List<PrenotazioneNew> reservations = null)
		{
			InitializeComponent();

            DisplaySuccessAlert = displaySuccessAlert;
            IsTableCart = isTableCart;

            // The title is the configured DicituraOrdini when set, else MyOrders; table carts use
            // TableOrders with its first letter capitalised.
            if (!isTableCart)
            {
                if (!string.IsNullOrWhiteSpace(global::Prometheus.Core.Configs.DicituraOrdini))
                {
                    Title = global::Prometheus.Core.Configs.DicituraOrdini;
                }
                else
                {
                    Title = Strings.Get("MyOrders");
                }
            }
            else 
            {
                Title = Valsaria.Utils.Extensions.CapitalizeFirst(Strings.Get("TableOrders"));
            }

            DidAppear += async delegate {
                if (DisplaySuccessAlert)
                {
                    DisplaySuccessAlert = false;
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), Strings.Get("PaymentSuccess"), Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Success);
                }

                // Passed reservations take priority: they are rebound on every appearance, and
                // DidAppear then never fetches from the server.
                if ( reservations != null )
                {
                    Prenotazioni = reservations;
                    LoadView();
                }
                else
                {
                    if (ReloadFlag)
                    {
                        ReloadFlag = false;
                        Refresh();
                    }
                    else
                    {
                        RefreshListView();
                    }
                }
                

            };

            Prometheus.TrackEvent("Page: \"Orders List Page\" visited (NewOrderPage)");
        }

        public void Refresh()
        {
            IsLoading = true;
            var getParams = new Dictionary<string, string>();
            // get_table_cart=true asks for table orders; otherwise the request has no parameters.
            if (IsTableCart)
            {
                getParams["get_table_cart"] = "true";
            }
            var tempHttpHelper = new HttpHelper();
            tempHttpHelper.Get<OrderListHttpResponse>("api_order_list.php", getParams, null);
            tempHttpHelper.OnResult += async (sender, e) =>
            {
                var tempArgs = e as HttpHelperEventArgs<OrderListHttpResponse>;
                var response = tempArgs.response;
                IsLoading = false;

                if (response.Success == 1)
                {
                    Prenotazioni = response.prenotazioni;
                    LoadView();
                }
                else
                {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);

                    // need_refresh retries the fetch after the alert and a 200 ms pause, and keeps
                    // doing so as long as the server answers the same way.
                    if ( response.ErrorCode == "need_refresh" )
                    {
                        await Task.Delay(200);
                        Refresh();
                    }
                }
            };
            tempHttpHelper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }



        private void RefreshListView()
        {
            // Clearing ItemsSource first makes the list rebind even when the same list instance is
            // set again.
            listView.ItemsSource = null;
            LoadView();
        }
        

        private void LoadView()
        {
            if (Prenotazioni == null || Prenotazioni.Count == 0)
            {
                ShowCourtesyMessage();
                return;
            }

            HideCourtesyMessage();

            listView.ItemsSource = Prenotazioni;

            try
            {
                var _dataTemplateSelector = new OrderDataTemplateSelector();
                if (_dataTemplateSelector != null)
                {
                    listView.ItemTemplate = _dataTemplateSelector;
                }
            }
            catch (Exception) { }
        }


        void CellSelected(object sender, SelectedItemChangedEventArgs e)
        {
			if ( listView.SelectedItem != null && listView.SelectedItem is PrenotazioneNew )
			{
				var tempPrenotazioneNew = (PrenotazioneNew)listView.SelectedItem;


                // Entries with open_cart, and pending ones, open the cart. Any other entry opens
                // the order modal when tipo is "order", or an invitation detail page otherwise.
                if (tempPrenotazioneNew.open_cart)
                {
                    global::Prometheus.Navigation.ControllerPage.OpenCartModal();
                }
                else if (tempPrenotazioneNew.stato != "pending")
				{
                    if (!string.IsNullOrWhiteSpace(tempPrenotazioneNew.tipo) && tempPrenotazioneNew.tipo == "order")
                    {
                        //ordine
                        global::Prometheus.Navigation.ControllerPage.OpenOrderModal(tempPrenotazioneNew, this);
                    }
                    else
                    {
                        //invito
                        var invitoDetailPage = new InvitoDetailPage(tempPrenotazioneNew, fromPage: this);
                        global::Prometheus.Navigation.ControllerPage.PushNewPage(invitoDetailPage);
                    }

				}
				else
				{
                    global::Prometheus.Navigation.ControllerPage.OpenCartModal();
                }
			}
			// Clearing the selection lets the same row be tapped again.
			listView.SelectedItem = null;
		}


        public void HideCourtesyMessage()
        {
            if (NothingToShowContent != null)
                NothingToShowContent.IsVisible = false;
            InnerContent = listView;
        }

        public void ShowCourtesyMessage(string message = null, string imageSource = null, bool canRefresh = true)
        {
            // The defaults are the NothingToShow text and sleep.png; each call builds a new
            // content view whose refresh button calls Refresh.
            if (string.IsNullOrWhiteSpace(message))
            {
                message = global::Prometheus.FirstTheme.Resources.Strings.Get("NothingToShow");
            }

            if (string.IsNullOrWhiteSpace(imageSource))
            {
                imageSource = "sleep.png";
            }

            NothingToShowContent = new ContentView();
            NothingToShowContent.IsVisible = true;

            var courtesyView = new CourtesyView(message, imageSource, canRefresh);
            courtesyView.RefreshClicked += delegate
            {
                Refresh();
            };

            NothingToShowContent.Content = courtesyView;

            InnerContent = NothingToShowContent;
        }

    }
}
