/*
 * Carries CategoriaPagine categories and PageContainer pages, each bound to an explicit JSON key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class PagesHttpResponse : HttpResponse
    {
        [JsonProperty("categories")]
        public List<CategoriaPagine> Categories { get; set; }

        [JsonProperty("pagine")]
        public List<PageContainer> Pagine {get;set;}
    }
}
