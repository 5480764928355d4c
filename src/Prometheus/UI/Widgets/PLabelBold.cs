/*
 * Label using the Poppins Bold font on iOS and Android, size 20 and dark grey text; other
 * platforms keep the default font.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PLabelBold : Label
    {
        public PLabelBold()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null;
            FontSize = 20;
            TextColor = Color.FromHex("#333333");
        }
    }
}
