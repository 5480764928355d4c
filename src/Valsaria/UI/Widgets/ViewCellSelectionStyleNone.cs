/*
 * ViewCell subclass that adds no members; its constructor is empty.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ViewCellSelectionStyleNone : Xamarin.Forms.ViewCell
    {
        public ViewCellSelectionStyleNone()
        {
        }
    }
}
