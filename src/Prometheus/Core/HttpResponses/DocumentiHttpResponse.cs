/*
 * Carries a list of DocumentoCategoria groups in documenti.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class  DocumentiHttpResponse : HttpResponse
    {
        public List<DocumentoCategoria> documenti { get; set; }
    }
}
