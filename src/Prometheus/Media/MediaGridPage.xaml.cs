/*
 * Code-behind for a grid of media items: it builds a view model sized to the screen width, loads
 * items the first time the page appears with an empty list, and opens a fullscreen player when a
 * video item is tapped.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Media
{
	public partial class MediaGridPage : ContentPage
	{
		MediaGridPageViewModel viewModel;

		public MediaGridPage ()
		{
			var mediaSourceConverter = new Xamarin.CommunityToolkit.Core.MediaSourceConverter();
			var mediaele = new Xamarin.CommunityToolkit.UI.Views.MediaElement();            

			InitializeComponent ();

			// Width in device-independent units, e.g. 1080 px at density 3 gives 360.
			var size = Convert.ToInt32(Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density);

			BindingContext = viewModel = new MediaGridPageViewModel(size);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			if (viewModel.Items.Count == 0)
				viewModel.LoadItemsCommand.Execute (null);
		}

		void OnCollectionViewSelectionChanged (object sender, SelectionChangedEventArgs e)
		{
			UpdateSelectionData (e.PreviousSelection, e.CurrentSelection);
		}

		async void UpdateSelectionData (System.Collections.Generic.IEnumerable<object> previousSelectedItems, System.Collections.Generic.IEnumerable<object> currentSelectedItems)
		{
			var item = currentSelectedItems.FirstOrDefault() as MediaGridPageItem;

			// Clearing the selection lets the same item be tapped again.
			ItemsCollectionView.SelectedItem = null;

			if (item == null)
				return;

			if (item.is_video)
			{
				await global::Prometheus.Navigation.ControllerPage.PushNewPage(new FullscreenVideoPage(item.video_url));
			}
		}
	}
}
