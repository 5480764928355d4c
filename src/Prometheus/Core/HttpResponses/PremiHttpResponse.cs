/*
 * Response that holds a list of PremioCatalogo entries under the premi key.
 */
using Prometheus.Core.Entities;
using System.Collections.Generic;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    class PremiHttpResponse : HttpResponse {

        public List<PremioCatalogo> premi { get; set; }
      
    }
}
