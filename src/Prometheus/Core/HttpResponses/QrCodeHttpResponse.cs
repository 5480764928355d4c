/*
 * Wraps a CodeData record, declared here, in the code property.
 */
using Newtonsoft.Json;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class QrCodeHttpResponse : HttpResponse
    {
        public CodeData code { get; set; }
    }

    /// <summary>
    /// Every field, visite included, is a string, so numeric use needs parsing.
    /// </summary>
    public class CodeData
    {
        public string code { get; set; }
        public string id_attivita { get; set; }
        public string tipo { get; set; }
        public string id_elemento { get; set; }
        public string origine { get; set; }
        public string visite { get; set; }
    }
}
