/*
 * Button preset using the Poppins Regular font on iOS and Android and the default font elsewhere.
 * It is 50 high on iOS and 56 on every other platform, has rounded corners and no visible border,
 * and uses the first configured main and text colours.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Prometheus.Core;

namespace Prometheus.UI.Widgets
{
    public class PButton : Button
    {
        public PButton()
        {
            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
            if(Device.RuntimePlatform == Device.iOS){
                HeightRequest = 50;
            }else{
            HeightRequest = 56;
            }
            CornerRadius = 12;
            FontSize = 25;
            BorderColor = Color.Transparent;
            BackgroundColor = Configs.MainColors[0];
            TextColor = Configs.TextColors[0];
        }
    }
}
