/*
 * Searches the business's customers by typed text and lets the user pick one for the call. The
 * search button sends one GET request through HttpHelper, and a successful reply replaces the
 * list's items. Tapping a row copies that customer's id into the shared Setting before OnSelect
 * fires, so the owner reads the choice from that same object.
 */
using System;
using System.Collections.Generic;
using Prometheus.Admin.Customers;
using Prometheus.Core.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// Searches the activity's customers; the chosen one is stored in SettingIniziale.UserinCall
    /// before OnSelect is raised.
    /// </summary>
    public class LiveVideoSearchPage : LoadingPage
    {
        public Setting SettingIniziale { get; set; }
        public EventHandler OnSelect { get; set; }

        readonly ListView _list;

        public LiveVideoSearchPage(Setting setting)
        {
            SettingIniziale = setting;
            Title = "Cerca cliente";
            BackgroundColor = Color.White;

            var searchBar = new SearchBar { Placeholder = "Cerca" };
            searchBar.SearchButtonPressed += (sender, e) => Cerca(searchBar.Text);
            _list = new ListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var cell = new TextCell();
                    cell.SetBinding(TextCell.TextProperty, nameof(Clienti.nome_utente));
                    cell.SetBinding(TextCell.DetailProperty, nameof(Clienti.email));
                    return cell;
                })
            };
            _list.ItemTapped += (sender, e) =>
            {
                // Rows are the Clienti of the last successful search, so the cast holds; the id is
                // written before the event so handlers already see it.
                SettingIniziale.UserinCall = ((Clienti)e.Item).id;
                OnSelect?.Invoke(this, EventArgs.Empty);
            };

            InnerContent = new StackLayout { Children = { searchBar, _list } };
        }

        void Cerca(string ricerca)
        {
            // Empty text sends no request and leaves the current results in place.
            if (string.IsNullOrEmpty(ricerca))
                return;

            Prometheus.AppIsLoading = true;
            var http = new HttpHelper();
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<ClientiHttpResponse>)e).response;
                Prometheus.AppIsLoading = false;
                // On a failed reply the error is shown and the list keeps its previous rows.
                if (response.Success == 1)
                    _list.ItemsSource = response.clienti;
                else
                    Prometheus.DisplayError(response.Error);
            };
            // A transport error only clears the loading flag; no message is shown and the list is
            // unchanged.
            http.OnError += (sender, e) => Prometheus.AppIsLoading = false;
            // segmento is always 0, so every search asks for the same first segment of matches for
            // the typed text.
            http.Get<ClientiHttpResponse>("api_azienda_clienti_v2.php", new Dictionary<string, string> { { "segmento", "0" }, { "ricerca", ricerca } });
        }
    }
}
