/*
 * Response whose only added payload is one string field, data.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    class GenericHttpResponse : HttpResponse {
        public string data { get; set; }

    }
}
