/*
 * Shows a month calendar of reservations and opens a list of the reservations for a day when that
 * day is selected. The month is requested from the server when the page is built, whenever the
 * calendar changes page, and when the page reappears with reloadFlag set. InstantiateDictionary
 * groups the returned entries by day, building lists, counts and dot colours keyed "dd-MM-yyyy",
 * then hands the counts and colours to the calendar and redraws it. Selecting a day sends a
 * separate request for that day and pushes a ReservationListPage, passing along the date and this
 * page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus.Core;
using Prometheus.Navigation;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Core.Utils;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Valsaria.Widgets.Core;
using Prometheus.Core.Entities;

namespace Prometheus.Admin.Reservation
{
    public partial class CalendarPage : LoadingPage
    {

        /// <summary>
        /// Keyed by day as "dd-MM-yyyy" and replaced as a whole on each successful month load, so
        /// it only holds the month fetched last.
        /// </summary>
        public Dictionary<string, List<ReservationCalendar>> DatesInDay { get; set; } = new Dictionary<string, List<ReservationCalendar>>();
        /// <summary>
        /// Static, so every instance shares it; InstantiateDictionary replaces it and gives the
        /// same instance to the calendar.
        /// </summary>
        public static Dictionary<string, int> NumberOfDatesInDay { get; set; } = new Dictionary<string, int>();
        public static Dictionary<string, List<string>> DotInDayColors { get; set; } = new Dictionary<string, List<string>>();
        /// <summary>
        /// Raw entries from the last successful month response; null until the first one arrives.
        /// </summary>
        public List<ReservationCalendar> AllDates { get; set; }

        public Core.ReservationsCalendar calendar { get; set; }

        /// <summary>
        /// Read in DidAppear: when true, the month is reloaded once and the flag is cleared.
        /// </summary>
        public bool reloadFlag { get; set;}


         public CalendarPage()
        {
            InitializeComponent();

            Title = "Calendario";

            //Creiamo il nostro Calendario
            calendar = new Core.ReservationsCalendar();
            calendar.DaySelected += (sender, e) =>
            {
                // The cast expects DaySelected to carry CalendarEventArgs; any other argument type
                // throws InvalidCastException.
                CalendarEventArgs arg = (CalendarEventArgs)e;
                LoadDay(arg);
            };

            calendar.CalendarPageChanged += (sender, e) =>
            {
                // Each page change sends a new month request built from calendar.SelectedMonth and
                // SelectedYear.
                this.LoadDates();
            };
            

            //Aggiigiamo il nostro Content alla Page
            Calendar.Content = (View)calendar;

            //Scarichiamo i Dati
            LoadDates();

            DidAppear += (object sender, EventArgs e) =>
            {
                if (reloadFlag)
                {
                    this.LoadDates();
                    reloadFlag = false;
                }
            };
        }

        /// <summary>
        /// Requests get_reservation_list_for_day with the date as "yyyy-MM-dd". On Success == 1 it
        /// pushes a list page titled with the upper-cased long date. Otherwise it shows
        /// Content.Error. A transport error shows the unknown-error message. Both paths clear
        /// IsLoading.
        /// </summary>
        public void LoadDay(CalendarEventArgs Data)
        {
            IsLoading = true;

            HttpHelper http = new HttpHelper();
            var param = new Dictionary<string, string>();
            param["action"] = "get_reservation_list_for_day";
            param["day_selected"] = Data.DateSelected.ToString("yyyy-MM-dd");
            http.Get<ReservationHttpResponce>("api_azienda_prenotazioni_v3.php", param);

            http.OnResult += (object sender, EventArgs e) =>
            {
                IsLoading = false;
                HttpHelperEventArgs<ReservationHttpResponce> arg = (HttpHelperEventArgs<ReservationHttpResponce>)e;
                ReservationHttpResponce Content = arg.response;

                // Any Success value other than 1 is treated as a server-side failure.
                if (Content.Success == 1)
                {
                    ControllerPage.PushNewPage(new ReservationListPage(null, Content.prenotazioni, true, "")
                    {
                        Title = Data.DateSelected.ToString("d MMMM yyyy").ToUpper(),
                        FromCalendarDate = Data.DateSelected,
                        FromCalendarPage = this
                    });
                }
                else
                {
                    Prometheus.DisplayError(Content.Error);
                }
            };
            http.OnError += (object sender, Exception e) =>
            {
                IsLoading = false;

                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Uses the same "dd-MM-yyyy" key as InstantiateDictionary. A day with no entries, or a
        /// month that has not loaded yet, gets a new empty list that is not stored.
        /// </summary>
        public List<ReservationCalendar> GetDatesInDay(DateTime date) {
            string key = date.ToString("dd-MM-yyyy");
            List<ReservationCalendar> ret;
            if (DatesInDay.ContainsKey(key)) {
                ret = DatesInDay[key];
            } else {
                ret = new List<ReservationCalendar>();
            }
            return ret;
        }

        public void LoadDates()
        {
            IsLoading = true;
            string month;
            // Pads months 1 to 9 with a leading zero, so 3 becomes "03" and 11 stays "11".
            if (calendar.SelectedMonth < 10)
            {
                month = "0" + calendar.SelectedMonth.ToString();
            }
            else
            {
                month = calendar.SelectedMonth.ToString();
            }

            HttpHelper http = new HttpHelper();
            var param = new Dictionary<string, string>();
            param["action"] = "get_reservation_list_for_calendar";
            param["month_selected"] = month;
            param["year_selected"] = calendar.SelectedYear.ToString();
            http.Get<ReservationCalendarHttpResponce>("api_azienda_prenotazioni_v3.php", param);

            http.OnResult += (object sender, EventArgs e) =>
            {
                IsLoading = false;
                HttpHelperEventArgs<ReservationCalendarHttpResponce> arg = (HttpHelperEventArgs<ReservationCalendarHttpResponce>)e;
                ReservationCalendarHttpResponce Content = arg.response;

                if (Content.Success == 1)
                {
                    // The dictionaries are rebuilt before AllDates is assigned; on failure both
                    // keep the previous month's data.
                    InstantiateDictionary(Content.prenotazioni);
                    AllDates = Content.prenotazioni;
                }
                else
                {
                    Prometheus.DisplayError(Content.Error);
                }
            };
            http.OnError += (object sender, Exception e) =>
            {
                IsLoading = false;

                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Rebuilds all three dictionaries from scratch for the given entries, then pushes the
        /// counts and colours into the calendar and redraws it.
        /// </summary>
        void InstantiateDictionary(List<ReservationCalendar> appuntamenti)
        {
            DatesInDay = new Dictionary<string, List<ReservationCalendar>>();
            NumberOfDatesInDay = new Dictionary<string, int>();
            DotInDayColors = new Dictionary<string, List<string>>();

            foreach (ReservationCalendar data in appuntamenti)
            {
                DateTime date;
                // An entry whose data_servizio does not parse exactly as "yyyy-MM-dd" is skipped
                // entirely: it is not counted, coloured or listed.
                try
                {
                    date = DateTime.ParseExact(data.data_servizio, "yyyy-MM-dd", null);
                } catch
                {
                    continue;
                }
                string dayKey = date.ToString("dd-MM-yyyy");

                // The first entry of a day starts the count at 1 with a single colour: "#D73232"
                // when tipo is "prenotazione", "#616161" otherwise.
                if (!NumberOfDatesInDay.ContainsKey(dayKey))
                {
                    NumberOfDatesInDay.Add(dayKey, 1);
                    var colors = new List<string>();
                    if (data.tipo == "prenotazione")
                    {
                        colors.Add("#D73232");
                    } else
                    {
                        colors.Add("#616161");
                    }
                    DotInDayColors.Add(dayKey, colors);
                }
                else
                {
                    // Later entries raise the count, but each colour is added at most once, in
                    // first-seen order. For example, two "prenotazione" entries and one other
                    // entry on the same day give a count of 3 and colours ["#D73232", "#616161"].
                    NumberOfDatesInDay[dayKey]++;
                    var colors = DotInDayColors[dayKey];
                    if (data.tipo == "prenotazione")
                    {
                        if (!colors.Contains("#D73232"))
                        {
                            colors.Add("#D73232");
                        }
                    } else if (!colors.Contains("#616161"))
                    {
                        colors.Add("#616161");
                    }
                    // colors is the list already stored under dayKey, so this assignment leaves
                    // the dictionary unchanged.
                    DotInDayColors[dayKey] = colors;
                }

                if (!DatesInDay.ContainsKey(dayKey))
                {
                    DatesInDay.Add(dayKey, new List<ReservationCalendar>());
                }

                DatesInDay[dayKey].Add(data);

            }

            // The calendar receives the same dictionary instances that the static properties hold.
            calendar.NumberOfDatesInDay = NumberOfDatesInDay;
            calendar.DotInDayColors = DotInDayColors;

            // The redraw comes after both assignments, so it uses the new counts and colours.
            calendar.ReloadView();
        }
    }
}
