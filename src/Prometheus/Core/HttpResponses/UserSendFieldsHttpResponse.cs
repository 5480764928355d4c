/*
 * Carries an order id, a code, MissingField and ValoreCondizionaleCampo lists, and a cisonocampi
 * flag.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class UserSendFieldsHttpResponse : HttpResponse
    {
        public string id_order { get; set; }
        public string code { get; set; }
        public List<MissingField> campi { get; set; }
        public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }
        /// <summary>
        /// cisonocampi is set on its own and is not derived from campi here, so it can disagree
        /// with a null or empty list.
        /// </summary>
        public bool cisonocampi { get; set; }
    }
}
