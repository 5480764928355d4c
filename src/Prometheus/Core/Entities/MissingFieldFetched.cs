/*
 * Plain field record of strings plus a numeric prezzo. ProdottoPrenotazione lists these as
 * campi_personalizzati.
 */
namespace Prometheus.Core.Entities
{
    public class MissingFieldFetched
    {
        public string campo { get; set; }
        public string campo_logico { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string oggetto { get; set; }
        public string tipo { get; set; }
        public string tipo_ricerca { get; set; }
        public string valore { get; set; }
        public string valori_ammissibili { get; set; }
        /// <summary>
        /// prezzo is a non-nullable double that defaults to 0, while prezzo_siva stays a string.
        /// </summary>
        public double prezzo { get; set; }
        public string prezzo_siva { get; set; }
        public string testo { get; set; }
    }
}
