/*
 * Base page for a list of chats backed by one server endpoint. The subclass supplies that endpoint
 * as Api and decides in OpenChat what happens when a chat is picked. UpdateMessageList asks for
 * action get_chats. On success it stores the assignable users in Assegnabili and feeds the chats
 * to the ListView. The same method runs on each appearance, on pull-to-refresh and through
 * Refresh. ChatListCell draws each row from the bound chat item.
 */
using System.Collections.Generic;
using Prometheus.Core.Utils;
using Prometheus.UI.Widgets;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// Conversations of one chat endpoint, newest first, reloaded on every appearance and on each
    /// push about a new message.
    /// </summary>
    public abstract class ChatListPage : LoadingPage, IRefreshablePage
    {
        protected readonly ListView listView;
        /// <summary>
        /// Starts empty and is replaced only by a successful load, so subclasses can read it before
        /// the first response arrives.
        /// </summary>
        protected List<Utente> Assegnabili { get; private set; } = new List<Utente>();
        /// <summary>
        /// Path of the endpoint that UpdateMessageList calls with action get_chats.
        /// </summary>
        protected abstract string Api { get; }

        protected ChatListPage(string title)
        {
            Title = title;
            BackgroundColor = Color.White;
            listView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() => new ChatListCell())
            };
            listView.Refreshing += (sender, e) => UpdateMessageList();
            // The selection is cleared after handling so the same chat can be picked again. The
            // extra ItemSelected event this raises carries null and fails the type test.
            listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem is ChatListItem chat)
                {
                    OpenChat(chat);
                }
                listView.SelectedItem = null;
            };
            InnerContent = listView;
            DidAppear += (sender, e) => UpdateMessageList();
        }

        protected abstract void OpenChat(ChatListItem chat);

        public void Refresh()
        {
            UpdateMessageList();
        }

        /// <summary>
        /// Each call makes a new HttpHelper and attaches its own handlers. Both the result handler
        /// and the error handler reset IsRefreshing, so the pull spinner stops whatever the
        /// outcome.
        /// </summary>
        public void UpdateMessageList()
        {
            var http = new HttpHelper();
            http.Get<ChatListHttpResponse>(Api, new Dictionary<string, string> { { "action", "get_chats" } });
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<ChatListHttpResponse>)e).response;
                listView.IsRefreshing = false;
                if (response.Success == 1)
                {
                    // Null collections from the server become empty lists. This keeps Assegnabili
                    // non-null and shows an empty list instead of keeping stale rows.
                    Assegnabili = response.assegnabile_a ?? new List<Utente>();
                    listView.ItemsSource = response.chats ?? new List<ChatListItem>();
                    return;
                }
                // On a failed response the previous items stay on screen and only the error is
                // shown.
                Prometheus.DisplayError(response.Error);
            };
            http.OnError += (sender, e) =>
            {
                listView.IsRefreshing = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }

    class ChatListCell : ViewCell
    {
        public ChatListCell()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 15, TextColor = Color.FromHex("#303030"), LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, "cellTitle");
            var text = new Label { FontSize = 13, TextColor = Color.Gray, MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation };
            text.SetBinding(Label.TextProperty, "Testo");
            var date = new Label { FontSize = 11, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.End };
            date.SetBinding(Label.TextProperty, "data");
            var badge = new Frame { Padding = new Thickness(8, 2), CornerRadius = 10, HasShadow = false, BackgroundColor = Color.FromHex("#D73232"), HorizontalOptions = LayoutOptions.End };
            var badgeText = new Label { FontSize = 11, TextColor = Color.White };
            badgeText.SetBinding(Label.TextProperty, "non_letti");
            badge.Content = badgeText;
            // The badge's visibility follows BadgeVisible alone, separate from the non_letti text
            // it displays.
            badge.SetBinding(VisualElement.IsVisibleProperty, "BadgeVisible");

            // The star column gives the title and preview all the width left after the auto
            // column, which is sized to the date and badge.
            var grid = new Grid { Padding = new Thickness(15, 10), ColumnSpacing = 10 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(new StackLayout { Spacing = 2, Children = { title, text } }, 0, 0);
            grid.Children.Add(new StackLayout { Spacing = 4, VerticalOptions = LayoutOptions.Center, Children = { date, badge } }, 1, 0);
            View = grid;
        }
    }
}
