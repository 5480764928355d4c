/*
 * Single-line entry on top of ClearEntry, with the Poppins Regular font on iOS and Android,
 * 16-point dark grey text and a silver placeholder.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PEntry : Valsaria.UI.Widgets.ClearEntry {
        public PEntry()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
            FontSize = 16;
            TextColor = Color.FromHex("#333333");
            PlaceholderColor = Color.Silver;
        }
    }
}
