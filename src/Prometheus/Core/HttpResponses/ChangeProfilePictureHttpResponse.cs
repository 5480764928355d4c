/*
 * Returns the new profile Image under the new_picture JSON key.
 */
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ChangeProfilePictureHttpResponse : HttpResponse
    {
        [JsonProperty("new_picture")]
        public Image NewProfilePic { get; set; }
    }
}
