/*
 * Stacks one BoxTitleText per element of a DynamicBlock, so the title and text of each element
 * appear vertically in list order.
 */
using FFImageLoading.Forms;
using Prometheus.FirstTheme.UtilityPages.Core.Classes;
using Prometheus.Core.Entities;
using Prometheus.Core.Navigation;
using Xamarin.Forms;
using Prometheus.Core;
using Valsaria.UI.Widgets;
using Xamarin.Essentials;
using Plugin.SimpleAudioPlayer;

namespace Prometheus.FirstTheme.UtilityPages.Core.Views
{
    public class BoxPresentazioneApp : StackLayout
	{
        public BoxPresentazioneApp(DynamicBlock box)
        {

            // A null elementi throws here, and an empty list leaves the stack with no children.
            foreach (var ele in box.elementi)
            {
                Children.Add(new BoxTitleText(ele));
            }

        }
            
        
    }
}
