/*
 * Search row for a themed menu list: the constructor colors the bar, line and icon from the
 * current menu palette, and the cell then passes typed text, submits and unfocus requests through
 * whichever MenuSearchItem is its binding context.
 */
using System;
using Prometheus.Core;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Navigation;

namespace Prometheus.MenuThirdTheme.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuSearchCell : ViewCellSelectionStyleNone
	{
		public MenuSearchCell()
		{
			InitializeComponent();
			var c = Configs.CurrentMenuColors?.AppMenuHeaderTesto ?? Color.White;
			// The text color falls back to white when no palette is set and is then shown at 60%
			// opacity; this one shade is used for the line, icon, text and placeholder.
			c = c.MultiplyAlpha(0.6);
			ViewContent.BackgroundColor = Configs.CurrentMenuColors?.AppMenuHeaderSfondo ?? Color.Black;
			LineStack.BackgroundColor = c;
			image.imageColor = c;
			searchBar.TextColor = c;
			searchBar.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
			searchBar.FontSize = 16;
			searchBar.Placeholder = global::Prometheus.FirstTheme.Resources.Strings.Get("Search").ToUpper();
			searchBar.PlaceholderColor = c;
			searchBar.Completed += delegate
			{
				// A submit raises the bound item's SendSearch, with the item itself as the sender.
				CurrentItem.SendSearch?.Invoke(CurrentItem, null);
			};

			this.BindingContextChanged += delegate
			{
				// Binding contexts that are not a MenuSearchItem are ignored, so the previous item
				// stays current.
				if (this.BindingContext != null && this.BindingContext is MenuSearchItem)
				{
					this.CurrentItem = ((MenuSearchItem)this.BindingContext);
				}
			};
		}
		MenuSearchItem _currentItem { get; set; }
		MenuSearchItem CurrentItem
		{
			get
			{
				return _currentItem;
			}
			set
			{
				_currentItem = value;
				// The item can close the keyboard by raising Unfocus, which unfocuses this cell's
				// search bar.
				_currentItem.Unfocus += delegate
				  {
					  searchBar.Unfocus();
				  };
			}
		}

		void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Text typed before any item is bound is not stored anywhere.
			if (CurrentItem != null)
			{
				CurrentItem.SearchText = e.NewTextValue;
			}
		}
	}
}
