/*
 * Builds the chat list page and wires it so that picking a chat opens that chat through ChatPage
 * and ControllerPage. The page title is Configs.ChatText when set, otherwise the localized
 * "ChatWithUs" string.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Messages
{
    public class MessagesPage : IThemedPage
    {

        public Page messagesPage { get; set; }

        public MessagesPage()
        {

        }

        public Page GetThemedPage(params object[] args)
        {
            int themeIndex = Configs.CurrentTheme;
            // A new page is created on each call, and the handler below is attached to that
            // instance only.
            messagesPage = new FirstTheme.Messages.MessagesPage();
            ((messagesPage as FirstTheme.Messages.MessagesPage)).ChatSelected += (sender, eventArgs) =>
                                                                                 {
                                                                                     // The sender is cast to ListView, so ChatSelected
                                                                                     // must be raised with the list as sender.
                                                                                     if (((ListView)sender).SelectedItem != null)
                                                                                     {
                                                                                         var chat = (Chat)((ListView)sender).SelectedItem;
                                                                                         // The chat's id is passed as the activity id, and
                                                                                         // its nome is used as the sender name shown in the
                                                                                         // chat.
                                                                                         ChatPage chatPage = new ChatPage(chat.indice_sede, chat.nome, "", chat.id);
                                                                                         var page = chatPage.GetThemedPage();
                                                                                         ControllerPage.PushNewPage(page);
                                                                                     }

                                                                                     ((ListView)sender).SelectedItem = null;
                                                                                     // Desseleziono il contenuto
                                                                                 };

            // Configs.ChatText overrides the localized title only when it has visible text.
            var title = Strings.Get("ChatWithUs");
            if (!string.IsNullOrWhiteSpace(Configs.ChatText))
                title = Configs.ChatText;

            messagesPage.Title = title;

            return messagesPage;
        }

        /// <summary>
        /// Empty; opening chats goes through the ChatSelected handler instead.
        /// </summary>
        public void OpenChatView()
        {
        }
    }
}
