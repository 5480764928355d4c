/*
 * Shows the reservations of one table, grouped, on a loading page. The constructor stores the
 * table and triggers a single Refresh on the page's first appearance. Refresh asks HttpHelper for
 * the table's reservations. Its result handler either fills listView or swaps in an empty-state
 * view, and that view's button calls Refresh again. Selecting a group pushes a ReservationListPage
 * holding that group's reservations.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Admin.Tables;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Utils;
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation
{
    public partial class TableReservationPage : LoadingPage, IRefreshablePage
    {
        private ContentView NothingToShowContent { get; set; }
        private Tavoli _currentTable { get; set; }
        /// <summary>
        /// Starts true and is cleared on first appearance, so the automatic load runs once per page
        /// instance rather than every time the page reappears.
        /// </summary>
        private bool _reloadFlag { get; set; } = true;

        public TableReservationPage (Tavoli currentTable)
        {
            InitializeComponent();
            _currentTable = currentTable;
            Title = "Ordini Tavolo n°" + _currentTable.numero;
            DidAppear += (sender, args) => {
				// Clearing the flag before calling Refresh keeps later DidAppear events from
				// reloading the data.
				if (_reloadFlag) {
					_reloadFlag = false;
                    Refresh();
                }
			};
        }

        /// <summary>
        /// Each call creates its own HttpHelper and handlers. IsLoading is set here and reset in
        /// both the result handler and the error handler.
        /// </summary>
        public void Refresh() {
            IsLoading = true;
            var httpHelper = new HttpHelper();
            httpHelper.
            Get<TableReservationHttpResponce>("api_azienda_prenotazioni_v3.php", new Dictionary<string, string>
            {
                { "action", "get_reservation_by_table" },
                { "table_id", _currentTable.id },
            });
            httpHelper.
            OnResult += (sender, e) => {
                var args = (HttpHelperEventArgs<TableReservationHttpResponce>)e;
                var response = args.response;
                IsLoading = false;
                // A Success value of 1 means the request worked; any other value shows the
                // server's Error text in an alert.
                if (response.Success == 1)
                {
                    // A null list and an empty list both lead to the courtesy message instead of
                    // an empty list.
                    if(response.prenotazioni_raggruppate == null || response.prenotazioni_raggruppate.Count == 0) {
                        ShowCourtesyMessage();
                        return;
                    }

                    // Putting listView back as InnerContent replaces any courtesy view left by an
                    // earlier empty result.
                    InnerContent = listView;
                    listView.ItemsSource = response.prenotazioni_raggruppate;
                    return;
                }
                DisplayAlert(Strings.Get("Error"), response.Error, "Ok");
            };
            httpHelper.OnError += (sender, e) => {
                IsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        private void CellSelected(object sender, SelectedItemChangedEventArgs e) {
            // The type check also rejects null, so only GroupedReservations rows open the detail
            // page.
            if(listView.SelectedItem != null && listView.SelectedItem is GroupedReservations) {
                var selectedReservation = (GroupedReservations)listView.SelectedItem;

                var reservationDetailPage = new ReservationListPage(null,selectedReservation.prenotazioni,false,"");

                ControllerPage.PushNewPage(
                    reservationDetailPage
                );
            }

            // Clearing the selection lets the same row be tapped again; the null check above turns
            // the resulting re-entry into a no-op.
            listView.SelectedItem = null;
		}

        private void ShowCourtesyMessage()
        {
            // A fresh view is built on each empty result and becomes the page's InnerContent.
            NothingToShowContent = new ContentView();
            NothingToShowContent.IsVisible = true;

            var mainStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 13,

            };

            Label message = new Label
            {
                Text = "Nessuna prenotazione su questo tavolo da mostrare...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(30),
                FontSize = 20,
                TextColor = Color.Silver,
            };

            Button RefreshButton = new Button
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Image = "refresh.png",
                Opacity = 0.6,
                BackgroundColor = Color.Transparent,
            };
            // Retrying goes through Refresh, which swaps this view out for listView once
            // reservations arrive.
            RefreshButton.Clicked += (sender, e) => {
                Refresh();
            };


            stack.Children.Add(message);

            stack.Children.Add(RefreshButton);

            mainStack.Children.Add(stack);

            NothingToShowContent.Content = mainStack;

            InnerContent = NothingToShowContent;
        }
    }
}
