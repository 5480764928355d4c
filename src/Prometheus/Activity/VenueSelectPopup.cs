/*
 * Creates the themed venue selection popup from the first argument, which must be an IList<Sede>.
 * A first argument of another type throws NotSupportedException, and an empty argument array
 * throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Activity;
using Prometheus.Resources;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
namespace Prometheus.Activity
{
	public class VenueSelectPopup : IThemedPopupForResult<Sede>
	{
		public Valsaria.UI.Pages.IPopupForResult<Sede> GetThemedPopup(params object[] args)
		{
			IList<Sede> venues = null;
			if (args.Length > 0) {
				var arg = args [0];
				if (arg is IList<Sede>) {
					venues = (IList<Sede>)arg;
				} else
					throw new NotSupportedException ();
			} else
				throw new ArgumentNullException ();

			int index = Configs.CurrentTheme;
			// The popup is built with the SelectVenue title, and the venue list is then assigned
			// through the object initializer.
			return new FirstTheme.Activity.VenueSelectPopup (Strings.Get ("SelectVenue", null))
			{
				VenuesSource = venues
			};
		
		}
	}
}
