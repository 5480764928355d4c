/*
 * A popup page base that swallows the back button by reporting it as handled.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
namespace Prometheus.SlotMachine.Core
{
    public class TychePopup : PopupPage
    {
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
