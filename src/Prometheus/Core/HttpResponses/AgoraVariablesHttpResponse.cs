/*
 * Newtonsoft JsonProperty attributes bind these PascalCase properties to snake_case keys. Renaming
 * a property keeps the wire format, but editing an attribute string changes it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AgoraVariablesHttpResponse:HttpResponse
    {
        [JsonProperty("current_video_live")]
        public AgoraCurrentVideoLive CurrentVideoLive { get; set; }

        [JsonProperty("streams")]
        public List<AgoraCurrentStreams> CurrentStreams { get; set; }

        [JsonProperty("user_token")]
        public AgoraUserToken UserToken { get; set; }

        [JsonProperty("in_coda")]
        public string InCoda { get; set; }

        [JsonProperty("rtmp")]
        public bool HasRTMP { get; set; }

        /// <summary>
        /// RTMPurl is a list of strings, not a single URL, and nothing here ties it to the HasRTMP
        /// flag.
        /// </summary>
        [JsonProperty("rtmp_url")]
        public List<string> RTMPurl { get; set; }
    }
}
