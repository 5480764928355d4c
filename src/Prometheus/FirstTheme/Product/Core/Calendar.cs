/*
 * Adds per-day event data to the calendar widget so each day can show a count of dots. Assigning
 * AllDates rebuilds two dictionaries keyed by the day in "dd-MM-yyyy" form: one holds the number
 * of events per day and the other holds the events themselves. The view is then reloaded.
 * NumberOfDots, GetNumberOfDatesInDay and GetEventiInDay all build the same key format, so the
 * four places must agree on it. Events whose data_inizio is not in "yyyy-MM-dd HH:mm:ss" form are
 * skipped.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.Product.Core
{
	public class Calendar : Valsaria.UI.Widgets.CalendarView
	{
        private IList<Evento> _allDates { get; set; }
        public IList<Evento> AllDates
        {
            get => _allDates;
            set
            {
                _allDates = value;
                // The setter is the only place the dictionaries are rebuilt, so items added to or
                // removed from the list after it is assigned are not counted until the list is
                // assigned again.
                InstantiateDictionary(_allDates);
            }
        }

        /// <summary>
        /// Uses today as the minimum valid date.
        /// </summary>
        public Calendar() : this(DateTime.Today)
		{
		}

        public Dictionary<string, int> NumberOfDatesInDay { get; set; } = new Dictionary<string, int>();

        public Dictionary<string, List<Evento>> DatesInDay { get; set; } = new Dictionary<string, List<Evento>>();

		public Calendar(DateTime minimumValidDate) : base(minimumValidDate)
		{
		}

		/// <summary>
		/// Every day is reported as available, whether or not it has events.
		/// </summary>
		public override bool IsDayAvailabe(DateTime date)
		{
            return true;
		}

        public override int NumberOfDots(DateTime date)
        {
            string date_comp = date.ToString("dd-MM-yyyy");
            if (NumberOfDatesInDay.ContainsKey(date_comp))
            {
                return NumberOfDatesInDay[date_comp];
            }
            return 0;
        }

        /// <summary>
        /// Returns the first four theme colours in order, so Configs.MainColors must hold at least
        /// four entries or the indexing throws.
        /// </summary>
        public override List<Color> MainColors()
        {
            var colori = new List<Color>();
            colori.Add(Configs.MainColors[0]);
            colori.Add(Configs.MainColors[1]);
            colori.Add(Configs.MainColors[2]);
            colori.Add(Configs.MainColors[3]);
            return colori;
        }

        /// <summary>
        /// Works like NumberOfDots, but also returns 0 when the public setter has replaced the
        /// dictionary with null.
        /// </summary>
        public int GetNumberOfDatesInDay(DateTime date)
        {
            string date_comp = date.ToString("dd-MM-yyyy");
            if(NumberOfDatesInDay != null)
            {
                if(NumberOfDatesInDay.ContainsKey(date_comp))
                {
                    return NumberOfDatesInDay[date_comp];
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null rather than an empty list for a day with no events, so callers must check
        /// for it. The list returned is the one stored here, so changing it changes the calendar's
        /// data.
        /// </summary>
        public List<Evento> GetEventiInDay(DateTime date)
        {
            string date_comp = date.ToString("dd-MM-yyyy");
            if (DatesInDay != null)
            {
                if (DatesInDay.ContainsKey(date_comp))
                {
                    return DatesInDay[date_comp];
                }
            }
            return null;
        }

        private void InstantiateDictionary(IList<Evento> appuntamenti)
        {
            // Fresh dictionaries replace the old ones, so a new list is not merged with earlier
            // data. A null list throws at the foreach after the old data has already been
            // discarded.
            DatesInDay = new Dictionary<string, List<Evento>>();
            NumberOfDatesInDay = new Dictionary<string, int>();
            foreach(Evento a in appuntamenti)
            {
                DateTime parsed;
                try
                {
                    // The time of day is dropped from the key, so an event at 09:00 and another at
                    // 18:30 on the same day both fall under one key and give a count of 2.
                    parsed = DateTime.ParseExact(a.data_inizio, "yyyy-MM-dd HH:mm:ss", null);
                }catch(Exception e)
                {
                    // A null or badly formed data_inizio makes ParseExact throw, and that event is
                    // left out of both dictionaries.
                    continue;
                }
                var key = parsed.ToString("dd-MM-yyyy");
                //N appuntamenti
                if (!NumberOfDatesInDay.ContainsKey(key))
                {
                    NumberOfDatesInDay.Add(key,1);
                }
                else
                {
                    // The count is kept equal to the length of DatesInDay[key] for the same key.
                    NumberOfDatesInDay[key] += 1;
                }
                //Lista appuntamenti
                if (!DatesInDay.ContainsKey(key))
                {
                    DatesInDay.Add(key, new List<Evento>());
                }
                DatesInDay[key].Add(a);
            }
            NumberOfDatesInDay = NumberOfDatesInDay;
            // The redraw happens only after both dictionaries are complete, so the dots match the
            // full list.
            ReloadView();
        }
    }
}
