/*
 * Returns a login token and an Entities.User, bound to the token and user JSON keys.
 */
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class RegistrationHttpResponse : HttpResponse
    {
        [JsonProperty("token")]
        public string LoginToken { get; set; }

        [JsonProperty("user")]
        public Entities.User User { get; set; }
    }
}
