/*
 * Response shape carrying a message collection and a project name, on top of HttpResponse.
 */
using System.Collections.ObjectModel;
using Valsaria.Utils;
using Prometheus.Core.Entities;
namespace Prometheus.Documents.Chat
{
    public class MessaggiWD : HttpResponse
    {
		public ObservableCollection<Messaggio> messages { get; set; }
		public string nome_progetto { get; set; }
	}
}
