/*
 * Carries only a list of FasciaOraria in fasce_orarie, added to the HttpResponse base.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AggiornaHourListConsegnaHttpResponse: HttpResponse
    {
        public List<FasciaOraria> fasce_orarie { get; set; }
    }
}
