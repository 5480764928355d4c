/*
 * Lists the member's private community chats from the server. Tapping one opens a chat page with
 * the same endpoint and the chat's id and nome. The list is requested in the constructor and again
 * whenever Refresh is called.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Community
{
    /// <summary>
    /// The member's private community chats; a tapped one opens its conversation.
    /// </summary>
    public class CommunityPrivateChatList : LoadingPage, IRefreshablePage
    {
        const string Api = "api_chat_community_clienti.php";
        readonly ListView listView;

        public CommunityPrivateChatList()
        {
            Title = global::Prometheus.Resources.Strings.Get("chat_private");
            listView = new ListView { HasUnevenRows = true };
            // Each row binds nome as its text and Testo as its detail, so the Chat items must
            // expose both properties.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new TextCell();
                cell.SetBinding(TextCell.TextProperty, "nome");
                cell.SetBinding(TextCell.DetailProperty, "Testo");
                return cell;
            });
            listView.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;
                var chat = (Chat)e.SelectedItem;
                // The selection is cleared before pushing, so the same chat can be tapped again
                // later; the null guard above skips the event this clearing raises.
                listView.SelectedItem = null;
                // An existing chat is opened by its id with "0" as the last argument.
                // CommunityUserDetailPage instead passes an empty chat id and the other member's
                // id.
                global::Prometheus.Navigation.ControllerPage.PushNewPage(new global::Prometheus.Admin.Chat.BraviroChatWD.BraviroChatPageWD(Api, chat.id, chat.nome, "0"));
            };
            InnerContent = listView;
            Refresh();
        }

        public void Refresh()
        {
            IsLoading = true;
            var httpHelper = new HttpHelper();
            httpHelper.Get<MessagesHttpResponse>(Api, new Dictionary<string, string> { { "action", "get_chats" } });
            httpHelper.OnResult += (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<MessagesHttpResponse>)e).response;
                if (response.Success == 1)
                    listView.ItemsSource = response.Chat;
                else
                    global::Prometheus.Prometheus.DisplayError(response.Error);
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
