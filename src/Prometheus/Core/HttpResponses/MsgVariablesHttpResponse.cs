/*
 * Response with a message text, a user display name and an image string.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    public class MsgVariablesHttpResponse : HttpResponse {

        public string message { get; set; }
        public string user_display_name { get; set; }
        public string immagine { get; set; }
    }
}
