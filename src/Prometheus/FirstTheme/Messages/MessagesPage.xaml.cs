/*
 * Lists the member's conversations fetched with get_chats from api_chat.php, first on construction
 * and then on every pull to refresh. A successful reply replaces the list's ItemsSource, while
 * failures show the server's error or a generic one. Choosing a row raises ChatSelected for the
 * hosting code.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Messages
{
    /// <summary>
    /// The member's conversations. ChatSelected is raised with the list as sender, so the
    /// handler reads the chosen Chat from its SelectedItem and clears it.
    /// </summary>
    public partial class MessagesPage : LoadingPage, IRefreshablePage
    {
        public event EventHandler ChatSelected;

        public MessagesPage()
        {
            InitializeComponent();
            Refresh();
        }

        public void Refresh()
        {
            // A pull to refresh already shows the list's own indicator, so the full-page loading
            // state is used only for the first load or a Refresh called from code.
            IsLoading = !listView.IsRefreshing;
            var httpHelper = new HttpHelper();
            httpHelper.Get<MessagesHttpResponse>("api_chat.php", new Dictionary<string, string> { { "action", "get_chats" } });
            httpHelper.OnResult += (sender, e) =>
            {
                IsLoading = false;
                // Both outcomes end the pull indicator as well as the loading state.
                listView.IsRefreshing = false;
                var response = ((HttpHelperEventArgs<MessagesHttpResponse>)e).response;
                if (response.Success == 1)
                    listView.ItemsSource = response.Chat;
                else
                    global::Prometheus.Prometheus.DisplayError(response.Error);
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
                listView.IsRefreshing = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }

        void Handle_Refreshing(object sender, EventArgs e)
        {
            Refresh();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with null, which is ignored here.
            if (e.SelectedItem != null)
                ChatSelected?.Invoke(listView, e);
        }
    }
}
