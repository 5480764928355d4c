/*
 * Response describing a call: an image, a call id, the flags start_call, busy and no_user, and the
 * strings connecting, squilla, num_da_chiamare, num_giro and username.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    public class CallHttpResponse : HttpResponse {

        public string immagine {get; set;}
        public string id_call {get; set;}
        public bool start_call {get; set;}
        public bool busy { get; set;}
        public string connecting { get; set; }
        public string squilla { get; set; }

        public bool no_user { get; set; }
        public string num_da_chiamare { get; set; }
        public string num_giro { get; set; }
        public string username { get; set; }
    }
}
