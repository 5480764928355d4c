/*
 * Holds two SearchResult lists, risultati and correlati.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SearchHttpResponse : HttpResponse
    {
        public List<SearchResult> risultati { get; set; }
        public List<SearchResult> correlati { get; set; }
    }
}
