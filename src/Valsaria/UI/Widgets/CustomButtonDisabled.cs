/*
 * A Button subclass with an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class CustomButtonDisabled : Button
    {
        public CustomButtonDisabled(){}
    }
}
