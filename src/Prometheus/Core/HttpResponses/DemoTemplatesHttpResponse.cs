/*
 * Holds two DemoTemplate lists, one read from templates_app and one from templates_sito.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class DemoTemplatesHttpResponse : HttpResponse
    {
        [JsonProperty("templates_app")]
        public List<DemoTemplate> TemplatesApp { get; set; }
        [JsonProperty("templates_sito")]
        public List<DemoTemplate> TemplatesSito { get; set; }
    }
}
