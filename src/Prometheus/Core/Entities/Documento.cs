/*
 * Holds one document record as strings and adds display helpers: the date reformatted, the text
 * cut to 50 characters, and equality decided by comparing hash codes of selected fields.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    public class Documento
    {
        public string data { get; set; }
        public string file { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string id_categoria { get; set; }
        public string id_progetto { get; set; }
        public string testo { get; set; }
        public string titolo { get; set; }
        public string myme_type { get; set; }
        public string document_doc { get; set; }
        public string document_pdf { get; set; }
        public string ParsedData
        {
            get
            {
                try
                {
                    // DateTime.Parse uses the current culture. A null, empty or unrecognised data
                    // value throws and falls through to the placeholder below. In the format, '/'
                    // prints the culture's date separator.
                    DateTime dt = DateTime.Parse(data);
                    return dt.ToString("dd/MM/yyyy");
                }
                catch
                {
                    return "Nessuna data...";
                }
            }
        }
        public string ShortTesto
        {
            get
            {
                // Cuts only when testo has 50 or more characters. A 50-character text becomes all
                // 50 characters plus '...', a 49-character text passes through unchanged, and null
                // stays null.
                return (testo != null && testo.Length >= 50) ? testo.Substring(0, 50) + "..." : testo;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Documento documento && GetHashCode() == documento.GetHashCode();
        }

        public override int GetHashCode()
        {
            // myme_type, document_doc and document_pdf are left out. Documents that differ only in
            // those fields hash alike, so Equals treats them as equal.
            return HashCode.Combine(data, file, id, id_attivita, id_categoria, id_progetto, testo, titolo);
        }
    }
}
