using System.Collections.ObjectModel;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Messages.ChatWD
{
    /// <summary>
    /// A page of chat messages with the window options sent along with them.
    /// </summary>
    public class MessaggiWD : HttpResponse
    {
        public ObservableCollection<Messaggio> messages { get; set; }
        public string titolo_finestra { get; set; }
        public bool show_chiudi { get; set; }
        public bool dai_voto { get; set; }
        public int limit_number { get; set; }
        public int messaggi_letti { get; set; }
        public bool messaggi_preimpostati { get; set; }
    }
}
