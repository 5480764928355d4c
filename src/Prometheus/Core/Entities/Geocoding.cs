/*
 * String record of one geocoded address: the raw address, its formatted form, the via, civico,
 * cap, citta and provincia parts, a lat/lng pair and a place_id.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class Geocoding
    {
        public string address { get; set; }

        public string address_formatted { get; set; }

        public string cap { get; set; }

        public string citta { get; set; }

        public string civico { get; set; }

        public string lat { get; set; }

        public string lng { get; set; }

        public string place_id { get; set; }

        public string provincia { get; set; }

        public string via { get; set; }
    }
}
