/*
 * Holds a list of Candidatura entries in candidature.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class CandidatureListHttpResponse : HttpResponse
    {
        public List<Candidatura> candidature { get; set; }
    }
}
