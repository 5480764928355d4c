/*
 * Nullable date picker with Poppins Regular (named per platform, default font elsewhere), size 16
 * and dark gray text.
 */
namespace Prometheus.UI.Widgets
{
	public class PNullableDatePicker : Lorvara.Core.NullableDatePicker
	{
		public PNullableDatePicker() : base()
		{
			FontFamily = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? "Poppins-Regular" :
			Xamarin.Forms.Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" :
			null;
			FontSize = 16;
			TextColor = Xamarin.Forms.Color.FromHex("#333333");
		}
	}
}
