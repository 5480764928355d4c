/*
 * Shows the user's reservations on a month calendar. For the displayed month it requests
 * reservation dates, groups them by day, and passes per-day counts and dot colors to the calendar
 * widget, which then redraws. Selecting a day requests that day's reservation list and pushes an
 * order page titled with the date. Dates reload on construction, whenever the calendar page
 * changes, and on appearing when reloadFlag is set. The count and color maps are static, so they
 * are shared by every instance.
 */
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Core;
using Prometheus.Navigation;
using Prometheus.Product.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using Valsaria.Utils;
using Valsaria.Widgets.Core;

namespace Prometheus.Product
{
    public partial class CalendarUserPage : Valsaria.UI.Pages.LoadingPage
    {
        public List<ReservationCalendar> AllDates { get; set; }
        /// <summary>
        /// Maps a dd-MM-yyyy day key to that day's reservations. It is rebuilt by
        /// InstantiateDictionary on each successful month load.
        /// </summary>
        public Dictionary<string, List<ReservationCalendar>> DatesInDay { get; set; } = new Dictionary<string, List<ReservationCalendar>>();
        public ReservationsUserCalendar calendar { get; set; }
        /// <summary>
        /// Static and replaced, not cleared, on each load. The new dictionary objects are then
        /// handed to the calendar.
        /// </summary>
        public static Dictionary<string, int> NumberOfDatesInDay { get; set; } = new Dictionary<string, int>();
        public static Dictionary<string, List<string>> DotInDayColors { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// When set, the next DidAppear reloads the month once and clears the flag.
        /// </summary>
        public bool reloadFlag { get; set; }
        public CalendarUserPage()
        {
            InitializeComponent();
            Title = "Calendario";
            // The calendar must exist before LoadDates runs, because LoadDates reads its
            // SelectedMonth and SelectedYear.
            calendar = new ReservationsUserCalendar();
            calendar.DaySelected += (sender, e) => {
                var eventArgs = (CalendarEventArgs)e;
                LoadDay(eventArgs);
            };
            calendar.CalendarPageChanged += (sender, e) => {
                LoadDates();
            };
            Calendar.Content = calendar;
            LoadDates();

            DidAppear += (sender, e) => {
                if (reloadFlag)
                {
                    LoadDates();
                    reloadFlag = false;
                }
            };
        }

        public void LoadDay(CalendarEventArgs Data)
        {
            IsLoading = true;

            HttpHelper httpHelper = new HttpHelper();

            var parameters = new Dictionary<string, string>();

            parameters["action"] = "get_reservation_list_for_day";
            // The day is sent as four-digit year, two-digit month and two-digit day, separated by
            // dashes.
            parameters["day_selected"] = Data.DateSelected.ToString("yyyy-MM-dd");

            httpHelper.Get<OrderListHttpResponse>("api_order_list.php", parameters);
            httpHelper.OnResult += (sender, e) => {
                IsLoading = false;

                var eventArgs = (HttpHelperEventArgs<OrderListHttpResponse>)e;
                OrderListHttpResponse response = eventArgs.response;

                if (response.Success == 1)
                {
                    // The title is set after the push and uses the current culture's full month
                    // name in upper case, with the day not zero-padded.
                    Xamarin.Forms.Page nextPage = new NewOrderPage(reservations: response.prenotazioni).GetThemedPage();
                    ControllerPage.PushNewPage(nextPage);
                    nextPage.Title = Data.DateSelected.ToString("d MMMM yyyy").ToUpper();
                }
                else {
                    global::Prometheus.Prometheus.DisplayError(response.Error);
                }

            };
            httpHelper.OnError += (sender, e) => {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };

        }

        /// <summary>
        /// Uses the same dd-MM-yyyy key as InstantiateDictionary. A day with no entry gets a new
        /// empty list, which is not stored, rather than null.
        /// </summary>
        public List<ReservationCalendar> GetDatesInDay(DateTime date) {
            string key = date.ToString("dd-MM-yyyy");
            List<ReservationCalendar> appuntamenti;
            if (DatesInDay.ContainsKey(key)) {
                appuntamenti = DatesInDay[key];
            }
            else {
                appuntamenti = new List<ReservationCalendar>();
            }
            return appuntamenti;
        }

        public void LoadDates()
        {
            IsLoading = true;
            
            string month;
            // Zero-pads the month to two digits: 3 becomes "03", while 11 stays "11".
            if (calendar.SelectedMonth < 10)
            {
                month = "0" + calendar.SelectedMonth;
            }
            else
            {
                month = "" + calendar.SelectedMonth;
            }

            HttpHelper httpHelper = new HttpHelper();

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            parameters["action"] = "get_reservation_list_for_calendar";
            parameters["month_selected"] = month;
            parameters["year_selected"] = "" + calendar.SelectedYear;

            httpHelper.Get<ReservationCalendarHttpResponce>("api_order_list.php", parameters);
            httpHelper.OnResult += (sender, e) => {
                IsLoading = false;

                HttpHelperEventArgs<ReservationCalendarHttpResponce> eventArgs = (HttpHelperEventArgs<ReservationCalendarHttpResponce>)e;
                ReservationCalendarHttpResponce response = eventArgs.response;
                if (response.Success == 1)
                {
                    // Rebuilding the maps also redraws the calendar. AllDates is replaced only
                    // afterwards, and a failed load leaves everything from the previous month in
                    // place.
                    InstantiateDictionary(response.prenotazioni);
                    AllDates = response.prenotazioni;
                }
                else {
                    global::Prometheus.Prometheus.DisplayError(response.Error);
                }

            };
            httpHelper.OnError += (sender, e) => {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }

        private void InstantiateDictionary(List<ReservationCalendar> appuntamenti) {
            // All three maps are replaced rather than cleared, so days from a previously shown
            // month don't linger.
            DatesInDay = new Dictionary<string, List<ReservationCalendar>>();
            NumberOfDatesInDay = new Dictionary<string, int>();
            DotInDayColors = new Dictionary<string, List<string>>();
            foreach (var data in appuntamenti) {
                var date = new DateTime();
                try
                {
                    // An entry whose data_servizio is null or not exactly yyyy-MM-dd is skipped
                    // entirely and counted nowhere.
                    date = DateTime.ParseExact(data.data_servizio, "yyyy-MM-dd", null);
                }
                catch
                {
                    continue;
                }
                // Re-keyed from yyyy-MM-dd to dd-MM-yyyy so the key matches GetDatesInDay.
                var dateKey = date.ToString("dd-MM-yyyy");

                // The first reservation on a day sets count 1 with one color entry, and later ones
                // increment the count. The color list keeps a single entry because the same color
                // is never added twice. Example: three reservations on one day give count 3 and
                // one color.
                if (!NumberOfDatesInDay.ContainsKey(dateKey)) {
                    NumberOfDatesInDay.Add(dateKey, 1);
                    var list = new List<string>();
                    
                    list.Add("#D73232");

                    DotInDayColors.Add(dateKey, list);
                }
                else {
                    NumberOfDatesInDay[dateKey] = NumberOfDatesInDay[dateKey] + 1;

                    var list = DotInDayColors[dateKey];

                    if (!list.Contains("#D73232")){
                        list.Add("#D73232");
                    }

                    DotInDayColors[dateKey] = list;
                }

                if (!DatesInDay.ContainsKey(dateKey)) {
                    DatesInDay.Add(dateKey, new List<ReservationCalendar>());
                }
                DatesInDay[dateKey].Add(data);
            }
            // Hands the rebuilt maps to the widget before asking it to redraw.
            calendar.NumberOfDatesInDay = NumberOfDatesInDay;
            calendar.DotInDayColors = DotInDayColors;
            calendar.ReloadView();
        }

        /// <summary>
        /// Response shape for the month request; each item carries only its service date.
        /// </summary>
        public class ReservationCalendarHttpResponce : HttpResponse
        {
            public List<ReservationCalendar> prenotazioni { get; set; }
        }

        public class ReservationCalendar
        {
            public string data_servizio { get; set; }
        }
    }
}
