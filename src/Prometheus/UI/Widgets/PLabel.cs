/*
 * Standard text label with the Poppins Regular font on iOS and Android, size 16 and dark grey
 * text; other platforms keep the default font.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PLabel : Label
    {
        public PLabel()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
            FontSize = 16;
            
            TextColor = Color.FromHex("#333333");

        }
    }
}
