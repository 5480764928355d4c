using Prometheus.Admin.Chat.BraviroChatWD;
using Prometheus.Navigation;
using Prometheus.Resources;

namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// Chats among the staff. A conversation opens the staff chat, with the colleagues that may
    /// be invited to it.
    /// </summary>
    public class BraviroAdminChatList : ChatListPage
    {
        protected override string Api { get { return "api_azienda_chat_admin.php"; } }

        public BraviroAdminChatList() : base(Strings.Get("UserChats"))
        {
        }

        protected override void OpenChat(ChatListItem chat)
        {
            ControllerPage.PushNewPage(new BraviroChatPageWD(Api, chat.id_chat ?? chat.id, chat.id_attivita, chat.nome, "0", "", Assegnabili));
        }
    }
}
