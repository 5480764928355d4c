/*
 * ContentView subclass whose constructor only calls the base constructor.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class BlurredView : ContentView
    {
        public BlurredView() : base()
        {
        }
    }
}
