/*
 * Supplies a calendar view with per-day reservation data: how many dots a day shows, what colour
 * each dot gets, and which days are available. Callers fill NumberOfDatesInDay and DotInDayColors,
 * keyed by the day formatted as day-month-year with dashes, and the base view queries the
 * overridden methods. DotsColor keeps a per-day call counter so that successive dots of a day
 * cycle through that day's colours. PrepareForReload clears the counter, so each reload starts
 * again from the first colour.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Widgets;
using Prometheus.Core;
using Valsaria.UI.Themes;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Valsaria.Utils;

namespace Prometheus.Product.Core {
    public class ReservationsUserCalendar : CalendarView {

        /// <summary>
        /// Stays null when the parameterless constructor is used, so every date counts as
        /// available.
        /// </summary>
        private DateTime? _minimumValidDate { get; set; }

        public Dictionary<string, int> NumberOfDatesInDay { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, List<string>> DotInDayColors { get; set; } = new Dictionary<string, List<string>>();

        public Dictionary<string, int> DatesProcessingCount { get; set; } = new Dictionary<string, int>();

        public override int MaxDotForDay { get; set; } = 10;

        public ReservationsUserCalendar() : base (DateTime.Today) {
        }

        public ReservationsUserCalendar(DateTime minimumValidDate) : base(minimumValidDate) {
            _minimumValidDate = minimumValidDate;

            if (_minimumValidDate != null)
                ReloadView();
            
        }

        public override void PrepareForReload() {
            base.PrepareForReload();
            DatesProcessingCount = new Dictionary<string, int>();
        }

        public override bool IsDayAvailabe(DateTime date) {
            if (_minimumValidDate == null) return true;
            return (date >= _minimumValidDate);
        }

        public override int NumberOfDots(DateTime date) {
            string stringDate = date.ToString("dd-MM-yyyy");
            // Counts above three are capped, so a day with 5 reservations shows 3 dots. A day with
            // no entry shows none.
            if (NumberOfDatesInDay.ContainsKey(stringDate)) {
                if (NumberOfDatesInDay[stringDate] > 3)
                    return 3;
                return NumberOfDatesInDay[stringDate];
            }
            return 0;
        }

        public override Color DotsColor(DateTime date) {
            string stringDate = date.ToString("dd-MM-yyyy");

            // The first call for a day stores 0 and later calls add one. With two colours, the
            // calls pick colour 0, then 1, then wrap back to 0.
            if (!DatesProcessingCount.ContainsKey(stringDate))
                DatesProcessingCount.Add(stringDate, 0);
            else
                DatesProcessingCount[stringDate] += 1;

            int i = DatesProcessingCount[stringDate] % (DotInDayColors[stringDate]).Count;

            return Color.FromHex(DotInDayColors[stringDate][i]);
        }


        public override List<Color> MainColors() {
            List<Color> colors = new List<Color>();
            // Returns four entries, all the first configured main colour.
            colors.Add(Configs.MainColors[0]);
            colors.Add(Configs.MainColors[0]);
            colors.Add(Configs.MainColors[0]);
            colors.Add(Configs.MainColors[0]);
            return colors;
        }
    }
}
