/*
 * Flat record of an activity's contact and location data: address parts, phones, fax, email, web,
 * a lat/lng pair and two distance values, all kept as strings.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class AttivitaSos
    {
        public string cap { get; set; }

        public string cellulare_1 { get; set; }

        public string cellulare_2 { get; set; }

        public string citta { get; set; }

        /// <summary>
        /// distanza and distanza_domicilio are strings, so comparing them as text would put "10"
        /// before "9"; parse them before any numeric sort or comparison.
        /// </summary>
        public string distanza { get; set; }

        public string distanza_domicilio { get; set; }

        public string email { get; set; }

        public string fax { get; set; }

        public string id_attivita { get; set; }

        public string indice { get; set; }

        public string indirizzo_completo { get; set; }

        public string lat { get; set; }

        public string lng { get; set; }

        public string nome { get; set; }

        public string provincia { get; set; }

        public string sede { get; set; }

        public string stato { get; set; }

        public string telefono_1 { get; set; }

        public string telefono_2 { get; set; }

        public string via { get; set; }

        public string web { get; set; }
    }
}
