/*
 * Borderless, transparent button with Poppins Regular per platform, a height of 50, size 20 and
 * dark gray text.
 */
namespace Prometheus.UI.Widgets
{
	public class PThinButton : Xamarin.Forms.Button
	{
		public PThinButton() : base()
		{
			FontFamily = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "Poppins-Regular" :
			Xamarin.Forms.Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" :
			null;

			HeightRequest = 50;
			FontSize = 20;
			BorderColor = Xamarin.Forms.Color.Transparent;
			BackgroundColor = Xamarin.Forms.Color.Transparent;
			TextColor = Xamarin.Forms.Color.FromHex("#333333");
		}
	}
}
