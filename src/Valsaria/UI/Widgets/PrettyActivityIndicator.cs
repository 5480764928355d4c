/*
 * An ActivityIndicator subclass with an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class PrettyActivityIndicator : ActivityIndicator
    {
        public PrettyActivityIndicator()
        {
        }
    }
}
