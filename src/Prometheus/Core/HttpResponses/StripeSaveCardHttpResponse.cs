/*
 * Wraps one CreditCard in carta.
 */
using Newtonsoft.Json;
using Valsaria.Utils;
using Prometheus.Core.Entities;

namespace Prometheus.Core.HttpResponses
{
    public class StripeSaveCardHttpResponse: HttpResponse
    {
        public CreditCard carta { get; set; }
    }
}
