/*
 * Two response shapes for missing data. The first returns the user, whether completion is
 * required, the missing fields and conditional field values; the booking variant returns the
 * required fields and conditional values.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class MissingFieldsHttpResponse : HttpResponse
    {
        [JsonProperty("user")]
        public Entities.User User { get; set; }
        [JsonProperty("obbligatorio")]
        public bool IsRequired { get; set; }
        [JsonProperty("campi_mancanti")]
        public IList<MissingField> MissingFields { get; set; }
        [JsonProperty("valori_condizionali_campi")]
        public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }
        [JsonProperty("quatarel")]
        public string QuataRel { get; set; }
        [JsonProperty("ha_immobili")]
        public string ha_immobili { get; set; }
    }

    public class MissingFieldsBookingHttpResponse : HttpResponse
    {
        [JsonProperty("campi_richiesti")]
        public List<MissingField> CampiRichiesti { get; set; }
        /// <summary>
        /// No JsonProperty here, so Json.NET matches the key by the property name.
        /// </summary>
        public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }
    }
}
