/*
 * Builds a plain page that ignores the theme and shows one label, centred horizontally and
 * vertically. Each call creates a new page.
 */
using Xamarin.Forms;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
	internal class RequireInfoPage : IThemedPage
	{
		public Page GetThemedPage(params object[] args)
		{
			return new ContentPage
			{
				Content = new Label
				{
					Text = "Pagina di richiesta informazioni.",
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				}
			};
		}
	}
}
