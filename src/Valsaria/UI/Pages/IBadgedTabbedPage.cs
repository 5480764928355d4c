/*
 * Sets the badge text of a tab, chosen by its index.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Pages
{
    public interface IBadgedTabbedPage
    {
        void SetBadgeNumber(int index, string badge);
    }
}
