/*
 * Every property is bound to an explicit snake_case JSON key, and it mixes closing fields,
 * conditional values, reservation files, operator status and points totals in one HttpResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Admin.Reservation;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ChangeProductStateHttpResponse : HttpResponse
    {
        [JsonProperty("can_edit_campi_final")]
        public bool can_edit_campi_final { get; set; }

        [JsonProperty("id_prenotazione")]
        public string id_prenotazione { get; set; }

        [JsonProperty("indice")]
        public string indice { get; set; }

        /// <summary>
        /// ClosingFields, CurrentReservationFiles and StatusOperatore have C# names that differ
        /// from their JSON keys, so match server fields by the attribute string.
        /// </summary>
        [JsonProperty("campi_chiusura")]
        public List<MissingField> ClosingFields { get; set; }

        [JsonProperty("valori_condizionali_campi")]
        public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }
        
        [JsonProperty("intestazione")]
        public string intestazione { get; set; }

        [JsonProperty("reservation_files")]
        public List<ReservationFiles> CurrentReservationFiles { get; set; }

        [JsonProperty("status_operatore")]
        public string StatusOperatore { get; set; }

        /// <summary>
        /// success_punti is an int, while the punti_* amounts that follow are strings that need
        /// parsing.
        /// </summary>
        [JsonProperty("success_punti")]
        public int success_punti { get; set; }

        [JsonProperty("punti_guadagnati")]
        public string punti_guadagnati { get; set; }

        [JsonProperty("punti_guadagnati_netti")]
        public string punti_guadagnati_netti { get; set; }

        [JsonProperty("punti_disponibili")]
        public string punti_disponibili { get; set; }
    }
}
