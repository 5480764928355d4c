/*
 * A calendar that shows up to three dots per day for the reservations on that day and disables
 * days before a minimum date. The counts and colors are supplied from outside through dictionaries
 * keyed by "dd-MM-yyyy" strings. DotsColor keeps a per-day call counter so that successive dots of
 * the same day cycle through that day's colors, and PrepareForReload resets this counter.
 */
using System;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus.Core;

namespace Prometheus.Admin.Reservation.Core
{
	public class ReservationsCalendar : CalendarView
	{
		DateTime? _minimumValidDate { get; set; }

		public Dictionary<string, int> NumberOfDatesInDay { get; set; } = new Dictionary<string, int>();
		public Dictionary<string, List<string>> DotInDayColors { get; set; } = new Dictionary<string, List<string>>();
		public Dictionary<string, int> DatesProcessingCount { get; set; } = new Dictionary<string, int>();

		public override int MaxDotForDay { get; set; } = 10;

		/// <summary>
		/// This constructor leaves _minimumValidDate null, so IsDayAvailabe treats every date as
		/// available.
		/// </summary>
		public ReservationsCalendar() : base(DateTime.Today) { }

		public ReservationsCalendar(DateTime minimumValidDate) : base (minimumValidDate)
		{		
			_minimumValidDate = minimumValidDate;
			if (_minimumValidDate != null)
				ReloadView();
		}

		public override void PrepareForReload()
		{
			base.PrepareForReload();
			// Without this reset the color cycle would carry on from the previous draw instead of
			// starting again at the first color.
			DatesProcessingCount = new Dictionary<string, int>();
		}

		public override bool IsDayAvailabe(DateTime date)
		{
			if (_minimumValidDate != null)
				return date >= _minimumValidDate;
			else
				return true;
		}

		public override int NumberOfDots(DateTime date)
		{
			// Keys must use this exact "dd-MM-yyyy" format. For example, a day with 5 reservations
			// shows 3 dots, and a day with no key shows 0.
			var stringDate = date.ToString("dd-MM-yyyy");
			if (NumberOfDatesInDay.ContainsKey(stringDate))
			{
				// Esistedono prenotazioni quel giorno
				if (NumberOfDatesInDay[stringDate] > 3)
					return 3;
				return NumberOfDatesInDay[stringDate];
			}
			return 0;
		}

		public override Color DotsColor(DateTime date)
		{
			var stringDate = date.ToString("dd-MM-yyyy");

          

			// The first call for a date stores 0 and each later call adds 1. With colors
			// ["#A","#B"], the calls return #A, #B, #A. DotInDayColors must hold a non-empty list
			// for every date that reaches this method.
			if (!DatesProcessingCount.ContainsKey(stringDate))
			{
				DatesProcessingCount.Add(stringDate, 0);
			}
			else
			{
				DatesProcessingCount[stringDate] += 1;
			}

			var currentIndex = DatesProcessingCount[stringDate] % DotInDayColors[stringDate].Count;

			return Color.FromHex(DotInDayColors[stringDate][currentIndex]);
		}

		public override List<Color> MainColors()
		{
			var colorsList = new List<Color>();
			// All four entries are the same first main color.
			colorsList.Add(Configs.MainColors[0]);
			colorsList.Add(Configs.MainColors[0]);
			colorsList.Add(Configs.MainColors[0]);
			colorsList.Add(Configs.MainColors[0]);
			return colorsList;
		}
	}
}
