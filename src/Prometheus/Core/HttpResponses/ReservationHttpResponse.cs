/*
 * Carries one string, IdPrenotazione, bound to the id_prenotazione key.
 */
using Newtonsoft.Json;
using Prometheus.Admin.Reservation;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ReservationHttpResponse : HttpResponse
    {
        [JsonProperty("id_prenotazione")]
        public string IdPrenotazione { get; set; }
    }
}
