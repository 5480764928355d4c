/*
 * Wraps one FormDetailObj in detail.
 */
using Newtonsoft.Json;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class FormDetailHttpResponse : HttpResponse
    {
        public FormDetailObj detail { get; set; }
    }
}
