/*
 * Plain holder that pairs a FormInviata with a list of MissingField entries and a set of string
 * person and account fields. It has no logic. Because inviato_da is of the same type, one
 * FormDetailObj can nest another, and that one can nest a further instance in turn.
 */
using System.Collections.Generic;


namespace Prometheus.Core.Entities
{
    public class FormDetailObj
    {
        public FormInviata form { get; set; }
        public List<MissingField> campi { get; set; }
        public string avatar { get; set; }
        public string cellulare { get; set; }
        public string codice_amico { get; set; }
        public string cognome { get; set; }
        public string cognome_utente { get; set; }
        public string customer_code { get; set; }
        public string data_attivita { get; set; }
        public string data_nascita { get; set; }
        public string data_registrazione { get; set; }
        public string data_ultima_posizione { get; set; }
        public string email { get; set; }
        public string facebook_id { get; set; }
        public string google_id { get; set; }
        public string id { get; set; }
        public string lang { get; set; }
        public string nome { get; set; }
        public string nome_utente { get; set; }
        public string partita_iva { get; set; }
        public string password { get; set; }
        public string provincia { get; set; }
        public string sesso { get; set; }
        public string telefono { get; set; }
        /// <summary>
        /// Instance of this same type, null unless assigned. Code that walks the chain stops at the
        /// first null inviato_da.
        /// </summary>
        public FormDetailObj inviato_da { get; set; }
    }
}
