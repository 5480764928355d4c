/*
 * Lists the tills of the activity, fetched with action get_casse, each showing its name and
 * whether it is open. Refresh runs on every appearance and on pull-to-refresh. It clears both the
 * loading overlay and the pull spinner on every outcome. Selecting a till pushes a CassaPage for
 * it.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.CodaCasse
{
    /// <summary>
    /// The tills of the activity, open or closed. A till opens its queue page.
    /// </summary>
    public class ElencoCasse : LoadingPage, IRefreshablePage
    {
        private readonly ListView listView;

        public ElencoCasse()
        {
            Title = Strings.Get("coda_casse");
            BackgroundColor = Color.White;
            listView = new ListView
            {
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell { TextColor = Color.FromHex("#303030") };
                    cell.SetBinding(TextCell.TextProperty, "cassa");
                    // The converter turns the aperta flag into the detail text under each till
                    // name.
                    cell.SetBinding(TextCell.DetailProperty, "aperta", converter: new StatoCassaConverter());
                    return cell;
                })
            };
            listView.Refreshing += (sender, e) => Refresh();
            listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem is Cassa cassa)
                {
                    ControllerPage.PushNewPage(new CassaPage(cassa));
                }
                // Clearing the selection lets the same till be opened again. The null event this
                // raises fails the type test.
                listView.SelectedItem = null;
            };
            InnerContent = listView;
            DidAppear += (sender, e) => Refresh();
        }

        public void Refresh()
        {
            IsLoading = true;
            var http = new HttpHelper();
            http.Get<CasseHttpResponse>("api_azienda_coda_casse.php", new Dictionary<string, string> { { "action", "get_casse" } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<CasseHttpResponse>)e).response;
                IsLoading = false;
                listView.IsRefreshing = false;
                if (response.Success == 1)
                {
                    // A null list from the server becomes an empty list, so a failed load cannot
                    // leave old tills on screen without an error.
                    listView.ItemsSource = response.casse ?? new List<Cassa>();
                    return;
                }
                Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                IsLoading = false;
                listView.IsRefreshing = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        class StatoCassaConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Only a boxed true gives "Aperta". false, null and any non-boolean value give
                // "Chiusa".
                return value is bool aperta && aperta ? "Aperta" : "Chiusa";
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding is one-way, so converting back is never needed and throws.
                throw new System.NotSupportedException();
            }
        }
    }
}
