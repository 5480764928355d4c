/*
 * Holds a list of Entities.Activity records in activities.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class DemoListHttpResponse : HttpResponse
    {
        public List<Entities.Activity> activities { get; set; }
    }
}
