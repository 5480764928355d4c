/*
 * Carries two lists, Popup and InfoPopup, bound to the popup and info_popups JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class PopupHttpResponse : HttpResponse
    {
        [JsonProperty("popup")]
         public List<Popup> Popup { get; set; }
        
        [JsonProperty("info_popups")]
        public List<InfoPopup> InfoVersionPopups { get; set; }
    }
}
