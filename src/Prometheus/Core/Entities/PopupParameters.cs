/*
 * Carries a popup's title, text and images plus an Activity and a ProdottoPrenotazione object,
 * each mapped from its JSON key by Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class PopupParameters
    {
        [JsonProperty("title")]
        public String Title { get; set; }

        [JsonProperty("text")]
        public String Text { get; set; }

        [JsonProperty("images")]
        public IList<Image> Images { get; set; }

        [JsonProperty("activity")]
        public Activity ReceivedActivity { get; set; }

        [JsonProperty("prenotazione_prodotto")]
        public ProdottoPrenotazione ReceivedResProd { get; set; }
    }
}
