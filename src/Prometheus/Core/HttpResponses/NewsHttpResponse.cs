/*
 * Holds the list of News items bound to the news key.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class NewsHttpResponse : HttpResponse
    {
        public List<News> news { get; set; }
    }
}
