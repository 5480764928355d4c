/*
 * Maps one stream entry from JSON by its id_stream field.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class AgoraCurrentStreams
    {
        [JsonProperty("id_stream")]
        public string IDStream { get; set; }
    }
}
