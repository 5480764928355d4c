/*
 * Picker with Poppins Regular (named per platform), size 16, dark gray text and a silver
 * PlaceholderColor. Placeholder and PlaceholderColor are only stored here; this class does not
 * draw them.
 */
namespace Prometheus.UI.Widgets
{
	public class PPicker : Xamarin.Forms.Picker
	{
		public string Placeholder { get; set; }
		public Xamarin.Forms.Color PlaceholderColor { get; set; }
		public PPicker() : base()
		{
			FontFamily = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "Poppins-Regular" :
			Xamarin.Forms.Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" :
			null;
			FontSize = 16;
			TextColor = Xamarin.Forms.Color.FromHex("#333333");

			PlaceholderColor = Xamarin.Forms.Color.Silver;
		}
	}
}
