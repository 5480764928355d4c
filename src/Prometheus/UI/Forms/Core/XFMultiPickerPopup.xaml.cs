/*
 * Full-page multi-select popup: the list shows XFSelectableListItems, taps toggle them, and Accept
 * returns the chosen texts. Two lists hold the state: _lastSelectedItems is the committed
 * selection, and _selectedItems is the working list rebuilt from it each time OnAppeared is
 * invoked. SelectableItemsSource must be set before SelectedItems is assigned or OnAppeared runs,
 * since both iterate it. Each change sets an item's IsSelected and Color and then invokes its
 * SelectionChanged so its PickerCell repaints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Forms.Core;
using System.Collections.ObjectModel;
using Prometheus.UI.Widgets;

namespace Prometheus.UI.Forms.Core
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class XFMultiPickerPopup : ContentPage, IPopupForResult<IList<string>>, IPopup
	{
		public bool SkipPopUpShowingRestrictions { get; set; }

		public XFMultiPickerPopup()
		{
			InitializeComponent();

			_lastSelectedItems = new List<string>();

			// Restores the committed selection, so taps made without pressing Accept are dropped
			// the next time the popup appears.
			OnAppeared += (sender, args) =>
			{
				_selectedItems = new List<string>();

				foreach (var item in SelectableItemsSource)
				{
					if (_lastSelectedItems.Contains(item.Text))
					{
						_selectedItems.Add(item.Text);
						item.IsSelected = true;
						// Selected rows use SelectedItemColor at two thirds of its alpha, so an
						// alpha of 1.0 becomes 0.666.
						item.Color = SelectedItemColor.MultiplyAlpha(0.666);
					}
					else
					{
						item.IsSelected = false;
						item.Color = Color.Transparent;
					}

					item.SelectionChanged?.Invoke(this, new EventArgs());
				}
			};

			#pragma warning disable XF0001

			SelectableItemsList.ItemTapped += (sender, args) =>
				{
					XFSelectableListItem item = (XFSelectableListItem)args.Item;

					var selectedIndex = SelectableItemsSource.IndexOf(item);
					item.IsSelected = !item.IsSelected;

					if (item.IsSelected)
					{
						item.Color = SelectedItemColor.MultiplyAlpha(0.666);
						_selectedItems.Add(item.Text);
					}
					else
					{
						item.Color = Color.Transparent;
						_selectedItems.Remove(item.Text);
					}

					item.SelectionChanged?.Invoke(this, new EventArgs());

					// Clearing the ListView's own selection leaves the item's Color as the only
					// selection marker.
					var lv = (ListView)sender;
					lv.SelectedItem = null;
				};

			#pragma warning restore XF0001

			AcceptButton.Clicked += (sender, args) =>
			{
				// The working list becomes the committed one, and OnAppeared later builds a new
				// working list, so later taps don't change the list that was returned.
				_lastSelectedItems = _selectedItems;

				OnResult?.Invoke(this, new OnPopupResultEventArgs<IList<string>>
				{
					Result = _selectedItems
				});

				Dismiss();
			};
		}

		public string PopupTitle
		{
			get { return TitleLabel.Text; }
			set { TitleLabel.Text = value; }
		}

		public bool isBlocking { get; set; }

		private IList<string> _selectedItems;
		private IList<string> _lastSelectedItems;

		/// <summary>
		/// Set SelectedItems to previous-selected items when pop-up is called again.
		/// </summary>
		public IList<string> SelectedItems
		{
			get
			{
				return _lastSelectedItems;
			}
			set
			{
				// Only texts found in SelectableItemsSource are kept. Color is not set here, so
				// rows repaint the next time OnAppeared is invoked.
				_lastSelectedItems = new List<string>();

				if (value != null && value.Count > 0)
				{
					foreach (XFSelectableListItem item in SelectableItemsSource)
					{
						if (value.Contains(item.Text))
						{
							item.IsSelected = true;
							_lastSelectedItems.Add(item.Text);
						}
						else
							item.IsSelected = false;
					}
				}
				else
				{
					foreach (XFSelectableListItem item in SelectableItemsSource)
						item.IsSelected = false;
				}
			}
		}

		public int Priority { get; }

		public Color SelectedItemColor { get; set; }

		public EventHandler OnAppeared { get; set; }

		public EventHandler OnDismiss { get; set; }

		public EventHandler<OnPopupResultEventArgs<IList<string>>> OnResult { get; set; }

		public ObservableCollection<XFSelectableListItem> SelectableItemsSource
		{
			get { return (ObservableCollection<XFSelectableListItem>)SelectableItemsList.ItemsSource; }
			set { SelectableItemsList.ItemsSource = value; }
		}

		/// <summary>
		/// Only raises OnDismiss, and nothing here removes the page itself.
		/// </summary>
		public void Dismiss()
		{
			if (OnDismiss != null)
				OnDismiss(this, EventArgs.Empty);
		}

		public string UUID { get; set; } = "";

		View IPopup.Content
		{
			get
			{
				return Content;
			}
		}
	}
}
