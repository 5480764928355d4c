/*
 * Search bar with Poppins Regular per platform, size 17 and centered text.
 */
namespace Prometheus.UI.Widgets
{
	public class PSearchBar : Xamarin.Forms.SearchBar
	{
		public PSearchBar()
		{
			FontFamily = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "Poppins-Regular" :
			Xamarin.Forms.Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" :
			null;
			FontSize = 17;
			HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;

			// Only Android gets a fixed 45-unit height and a 5-unit bottom margin.
			if (Xamarin.Forms.Device.RuntimePlatform == "Android")
			{
				HeightRequest = 45;
				Margin = new Xamarin.Forms.Thickness(0, 0, 0, 5);
			}
		}
	}
}
