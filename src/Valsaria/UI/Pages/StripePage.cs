/*
 * A LoadingPage subclass that adds nothing to its base behaviour.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
    public class StripePage : LoadingPage
    {
        public StripePage()
        {
        }
    }
}
