/*
 * Lists the contact forms received, or the quotes when the page is built with preventivi set, for
 * all customers or for one. Every refresh sends a fresh get_forms_inviate request and replaces the
 * ListView's items with the result. Pull-to-refresh and the first appearance both start that
 * request. Tapping a row marks it read in memory and opens its detail page. When the page appears
 * again, the rows are rebuilt from the items already loaded, so that change shows without a server
 * call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Forms
{
    /// <summary>
    /// Contacts received through the forms, or the quotes when preventivi is set; limited to one
    /// customer when SelectedCustomerId is set. Unread rows are highlighted.
    /// </summary>
    public class FormsListPage : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Read on every Refresh, so it must be set before the page first appears for the first
        /// load to be filtered.
        /// </summary>
        public string SelectedCustomerId { get; set; }

        private readonly bool _preventivi;
        private readonly ListView listView;
        /// <summary>
        /// Tells the first appearance, which loads from the server, apart from later ones, which
        /// only redraw.
        /// </summary>
        private bool _loaded;

        public FormsListPage(string title, bool preventivi = false)
        {
            _preventivi = preventivi;
            Title = string.IsNullOrWhiteSpace(title) ? Strings.Get("contatti_ricevuti") : title;
            BackgroundColor = Color.White;
            listView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var titolo = new Label { FontAttributes = FontAttributes.Bold, FontSize = 15, TextColor = Color.FromHex("#303030") };
                    titolo.SetBinding(Label.TextProperty, "titolo");
                    var nominativo = new Label { FontSize = 13, TextColor = Color.FromHex("#303030") };
                    nominativo.SetBinding(Label.TextProperty, "Nominativo");
                    nominativo.SetBinding(VisualElement.IsVisibleProperty, "NominativoVisible");
                    var data = new Label { FontSize = 12, TextColor = Color.Gray };
                    data.SetBinding(Label.TextProperty, "DataParsed");
                    var stack = new StackLayout { Padding = new Thickness(15, 10), Spacing = 2, Children = { titolo, nominativo, data } };
                    stack.SetBinding(VisualElement.BackgroundColorProperty, "CellBackgroundColor");
                    return new ViewCell { View = stack };
                })
            };
            listView.Refreshing += (sender, e) => Refresh();
            listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem is FormInviata form)
                {
                    // Only the local item changes here; no request is sent to mark the form read.
                    form.letto = "1";
                    ControllerPage.PushNewPage(new FormDetailPage(form.id_form_iscritto, _preventivi));
                }
                // Clearing the selection lets the same row fire ItemSelected again on its next
                // tap.
                listView.SelectedItem = null;
            };
            InnerContent = listView;

            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
                else
                {
                    // Setting the same source back after null makes the ListView rebuild its
                    // cells, so values changed on the items since they were bound, such as letto,
                    // are read again.
                    var source = listView.ItemsSource;
                    listView.ItemsSource = null;
                    listView.ItemsSource = source;
                }
            };
        }

        public void Refresh()
        {
            IsLoading = true;
            var args = new Dictionary<string, string>
            {
                { "action", "get_forms_inviate" },
                { "preventivi", _preventivi ? "1" : "0" }
            };
            // A blank id sends no id_cliente at all, so the server returns forms for every
            // customer.
            if (!string.IsNullOrWhiteSpace(SelectedCustomerId))
                args["id_cliente"] = SelectedCustomerId;

            var http = new HttpHelper();
            http.Get<FormInviateHttpResponse>("api_azienda_forms.php", args);
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<FormInviateHttpResponse>)e).response;
                IsLoading = false;
                listView.IsRefreshing = false;
                if (response.Success == 1)
                {
                    // A missing list shows as an empty page rather than keeping the old rows.
                    listView.ItemsSource = response.forms_inviate ?? new ObservableCollection<FormInviata>();
                    return;
                }
                // On failure the rows already shown stay in place.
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
