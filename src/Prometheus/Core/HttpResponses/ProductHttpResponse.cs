/*
 * Declares several product-related payloads. ProductHttpResponse wraps one Product under the
 * product key. GetProductHttpResponse carries display strings and flags.
 * GetPreferencesConsegnaHttpResponse carries an OpzioneConsegna, Opzioni, and lists of the Comune
 * and Cap records defined below, plus the selected ids as strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Prometheus.Admin.Reservation;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ProductHttpResponse: HttpResponse
    {
        [JsonProperty("product")]
        public Entities.Product Product { get; set; }
    }

    public class GetProductHttpResponse: HttpResponse
    {
        public string titolo { get; set; }
        public string descrizione { get; set; }
        public string dicitura_quantita { get; set; }
        public string bottone_ordina { get; set; }
        public string immagine { get; set; }
        public string messagge_gift { get; set; }
        public bool set_preferences { get; set; }
        public bool not_available { get; set; }
        public bool go_to_book { get; set; }
        /// <summary>
        /// maggiore_eta is a string here but a bool in AddItemHttpResponse, so the two payloads
        /// cannot share code that reads it.
        /// </summary>
        public string maggiore_eta { get; set; }
    }
    
    /// <summary>
    /// Selected values such as data_consegna, id_fascia and orario are all strings, so dates and
    /// times need parsing before use.
    /// </summary>
    public class GetPreferencesConsegnaHttpResponse : HttpResponse
    {
        public OpzioneConsegna opzioni_consegna { get; set; }
        public List<Opzioni> opzioni_destinazione { get; set; }
        public List<Comune> comuni { get; set; }
        public List<Cap> cap { get; set; }
        public string data_consegna { get; set; }
        public string id_fascia { get; set; }
        public string id_comune { get; set; }
        public string id_cap { get; set; }
        public string orario { get; set; }
    }

    /// <summary>
    /// Plain record of two strings, listed in GetPreferencesConsegnaHttpResponse.comuni.
    /// </summary>
    public class Comune
    {
        public string id { get; set; }
        public string comune { get; set; }
    }

    /// <summary>
    /// Holds comune as a plain string rather than a Comune object, so relating a Cap to a Comune
    /// means comparing strings.
    /// </summary>
    public class Cap
    {
        public string id { get; set; }
        public string cap { get; set; }
        public string comune { get; set; }
    }
}
