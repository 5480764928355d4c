/*
 * Wraps one Geocoding object in geocoding.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class CurrentLocationHttpResponce : HttpResponse
    {
        public Geocoding geocoding { get; set; }
    }
}
