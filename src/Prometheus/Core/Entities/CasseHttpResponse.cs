/*
 * Extends HttpResponse with a list of Cassa entries read from the casse key.
 */
using Valsaria.Utils;
using Valsaria.Entities;
using Prometheus.Core.Entities;
using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    public class CasseHttpResponse : HttpResponse
    {
        public List<Cassa> casse { get; set; }
    }
}
