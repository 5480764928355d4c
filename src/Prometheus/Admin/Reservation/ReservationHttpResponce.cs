using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation
{
    /// <summary>
    /// Reply of api_azienda_prenotazioni_v3.php for the reservation lists. The states admitted by
    /// the activity come once, at the top level, and are handed to each reservation by the pages.
    /// </summary>
    public class ReservationHttpResponce : HttpResponse
    {
        public List<Reservation> prenotazioni { get; set; }
        public List<StatiPrenotazione> stati_prenotazione { get; set; }
    }

    /// <summary>
    /// One reservation state: the label shown (stato), the logical name (stato_logico) and the
    /// comma-separated indexes of the states it may move to (stati_ammessi, e.g. "0,2,").
    /// </summary>
    public class StatiPrenotazione
    {
        public string stato { get; set; }
        public string stato_logico { get; set; }
        public string stati_ammessi { get; set; }
    }

    public class TableReservationHttpResponce : HttpResponse
    {
        public List<GroupedReservations> prenotazioni_raggruppate { get; set; }
    }

    /// <summary>
    /// The reservations of one table session, shown as a single TableReservationCell.
    /// </summary>
    public class GroupedReservations
    {
        public List<Reservation> prenotazioni { get; set; }
        public string data_richiesta { get; set; }
        public string background_color { get; set; }
        public string text_color { get; set; }

        public int ReservationCount
        {
            get { return prenotazioni == null ? 0 : prenotazioni.Count; }
        }

        public Color TitleColor
        {
            get { return string.IsNullOrWhiteSpace(background_color) ? Color.FromHex("#008a10") : Color.FromHex(background_color); }
        }

        public Color TitleTextColor
        {
            get { return string.IsNullOrWhiteSpace(text_color) ? Color.White : Color.FromHex(text_color); }
        }
    }

    /// <summary>
    /// One calendar mark: the service day ("yyyy-MM-dd") and its kind ("prenotazione" or other).
    /// </summary>
    public class ReservationCalendar
    {
        public string data_servizio { get; set; }
        public string tipo { get; set; }
    }

    public class ReservationCalendarHttpResponce : HttpResponse
    {
        public List<ReservationCalendar> prenotazioni { get; set; }
    }
}
