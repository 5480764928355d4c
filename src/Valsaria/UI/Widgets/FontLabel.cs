/*
 * Label subclass that adds no members; its constructor is empty.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class FontLabel : Label
    {
		public FontLabel()
		{
		}
    }
}
