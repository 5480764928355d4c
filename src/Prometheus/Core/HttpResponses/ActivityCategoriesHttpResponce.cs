/*
 * Carries a list of ActivityCategoryAppeal entries in categories, on top of whatever the
 * HttpResponse base holds.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ActivityCategoriesHttpResponce : HttpResponse
    {
        public List<ActivityCategoryAppeal> categories { get; set; }
    }
}
