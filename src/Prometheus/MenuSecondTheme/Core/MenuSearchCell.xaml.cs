/*
 * Renders the menu's search row and connects it to the bound MenuSearchItem. The constructor
 * styles the bar from the current menu colours, using white text on a black background when none
 * are set. Typed text is copied into the item's SearchText, and pressing enter raises the item's
 * SendSearch. The item's Unfocus event takes focus away from the bar.
 */
using System;
using Prometheus.Core;
using Prometheus.Core.Navigation;
using Prometheus.FirstTheme.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.MenuSecondTheme.Core
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MenuSearchCell : ViewCellSelectionStyleNone
	{
		public MenuSearchCell ()
		{
			InitializeComponent();

			var color = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White;
			// The underline, icon, text and placeholder all share this colour at 60% of its alpha,
			// so white becomes white at alpha 0.6.
			color = color.MultiplyAlpha(0.6);

			ViewContent.BackgroundColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black;

			LineStack.BackgroundColor = color;
			image.imageColor = color;
			searchBar.TextColor = color;
			switch (Device.RuntimePlatform) {
			case Device.iOS:
				searchBar.FontFamily = "Poppins-Regular";
				break;
			case Device.Android:
				searchBar.FontFamily = "Fonts/Poppins-Regular.ttf#Poppins-Regular";
				break;
			default:
				searchBar.FontFamily = null;
				break;
			}

			searchBar.FontSize = 16;

			searchBar.Placeholder = $"{Strings.Get ("Search").ToUpper ()}";
			searchBar.PlaceholderColor = color;

			searchBar.Completed += (sender, e) => {

				if (CurrentItem.SendSearch != null)
					CurrentItem.SendSearch (CurrentItem, null);

			};


			// A null binding context or one of another type leaves the previous CurrentItem in
			// place.
			this.BindingContextChanged += (sender, e) => {
	
				if (BindingContext != null && BindingContext is MenuSearchItem) {
					CurrentItem = (MenuSearchItem)BindingContext;
				}

			};
		}

		MenuSearchItem _currentItem {
			get;
			set;
		}

		MenuSearchItem CurrentItem {
			get {
				return _currentItem;
			}
			set {
				_currentItem = value;

				_currentItem.Unfocus += (sender, e) => {
					searchBar.Unfocus ();
				};

			}
		}


		void Handle_TextChanged (object sender, Xamarin.Forms.TextChangedEventArgs e)
		{

			if (CurrentItem != null) {
				CurrentItem.SearchText = e.NewTextValue;
			}
		}





	}
}
