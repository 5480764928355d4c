/*
 * Declares a chat page contract: four settable string identifiers plus a call that loads messages.
 */
namespace Prometheus.Admin.Chat {
    public interface IChatPage {

        string IdIscritto { get; set; }
        string SessioneIscritto { get; set; }

        string IdChat { get; set; }
        string IdAttivita { get; set; }

        void LoadMessages();

    }

}
