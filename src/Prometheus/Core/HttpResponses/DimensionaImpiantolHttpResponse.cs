/*
 * Carries a list of MissingField entries in campi.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class DimensionaImpiantolHttpResponse : HttpResponse
    {
        public List<MissingField> campi { get; set; }
    }
}
