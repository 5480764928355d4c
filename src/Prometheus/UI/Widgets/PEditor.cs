/*
 * Multi-line editor preset with the Poppins Regular font on iOS and Android, 20-point dark grey
 * text, a silver placeholder and a transparent background.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PEditor : Editor
    {
        public PEditor()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
            FontSize = 20;
            TextColor = Color.FromHex("#333333");
            PlaceholderColor = Color.Silver;
            BackgroundColor = Color.Transparent;
        }
    }
}
