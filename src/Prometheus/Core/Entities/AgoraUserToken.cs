/*
 * Maps a user's token record for a live channel from JSON, with call and queue flags stored as
 * "1"/"0" strings. TokenExpirationDate parses the expiration string on each read and falls back to
 * a past time when parsing fails.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;

namespace Prometheus.Core.Entities
{
    public class AgoraUserToken
    {
        [JsonProperty("channel_name")]
        public string ChannelName { get; set; }

        [JsonProperty("id_cliente")]
        public string CustomerID { get; set; }

        [JsonProperty("id_live")]
        public string LiveID { get; set; }

        /// <summary>
        /// InCall is true only when this string is exactly "1".
        /// </summary>
        [JsonProperty("in_call")]
        public string InCallStr { get; set; }

        public bool InCall { get { return InCallStr == "1"; } set { InCallStr = value ? "1" : "0"; } }

        /// <summary>
        /// InQueue is true only when this string is exactly "1".
        /// </summary>
        [JsonProperty("in_queue")]
        public string InQueueStr { get; set; }

        public bool InQueue { get { return InQueueStr == "1"; } set { InQueueStr = value ? "1" : "0"; } }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("token_expiration_date")]
        public string TokenExpirationDateStr { get; set; }

        [JsonProperty("is_admin")]
        public string IsAdmin { get; set; }

        /// <summary>
        /// Parsing uses DateTime.Parse with the current culture, on every read. A null or
        /// unparsable string throws, the error is reported through App Center Crashes, and the
        /// result is one hour before now. That result is earlier than DateTime.Now, so the token
        /// reads as already past its expiration.
        /// </summary>
        public DateTime TokenExpirationDate { get { try { return DateTime.Parse(TokenExpirationDateStr); } catch (Exception ex) { Crashes.TrackError(ex); return DateTime.Now.AddHours(-1.0); } } }
    }
}
