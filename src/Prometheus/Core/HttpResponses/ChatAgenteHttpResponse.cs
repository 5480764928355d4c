/*
 * Carries two strings, agente_name and id_attivita.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class ChatAgenteHttpResponse : HttpResponse
    {
        public string agente_name { get; set; }
        public string id_attivita { get; set; }
    }
}
