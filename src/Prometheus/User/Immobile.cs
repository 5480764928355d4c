/*
 * Plain data holder with a single settable string property, indirizzo, and no behavior or
 * validation of its own.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme;
using Prometheus.Navigation;
using Lorvara;
using Xamarin.Essentials;
using Xamarin.Forms;
using Valsaria;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.User
{
	public class Immobile
	{
		public string indirizzo { get; set; }
	}
}
