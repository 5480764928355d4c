using System.Collections.Generic;
using Valsaria.Utils;

namespace Prometheus.Admin.Chat
{
    /// <summary>
    /// One conversation of the chat lists, with what the chat page needs to open it.
    /// </summary>
    public class ChatListItem : global::Prometheus.Core.Entities.Chat
    {
        public string id_chat { get; set; }
        public string id_attivita { get; set; }
        public string id_iscritto { get; set; }
        public string sessione_cliente { get; set; }
    }

    public class ChatListHttpResponse : HttpResponse
    {
        public List<ChatListItem> chats { get; set; }
        public List<Utente> assegnabile_a { get; set; }
    }
}
