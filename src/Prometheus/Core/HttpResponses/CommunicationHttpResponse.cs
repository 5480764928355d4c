/*
 * Holds the list of Comunicazione items, bound to the comunicazioni key by the property name.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;
using System.Collections.Generic;

namespace Prometheus.Core.HttpResponses
{
    public class CommunicationHttpResponse : HttpResponse
    {
        public List<Comunicazione> comunicazioni { get; set; }
    }
}
