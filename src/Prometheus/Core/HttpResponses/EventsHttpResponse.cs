/*
 * Holds the list of Evento items bound to the events key.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class EventsHttpResponse : HttpResponse
    {
        public List<Evento> events { get; set; }
    }
}
