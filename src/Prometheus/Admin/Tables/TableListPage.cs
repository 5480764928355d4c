/*
 * Lists the tables of the restaurants the admin manages, fetched with get_table_list. Each row
 * shows the table title and its activity name. A tap opens that table's orders. The list loads on
 * the first appearance and afterwards only on pull-to-refresh.
 */
using System.Collections.Generic;
using Prometheus.Admin.Reservation;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Tables
{
    /// <summary>
    /// Tables of the restaurants the admin manages. A tap opens the orders of that table.
    /// </summary>
    public class TableListPage : LoadingPage, IRefreshablePage
    {
        readonly ListView listView;

        public TableListPage()
        {
            Title = Strings.Get("lista_tavoli");
            BackgroundColor = Color.White;
            listView = new ListView
            {
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row shows the CellTitle of the Tavoli item, with the activity name as
                    // its detail line.
                    var cell = new TextCell { TextColor = Color.FromHex("#303030"), DetailColor = Color.Gray };
                    cell.SetBinding(TextCell.TextProperty, "CellTitle");
                    cell.SetBinding(TextCell.DetailProperty, "nome_attivita");
                    return cell;
                })
            };
            listView.Refreshing += (sender, e) => Refresh();
            listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem is Tavoli table)
                {
                    ControllerPage.PushNewPage(new TableReservationPage(table));
                }
                // Clearing the selection lets the same table be tapped again.
                listView.SelectedItem = null;
            };
            InnerContent = listView;

            // Local flag captured by the handler: only the first appearance loads, and returning
            // from a table's orders does not reload.
            bool loaded = false;
            DidAppear += (sender, e) =>
            {
                if (!loaded)
                {
                    loaded = true;
                    Refresh();
                }
            };
        }

        public void Refresh()
        {
            IsLoading = true;
            var http = new HttpHelper();
            http.Get<TavoliHttpResponse>("api_azienda_prenotazioni_v3.php", new Dictionary<string, string> { { "action", "get_table_list" } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<TavoliHttpResponse>)e).response;
                IsLoading = false;
                listView.IsRefreshing = false;
                if (response.Success == 1)
                {
                    // A missing list shows as empty.
                    listView.ItemsSource = response.tavoli ?? new List<Tavoli>();
                    return;
                }
                // On failure the tables already shown stay listed.
                Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                IsLoading = false;
                listView.IsRefreshing = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
