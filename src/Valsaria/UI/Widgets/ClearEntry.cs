/*
 * Entry subclass that adds no members; its constructor is empty.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ClearEntry : Entry
    {
        public ClearEntry()
        {
        }
    }
}
