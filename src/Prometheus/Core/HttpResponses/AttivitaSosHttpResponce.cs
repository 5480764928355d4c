/*
 * Wraps a single AttivitaSos object in attivita.
 */
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AttivitaSosHttpResponce:HttpResponse
    {
        public AttivitaSos attivita { get; set; }
    }
}
