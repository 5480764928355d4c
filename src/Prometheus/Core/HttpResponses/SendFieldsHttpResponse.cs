/*
 * Form submission payload holding an Entities.User, a CardData contact, payment flags and totals,
 * PaymentMethod options, and a set of string identifiers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Prometheus.UtilityPages;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SendFieldsHttpResponse : HttpResponse
    {
        public Entities.User user { get; set; }
        public CardData contatto { get; set; }
        public bool obbligatorio { get; set; }
        public bool da_pagare { get; set; }
        /// <summary>
        /// totale_da_pagare is an int, not a string like most amounts in these payloads.
        /// </summary>
        public int totale_da_pagare { get; set; }
        public string id_form_iscritti { get; set; }
        public string id_questionario_iscritti { get; set; }
        public string id_profilo { get; set; }
        public string id_tracking { get; set; }
        public string id_ospite { get; set; }
        public string id_contatto { get; set; }
        public string id_post { get; set; }
        /// <summary>
        /// Defaults to "0" rather than null, so a payload without this key still gives "0" and a
        /// null check never fires.
        /// </summary>
        public string id_prenotazione { get; set; } = "0";

        public List<PaymentMethod> metodi_pagamento { get; set; }
    }
}
