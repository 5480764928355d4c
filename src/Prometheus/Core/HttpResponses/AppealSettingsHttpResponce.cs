/*
 * Pairs a list of ActivityCategoryAppeal categories with one AppealSettings object in a single
 * HttpResponse.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AppealSettingsHttpResponce : HttpResponse
    {
        public List<ActivityCategoryAppeal> categories { get; set; }
        public AppealSettings settings { get; set; }
    }
}
