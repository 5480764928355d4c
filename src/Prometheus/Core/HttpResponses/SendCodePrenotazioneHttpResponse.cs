/*
 * Carries a valid flag, an id and a qta_prenotazione string.
 */
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SendCodePrenotazioneHttpResponse:HttpResponse
    {
        public bool valid { get; set; }
        public string id { get; set; }
        public string qta_prenotazione { get; set; }
    }
}
