/*
 * Response with the string fields data, date, hour, cliente, prodotto and id_prenotazione, plus a
 * list of MissingField entries under campi.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    class InviteUserHttpResponse : HttpResponse {
        public string data { get; set; }
        public string date { get; set; }
        public string hour { get; set; }
        public string cliente { get; set; }
        public string prodotto { get; set; }
        public string id_prenotazione { get; set; }
        public List<MissingField> campi { get; set; }
    }
}
