/*
 * Extends HttpResponse with a list of Coda entries read from the code key.
 */
using Valsaria.Utils;
using Valsaria.Entities;
using Prometheus.Core.Entities;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class CassaGestioneHttpResponse : HttpResponse
    {
        public List<Coda> code { get; set; }
    }

}
