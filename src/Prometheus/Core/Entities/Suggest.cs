/*
 * Address suggestion record pairing formatted text with a place_id, plus an IsLoader flag.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class Suggest
    {
        public string address_formatted { get; set; }

        public string place_id { get; set; }

        public bool IsLoader { get; set; }
    }
}
