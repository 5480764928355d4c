/*
 * A string-only settings record with a lat/lng pair; formatted_address and place_id start as empty
 * strings, while every other property starts as null.
 */
namespace Prometheus.Core.Entities
{
    public class AppealSettings
    {
        public string categorie { get; set; }

        public string id_iscritto_app { get; set; }

        public string lat { get; set; }

        public string lng { get; set; }

        public string notifiche_categorie { get; set; }

        public string notifiche_preferiti { get; set; }

        public string query_range { get; set; }

        public string usa_posizione { get; set; }

        public string formatted_address { get; set; } = "";

        public string place_id { get; set; } = "";
    }
}
