/*
 * Fills one course row with three label/value pairs: course name, expiry date and amount. Titles
 * come from localized strings plus ": " and use the first main colour; values are copied from the
 * Corsi entity.
 */
using System;
using Xamarin.Forms;
using Valsaria.Utils;
using Valsaria.UI.Widgets;
using Prometheus.Core.Entities;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.Resources;
using Prometheus.Core;
using Prometheus.Navigation;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System.Net.Http;

using Prometheus.Resources;

namespace Prometheus.FirstTheme.User.Core
{
	public partial class CorsoView : ContentView
	{
		public CorsoView(Corsi corso)
		{
			InitializeComponent ();

			corsoTitle.Text = FirstTheme.Resources.Strings.Get("Course", null) + ": ";
			corsoTitle.TextColor = Configs.MainColors [0];

			corsoValue.Text = corso.corso;

			dataTitle.Text = FirstTheme.Resources.Strings.Get("ExpirationDate", null) + ": ";
			dataTitle.TextColor = Configs.MainColors [0];
			// A missing or unparseable expiry date is swallowed, leaving dataValue with whatever
			// text the XAML gave it, so one bad date does not break the row.
			try
			{
				dataValue.Text = DateTime.Parse(corso.data_scadenza).ToString("dd/MM/yyyy");
			}
			catch 
			{
				
			}

			importoTitle.Text = FirstTheme.Resources.Strings.Get("Amount2", null) + ": ";
			importoTitle.TextColor = Configs.MainColors [0];
			// The amount is shown as the raw string from the entity, with no number formatting.
			importoValue.Text = corso.totale;
		}
	}
}
