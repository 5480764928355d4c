/*
 * Label using the Poppins Italic font on iOS and Android, size 17 and dark grey text; other
 * platforms keep the default font.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PLabelItalic : Label
    {
        public PLabelItalic()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Italic" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Italic.ttf#Poppins-Italic" : null;
            FontSize = 17;
            TextColor = Color.FromHex("#333333");
        }
    }
}
