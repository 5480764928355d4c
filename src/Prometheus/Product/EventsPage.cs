/*
 * Shows the first-theme events calendar. When a date with events is chosen, it pushes an
 * EventDetailPage for those events, titled with that date.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.Product;
using Valsaria.Widgets.Core;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
	public class EventsPage
	{
        LoadingPage themedPage { get; set; }

		public Page GetThemedPage(params object[] args)
		{
			themedPage = new global::Prometheus.FirstTheme.Product.EventsPage();
			((global::Prometheus.FirstTheme.Product.EventsPage)themedPage).DateSelected += (sender, e) => {
				// The day's events arrive as the handler's sender. Anything that is not a
				// non-empty List<Evento> is ignored, so no page opens.
				if (sender == null || !(sender is List<Evento>) || ((List<Evento>)sender).Count <= 0)
				{
					return;
				}

                CalendarEventArgs en = (CalendarEventArgs)e;
				// The title is the two-digit day, the full month name and the year, with the month
				// name taken from the current culture.
				string date_string = en.DateSelected.ToString("dd MMMM yyyy");
                var page = new EventDetailPage((List<global::Prometheus.Core.Entities.Evento>)sender).GetThemedPage();
				page.Title = date_string;
				ControllerPage.PushNewPage(page);
			};
			return themedPage;
		}
	}
}
