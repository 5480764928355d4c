using FFImageLoading.Forms;
using Prometheus.FirstTheme.SchedulePages.Core;
using Prometheus.FirstTheme.UtilityPages.Cart;
using Prometheus.FirstTheme.UtilityPages.Core.Classes;
using Prometheus.FirstTheme.UtilityPages.Gallery.Core;
using Prometheus.Core.Controls;
using Prometheus.Core.Entities;
using Prometheus.Core.Services.Interfaces;
using Prometheus.FirstTheme.TicketPages.Core;
using Prometheus.FirstTheme.UtilityPages.CMS.Core.Views;
using Prometheus.FirstTheme.UtilityPages.Event.Core;
using Prometheus.FirstTheme.UtilityPages.Product.Core;
using Prometheus.FirstTheme.UtilityPages.Product.Core.Services;
using Prometheus.FirstTheme.UtilityPages.Product.Core.Views;
using Prometheus.FirstTheme.UtilityPages.Product.Core.Views.Banner.BaseView.Product;
using Prometheus.FirstTheme.UtilityPages.Schedule.Core;
using Prometheus.FirstTheme.UtilityPages.UserDocument.Core.Views;
using Prometheus.FirstTheme.UtilityPages.UserProfile.Core.Views;
using Prometheus.Core.Navigation;
using Xamarin.Forms;
using Prometheus.Core;
using Valsaria.UI.Widgets;
using Prometheus.Core.Controllers;
using Xamarin.Essentials;
using Prometheus.Core.Exceptions;
using Plugin.SimpleAudioPlayer;
using Prometheus.WidgetCore;
using Prometheus.Core.Services;

namespace Prometheus.FirstTheme.UtilityPages.Core.Views
{
    /// <summary>
    /// Stacks one BoxTitleText per element of a block, in list order.
    /// </summary>
    public class BoxPresentazioneApp : StackLayout
	{
        /// <summary>
        /// The box and its element list must be non-null, because the constructor iterates the list
        /// without checking. An empty list gives an empty layout. A null entry in the list fails
        /// inside BoxTitleText.
        /// </summary>
        public BoxPresentazioneApp(DynamicBlock box)
        {

            foreach (var ele in box.elementi)
            {
                // Each entry is added with its own visibility rules, so an element with neither
                // title nor body still adds a child that shows nothing.
                Children.Add(new BoxTitleText(ele));
            }

        }
            
        
    }
}
