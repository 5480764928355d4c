/*
 * Counter payload made only of int counts, one per non_lette_* category plus cart_products,
 * calendar_alert and instant_win_alert. Because every field is a value type, a key missing from
 * the payload leaves its count at 0 rather than null.
 */
using Prometheus.Core.Entities;
using Newtonsoft.Json;
using Valsaria.Utils;
using Rg.Plugins.Popup.Services;
using Prometheus.UtilityPages;

namespace Prometheus.Core.HttpResponses
{
    public class NotificationBadgeHttpResponse : HttpResponse
    {
        public int non_lette { get; set; }
        public int non_lette_chat { get; set; }
        public int non_lette_chat_progetto { get; set; }
        public int non_lette_chat_vetrina { get; set; }
        public int non_lette_chat_admin_iscritto { get; set; }
        public int non_lette_chat_admin { get; set; }
        public int non_lette_form_admin { get; set; }
        public int non_lette_reservation_admin { get; set; }
        public int non_lette_reservation_admin_ordini { get; set; }
        public int non_lette_reservation_admin_appuntamenti { get; set; }
        public int non_lette_prenotazione { get; set; }
        public int non_lette_prodotto { get; set; }
        /// <summary>
        /// These three counts sit among the non_lette_* counters but are separate values, so a
        /// total built from the non_lette_* fields leaves them out.
        /// </summary>
        public int cart_products { get; set; }
        public int calendar_alert { get; set; }
        public int instant_win_alert { get; set; }
        public int non_lette_community_post { get; set; }
        public int non_lette_community_chat { get; set; }
        
    }
}
