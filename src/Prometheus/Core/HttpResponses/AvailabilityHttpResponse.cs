/*
 * Holds availability data for booking: day blocks read from the blocchi_giorni key, holidays,
 * opening and closing entries that share one type, closed days as plain strings, fields and
 * product variants.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class AvailabilityHttpResponse : HttpResponse
    {
        [JsonProperty("blocchi_giorni")]
        public IList<Blocco> blocchi { get; set; }
        public IList<Festivita> festivita { get; set; }
        public IList<OpeningClosing> chiusura { get; set; }
        public IList<OpeningClosing> apertura { get; set; }
        public IList<string> giorni_chiusi { get; set; }
        public IList<MissingField> campi { get; set; }
        public IList<ProdottoVariante> varianti { get; set; }
    }
}
