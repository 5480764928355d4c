/*
 * Holds the blog article list, which Json.NET binds to the blog_articoli key by the property's own
 * name.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class BlogHttpResponse : HttpResponse
    {
        public List<BlogArticles> blog_articoli { get; set; }
    }
}
