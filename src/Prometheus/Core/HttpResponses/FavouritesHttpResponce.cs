/*
 * Response that carries a list of activities under the favourites key.
 */
using Prometheus.Core.Entities;
using System.Collections.Generic;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    public class FavouritesHttpResponce : HttpResponse {
        public List<Entities.Activity> favourites { get; set; }
    }
}
