/*
 * An Editor subclass adding no members; it only calls the base constructor.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ExtendedEditor : Editor
    {
        public ExtendedEditor() : base()
        {
        }
    }
}
