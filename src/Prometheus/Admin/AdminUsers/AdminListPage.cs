/*
 * Loads the staff user list from the server and shows one row per user. The page fetches once on
 * its first appearance and again on each pull-to-refresh. Every fetch uses its own HttpHelper, and
 * both its result and error handlers clear the loading overlay and the refresh spinner.
 */
using System.Collections.Generic;
using Prometheus.Core.Utils;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.AdminUsers
{
    using AdminUser = global::Prometheus.Core.Entities.Admin;

    public class AdminListHttpResponse : HttpResponse
    {
        /// <summary>
        /// The users list carried by the response; a null list is shown as an empty one.
        /// </summary>
        public List<AdminUser> utenti { get; set; }
    }

    /// <summary>
    /// The staff users of the activity, with their email and last access.
    /// </summary>
    public class AdminListPage : LoadingPage, IRefreshablePage
    {
        private readonly ListView listView;
        private bool _loaded;

        public AdminListPage()
        {
            Title = Strings.Get("lista_utenti");
            BackgroundColor = Color.White;
            listView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var nome = new Label { FontAttributes = FontAttributes.Bold, FontSize = 15, TextColor = Color.FromHex("#303030") };
                    // Joins the nome and cognome fields with a space; for example, "A" and "B"
                    // give "A B".
                    nome.SetBinding(Label.TextProperty, new MultiBinding { StringFormat = "{0} {1}", Bindings = { new Binding("nome"), new Binding("cognome") } });
                    var user = new Label { FontSize = 13, TextColor = Color.FromHex("#303030") };
                    user.SetBinding(Label.TextProperty, "email");
                    var login = new Label { FontSize = 12, TextColor = Color.Gray };
                    // last_login is shown after the fixed prefix given in the format.
                    login.SetBinding(Label.TextProperty, "last_login", stringFormat: "Ultimo accesso: {0}");
                    return new ViewCell { View = new StackLayout { Padding = new Thickness(15, 10), Spacing = 2, Children = { nome, user, login } } };
                })
            };
            listView.Refreshing += (sender, e) => Refresh();
            InnerContent = listView;
            DidAppear += (sender, e) =>
            {
                // _loaded makes later appearances skip the automatic fetch, leaving refreshing to
                // the pull gesture.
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
            http.Get<AdminListHttpResponse>("api_azienda_utenti.php", new Dictionary<string, string> { { "action", "get_users" } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<AdminListHttpResponse>)e).response;
                IsLoading = false;
                listView.IsRefreshing = false;
                // Only Success equal to 1 replaces the list; any other value keeps the old rows
                // and shows the server's error text.
                if (response.Success == 1)
                {
                    // A null user list becomes an empty one, so the rows are cleared rather than
                    // kept.
                    listView.ItemsSource = response.utenti ?? new List<AdminUser>();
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
    }
}
