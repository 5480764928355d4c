/*
 * Holds the list of CreditCard entries and a stripe_key string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Valsaria.Utils;
using Prometheus.Core.Entities;

namespace Prometheus.Core.HttpResponses
{
    public class StripeUserCardsHttpResponse : HttpResponse
    {
        public List<CreditCard> carte { get; set; }
        public string stripe_key { get; set; }
    }
}
