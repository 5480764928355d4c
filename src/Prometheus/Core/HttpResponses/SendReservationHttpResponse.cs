/*
 * Reservation payload with MissingField entries, payment flags, an int total, an id and
 * PaymentMethod options.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SendReservationHttpResponse : HttpResponse
    {
        /// <summary>
        /// MissingFields is typed IList and bound to campi_mancanti, while the other lists here are
        /// concrete List types.
        /// </summary>
        [JsonProperty("campi_mancanti")]
        public IList<MissingField> MissingFields { get; set; }
        
        public bool da_pagare { get; set; }
        public int totale_da_pagare { get; set; }
        public string id_prenotazione { get; set; }
        public List<PaymentMethod> metodi_pagamento { get; set; }
    }
}
