/*
 * A popup page that displays the view passed to its constructor, replacing any content set by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;

namespace Valsaria.UI.Pages.Core
{
    public partial class MyPopupPage : PopupPage
    {
        public MyPopupPage (View content)
		{
			InitializeComponent ();
			this.Content = content;
		}

    }
}
