/*
 * Holds chats read from the chats key into a list of Chat objects.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class MessagesHttpResponse : HttpResponse
    {
        [JsonProperty("chats")]
        public List<Chat> Chat { get; set; }
    }
}
