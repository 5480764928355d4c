/*
 * Search payload of Activity records, two int counts, and coordinates.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SimpleSearchHttpResponce : HttpResponse
    {
        public List<Entities.Activity> activities { get; set; }
        public int activities_count { get; set; }
        public int global_activities_count { get; set; }
        /// <summary>
        /// latitude and longitude are strings, so they must be parsed before any distance or map
        /// math.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
    }
}
