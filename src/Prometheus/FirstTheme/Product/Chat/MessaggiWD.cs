/*
 * Response shape carrying a collection of chat messages and a project name alongside
 * HttpResponse's fields.
 */
namespace Prometheus.FirstTheme.Product.Chat
{
    using System.Collections.ObjectModel;
    using global::Prometheus.Core.Entities;
    using Valsaria.Utils;

    public class MessaggiWD : HttpResponse
    {
        public ObservableCollection<Messaggio> messages { set; get; }
        public string nome_progetto { set; get; }
    }
}
