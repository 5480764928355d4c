// Stand-in of package Rg.Plugins.Popup (not served here) for the headless host.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // The host calls this for a tap outside the content: the popup leaves the stack unless it forbids it.
        public bool SendBackgroundClick()
        {
            if (!CloseWhenBackgroundIsClicked) return false;
            Services.PopupNavigation.Instance.RemovePageAsync(this);
            return true;
        }
    }
}
