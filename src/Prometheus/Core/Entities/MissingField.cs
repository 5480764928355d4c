/*
 * Describes a form field and the answers given to it, mapped from JSON by Newtonsoft.Json, with
 * small helper records for allowed values, priced ordered values, conditional values and attached
 * files. MissingField carries the field's headings, type, colour, condition, allowed values and
 * images, and its answer in several shapes: a single value, a from/to pair, a list, filenames and
 * files. The helper classes carry no JsonProperty attributes, so Newtonsoft matches their JSON
 * keys against the property names as written.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class MissingField
    {
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("intestazione_big")]
        public String IntestazioneBig { get; set; }

        [JsonProperty("intestazione")]
        public String Intestazione { get; set; }

        [JsonProperty("simbolo")]
        public String Simbolo { get; set; }

        [JsonProperty("campo")]
        public String Name { get; set; }

        [JsonProperty("tipo")]
        public String Type { get; set; }

        [JsonProperty("colore")]
        public String Color { get; set; }

        [JsonProperty("campo_logico")]
        public String LogicFieldType { get; set; }

        /// <summary>
        /// Together with ConditionFieldValue this holds another field's name and a value for it,
        /// both as plain strings; nothing in this class evaluates the pair.
        /// </summary>
        [JsonProperty("campo_condizionale")]
        public String ConditionField { get; set; }

        [JsonProperty("valore_condizionale")]
        public String ConditionFieldValue { get; set; }

        /// <summary>
        /// Nullable, so an absent "hide" key leaves null, which stays distinct from an explicit
        /// false; Domicilio behaves the same way.
        /// </summary>
        [JsonProperty("hide")]
        public Boolean? Hide { get; set; }

        [JsonProperty("domicilio")]
        public Boolean? Domicilio { get; set; }

        [JsonProperty("tipo_ricerca")]
        public String SearchType { get; set; }

        [JsonProperty("valori_ammissibili")]
        public IList<String> Values { get; set; }

        [JsonProperty("immagini")]
        public IList<Image> Immagini { get; set; }

        [JsonProperty("valori_ammissibili_order")]
        public IList<ValoriAmmissibiliOrdine> ValuesOrder { get; set; }

        [JsonProperty("risposta")]
        public String Answer { get; set; }

        [JsonProperty("filename")]
        public String Filename { get; set; }

        [JsonProperty("risposta_da")]
        public String AnswerStartingValue { get; set; }

        [JsonProperty("risposta_a")]
        public String AnswerEndingValue { get; set; }

        [JsonProperty("risposte")]
        public IList<String> Answers { get; set; }

        [JsonProperty("valori")]
        public List<ValoriCampi> Valori { get; set; }

        [JsonProperty("filenames")]
        public IList<String> Filenames { get; set; }

        [JsonProperty("obbligatorio")]
        public String IsRequired { get; set; }

        [JsonProperty("files")]
        public IList<ElencoFiles> Files { get; set; }

        /// <summary>
        /// Starts as the string "0", so it keeps that value when the JSON has no "is_password" key,
        /// while the other string fields stay null in that case.
        /// </summary>
        [JsonProperty("is_password")]
        public String IsPassword { get; set; } = "0";

        /// <summary>
        /// invite, ricerca and valutazione are plain integers, so an absent key leaves 0.
        /// </summary>
        [JsonProperty("invite")]
        public Int32 invite { get; set; }

        [JsonProperty("ricerca")]
        public Int32 ricerca { get; set; }

        [JsonProperty("valutazione")]
        public Int32 valutazione { get; set; }

        [JsonProperty("calcola_totale")]
        public String calcola_totale { get; set; }

        [JsonProperty("calcola_totale_impianto")]
        public String calcola_totale_impianto { get; set; }

        [JsonProperty("calcola_totale_batteria")]
        public String calcola_totale_batteria { get; set; }

        /// <summary>
        /// range_da and range_a are floats and stay 0 when their keys are absent.
        /// </summary>
        [JsonProperty("range_da")]
        public float range_da { get; set; }

        [JsonProperty("range_a")]
        public float range_a { get; set; }
    }

    /// <summary>
    /// Each item of Valori wraps a single string taken from the "valore" key.
    /// </summary>
    public class ValoriCampi
    {
        public String valore { get; set; }
    }

    /// <summary>
    /// Item of ValuesOrder: prezzo is a Double, while prezzo_siva is kept as a string.
    /// </summary>
    public class ValoriAmmissibiliOrdine
    {
        public Double prezzo { get; set; }
        public String prezzo_siva { get; set; }
        public String testo { get; set; }
    }

    public class ValoreCondizionaleCampo
    {
        public String campo { get; set; }
        public String valore { get; set; }
        public String valore_condizionale { get; set; }
        public List<String> campi { get; set; }
    }

    public class ElencoFiles
    {
        public String path { get; set; }
        public String app_path { get; set; }
        public String valore { get; set; }

        public String file { get; set; }
        public String file_delete { get; set; }
        public String myme_type { get; set; }
        public String document_doc { get; set; }
        public String document_pdf { get; set; }
    }
}
