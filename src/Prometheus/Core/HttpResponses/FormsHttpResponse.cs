/*
 * Holds the list of Form objects read from the forms key.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class FormsHttpResponse : HttpResponse
    {
        [JsonProperty("forms")]
        public List<Form> Forms { get; set; }
    }
}
