/*
 * Wraps one ProgettiCartelle in progetto.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ProjecHttpResponse : HttpResponse
    {
        public ProgettiCartelle progetto { get; set; }
    }
}
