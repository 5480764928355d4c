/*
 * Button subclass that adds nothing beyond calling the base constructor.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ImageButton : Button
    {
        public ImageButton() : base()
        {
        }
    }
}
