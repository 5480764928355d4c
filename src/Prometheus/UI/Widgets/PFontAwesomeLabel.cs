/*
 * Icon label that uses the FontAwesome font on iOS and Android at size 20, coloured with the first
 * configured main colour.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Prometheus.Core;

namespace Prometheus.UI.Widgets
{
    public class PFontAwesomeLabel : Label
    {
        public PFontAwesomeLabel()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "FontAwesome" : Device.RuntimePlatform == Device.Android ? "Fonts/FontAwesome.ttf#FontAwesome" : null;
            FontSize = 20;
            TextColor = Configs.MainColors[0];
        }
    }
}
