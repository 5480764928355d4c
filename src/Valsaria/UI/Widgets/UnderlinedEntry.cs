/*
 * Entry subclass with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class UnderlinedEntry : Entry
    {
        public UnderlinedEntry()
        {
        }
    }
}
