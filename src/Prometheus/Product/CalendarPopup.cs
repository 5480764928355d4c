/*
 * Creates the first-theme calendar popup that returns a chosen DateTime. Its inputs come from a
 * loosely typed argument array, and its starting date comes from an optional sixth argument.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.Product;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
	public class CalendarPopup : IThemedPopupForResult<DateTime>
	{
		public IPopupForResult<DateTime> GetThemedPopup(params object[] args)
		{
			// With five or more arguments, the first five are cast to their list types. A wrong
			// type throws InvalidCastException, while null passes.
			if (args.Length > 4)
			{
				var festivita = (List<Festivita>)args[0];
				var blocchi = (List<Blocco>)args[1];
				var openings = (List<OpeningClosing>)args[2];
				var closings = (List<OpeningClosing>)args[3];
				var itemIds = (List<string>)args[4];
				DateTime startFrom;
				// The `is DateTime` test is false for null and for any other type, so those fall
				// back to today.
				if (args.Length > 5 && args[5] != null && args[5] is DateTime)
				{
					startFrom = (DateTime)args[5];
				}
				else
				{
					startFrom = DateTime.Today;
				}
				return new global::Prometheus.FirstTheme.Product.CalendarPopup(festivita, null, null, null,startFrom,null,null);
			}
			else
			{
                // Fewer than five arguments give a popup starting today. This includes the empty
                // array from a call with no arguments.
                return new global::Prometheus.FirstTheme.Product.CalendarPopup(null, null, null, null,DateTime.Today,null,null);
			}
		}
	}
}
