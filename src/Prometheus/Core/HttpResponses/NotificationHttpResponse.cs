/*
 * Returns notifications in an ObservableCollection bound to the notifications JSON key.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class NotificationHttpResponse:HttpResponse
    {
        [JsonProperty("notifications")]
        public ObservableCollection<Notification> Notifications { get; set; }
    }
}
