/*
 * Response for a product choice, with a product id, a variant id and a values string, all as text.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses {
    public class AdminChooseProductsHttpResponse : HttpResponse {

        public string id_prodotto { get; set; }

        public string id_variante { get; set; }

        public string valori { get; set; }
    }
}
