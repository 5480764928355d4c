using Prometheus.Admin.Chat.BraviroChatWD;
using Prometheus.Navigation;
using Prometheus.Resources;

namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// Chats with the customers. A conversation opens the customer chat, with the colleagues it
    /// may be assigned to.
    /// </summary>
    public class BraviroChatList : ChatListPage
    {
        protected override string Api { get { return "api_azienda_chat.php"; } }

        public BraviroChatList() : base(Strings.Get("CostumerChats"))
        {
        }

        protected override void OpenChat(ChatListItem chat)
        {
            ControllerPage.PushNewPage(new BraviroChatPageWD(chat.id_attivita, chat.nome, chat.id_iscritto ?? "0", chat.sessione_cliente ?? "", Assegnabili));
        }
    }
}
