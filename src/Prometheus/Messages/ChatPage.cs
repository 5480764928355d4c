/*
 * Holds the arguments for a chat and, when GetThemedPage is called, builds a ChatPageWD from them,
 * keeping the instance in chatPage. The same page type is built for every theme and platform.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Messages.ChatWD;
using Xamarin.Forms;
using Valsaria.UI.Themes;

namespace Prometheus.Messages
{
    public class ChatPage : IThemedPage
    {

        public string LastMessage { get; set; }
        public string IndiceSede { get; set; }
        public string senderName { get; set; }
        public string initialMessage { get; set; }
        public string id_attivita { get; set; }

        public IChatPage chatPage { get; set; }

        /// <summary>
        /// The initial message defaults to "" and the activity id to null.
        /// </summary>
        public ChatPage(string indiceSede, string senderName, string initiaMessage = "", string id_attivita = null)
        {
            this.senderName = senderName;
            this.IndiceSede = indiceSede;
            this.initialMessage = initiaMessage;
            this.id_attivita = id_attivita;
        }

        public Page GetThemedPage(params object[] args)
        {

            int themeIndex = Configs.CurrentTheme;
            string os = Device.RuntimePlatform;

            // The last argument, which ChatAgenti fills with an agent id or "all", is always null
            // here.
            chatPage = new FirstTheme.Messages.ChatWD.ChatPageWD(IndiceSede, senderName, initialMessage, id_attivita, null);

            return (chatPage as Page);
        }

    }
}
