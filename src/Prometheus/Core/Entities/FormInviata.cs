/*
 * Holds one submitted form record as strings and derives display values for binding from them. The
 * derived values are two 'name surname (email)' captions, one for each set of person fields,
 * visibility flags and their negations, a background colour based on letto, and a formatted date.
 * Every derived value is computed on each read from the current string fields, so nothing goes
 * stale after a field changes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    public class FormInviata
    {
        public string cognome { get; set; }
        public string cognome_2 { get; set; }
        public string data { get; set; }
        public string dimensione_titolo { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string id_cliente { get; set; }
        public string id_cliente_2 { get; set; }
        public string id_elemento_pagina { get; set; }
        public string id_form_iscritto { get; set; }
        public string letto { get; set; }
        public string login_requested { get; set; }
        public string email { get; set; }
        public string email_2 { get; set; }
        public string nome { get; set; }
        public string nome_2 { get; set; }
        public string ordine { get; set; }
        public string pagina_dimensione_titolo { get; set; }
        public string pubblica { get; set; }
        public string pagina { get; set; }
        public string tipo_pagina { get; set; }
        public string titolo { get; set; }
        public string titolo_al { get; set; }
        public string titolo_ci { get; set; }
        public string titolo_cm { get; set; }
        public string titolo_de { get; set; }
        public string titolo_en { get; set; }
        public string titolo_es { get; set; }
        public string titolo_fr { get; set; }
        public string titolo_it { get; set; }
        public string titolo_ro { get; set; }
        public string titolo_ru { get; set; }
        public string unlogged_id { get; set; }

        public string Nominativo
        {
            get
            {
                // Any one of the three being non-empty is enough. Missing parts concatenate as
                // empty text, so nome 'N' with cognome and email null gives 'N  ()'.
                if ((!string.IsNullOrEmpty(nome)) || (!string.IsNullOrEmpty(cognome)) ||
                    !string.IsNullOrEmpty(email))
                {
                    return nome + " " + cognome + " (" + email + ")";
                }
                // Returned only when nome, cognome and email are all null or empty.
                return "";
            }
        }
        public string Nominativo2
        {
            get
            {
                // Same rule as Nominativo, applied to the second set of fields: nome_2, cognome_2
                // and email_2.
                if ((!string.IsNullOrEmpty(nome_2)) || (!string.IsNullOrEmpty(cognome_2)) ||
                    (!string.IsNullOrEmpty(email_2)))
                {
                    return nome_2 + " " + cognome_2 + " (" + email_2 + ")";
                }
                return "";
            }
        }
        /// <summary>
        /// A non-empty Nominativo always contains ' (', so it is never whitespace. This flag is
        /// therefore true exactly when nome, cognome or email is non-empty.
        /// </summary>
        public bool NominativoVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Nominativo);
            }
        }
        public bool Nominativo2Visible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Nominativo2);
            }
        }
        /// <summary>
        /// The Not variants simply negate the two visibility flags, giving bindings the opposite
        /// value.
        /// </summary>
        public bool NotNominativoVisible
        {
            get
            {
                return !this.NominativoVisible;
            }
        }
        public bool NotNominativo2Visible
        {
            get
            {
                return !this.Nominativo2Visible;
            }
        }
        public Color CellBackgroundColor
        {
            get
            {
                // Only the exact string '1' gives white. Null, '0' or any other value gives the
                // highlight colour.
                return letto == "1" ? Color.White : Color.FromHex("#F2C133");
            }
        }
        public string DataParsed
        {
            get
            {
                try
                {
                    // Parse uses the current culture. In the format, '/' and ':' print the
                    // culture's separators, and the letters of 'alle' are copied as literal text.
                    DateTime dt = DateTime.Parse(data);
                    return dt.ToString("dd/MM/yyyy alle HH:mm");
                }
                catch
                {
                    // Unlike Documento.ParsedData, a missing or unparseable date yields null
                    // rather than placeholder text.
                    return null;
                }
            }
        }
    }
}
