/*
 * Holds the JSON fields that describe one live video session: channel names, titles and tokens.
 * The flags disponibile, interactive and online come as strings, and each has a bool property that
 * reads and writes the same string.
 */
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class AgoraCurrentVideoLive
    {
        [JsonProperty("app_id")]
        public string AppID { get; set; }

        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }

        [JsonProperty("titolo")]
        public string LiveTitle { get; set; }

        [JsonProperty("titolo_call")]
        public string CallTitle { get; set; }

        [JsonProperty("rtm_channel_name")]
        public string RtmChannelName { get; set; }

        /// <summary>
        /// Disponibile reads true only for exactly "1". Null, "0", "true" or any other text reads
        /// false. Setting it stores "1" or "0".
        /// </summary>
        [JsonProperty("disponibile")]
        public string DisponibileStr { get; set; }
        public bool Disponibile { get { return DisponibileStr == "1"; } set { DisponibileStr = value ? "1" : "0"; } }

        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("id_attivita")]
        public string ActivityID { get; set; }

        /// <summary>
        /// Same "1"/"0" mapping as Disponibile.
        /// </summary>
        [JsonProperty("interactive")]
        public string InteractiveStr { get; set; }
        public bool Interactive { get { return InteractiveStr == "1"; } set { InteractiveStr = value ? "1" : "0"; } }

        /// <summary>
        /// Same "1"/"0" mapping as Disponibile.
        /// </summary>
        [JsonProperty("online")]
        public string OnlineStr { get; set; }
        public bool Online { get { return OnlineStr == "1"; } set { OnlineStr = value ? "1" : "0"; } }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("token_communication")]
        public string TokenCommunication { get; set; }

        [JsonProperty("channel_name_communication")]
        public string ChannelNameCommunication { get; set; }
    }
}
