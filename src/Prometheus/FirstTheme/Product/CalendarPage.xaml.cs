/*
 * An empty Xamarin.Forms content page whose constructor does nothing.
 */
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product
{
	public partial class CalendarPage : ContentPage
	{
		public CalendarPage ()
		{
		}
	}
}
