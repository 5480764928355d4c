/*
 * Order step payload with string identifiers, a PrenotazioneNew, and the btn_continua and
 * confirm_cart flags.
 */
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class SendOrderHttpResponse: HttpResponse
    {
        
        public string id_prenotazione { get; set; }
        public string count { get; set; }
        public string next_prodotto { get; set; }
        /// <summary>
        /// Both flags start at false, the same as the bool default, so an absent key leaves them
        /// false.
        /// </summary>
        public bool btn_continua { get; set; } = false;
        public string next_variante { get; set; }
        public string indice_box { get; set; }
        public string id_prenotazioni_prodotti { get; set; }
        public bool confirm_cart { get; set; } = false;
        public PrenotazioneNew prenotazione { get; set; }
    }
}
