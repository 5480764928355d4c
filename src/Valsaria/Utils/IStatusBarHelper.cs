/*
 * Platform contract for hiding and colouring the status bar and showing its activity indicator.
 */
using Xamarin.Forms;

namespace Valsaria.Utils
{
    public interface IStatusBarHelper
    {
        void Hide(bool hide = true);

        void NetworkActivityIndicatorVisible(bool isVisible);

        void SetStatusBarColor(Color NavBarColor);
    }
}
