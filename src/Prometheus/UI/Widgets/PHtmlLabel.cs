/*
 * HtmlLabel plugin label preset to the Poppins Regular font on iOS and Android, size 20 and dark
 * grey text.
 */
using LabelHtml.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PHtmlLabel : HtmlLabel
    {
        

        public PHtmlLabel()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
            FontSize = 20;
            TextColor = Color.FromHex("#333333");
            
        }
    }
}
