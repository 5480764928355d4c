/*
 * Multiple-choice popup that keeps two lists of item texts: the working ticks and the last
 * accepted result. Each time the popup appears, the working list is rebuilt from the accepted one.
 * Taps toggle rows in the working list. The accept button makes it the accepted list, raises
 * OnResult with it and calls Dismiss. SelectableItemsSource must be set before SelectedItems is
 * set or the popup appears, because both walk its rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Pages;

namespace Valsaria.UI.Forms.Core
{
    /// <summary>
    /// Multiple choice popup of TaggedMultiPicker, with the API of the app's XFMultiPickerPopup.
    /// Ticks become the result only when the accept button is pressed.
    /// </summary>
    public partial class TaggedMultiPickerPopup : ContentPage, IPopupForResult<IList<string>>, IPopup
    {
        public bool SkipPopUpShowingRestrictions { get; set; }

        public TaggedMultiPickerPopup()
        {
            InitializeComponent();

            AcceptButton.Text = Strings.Get("Confirm");

            _lastSelectedItems = new List<string>();

            // OnAppeared is raised by whoever shows the popup; ticks that were changed but never
            // accepted are dropped here.
            OnAppeared += (sender, args) =>
            {
                // Selection is rebuilt from the last accepted choice on every appearance.
                _selectedItems = new List<string>();

                foreach (var item in SelectableItemsSource)
                {
                    item.IsSelected = _lastSelectedItems.Contains(item.Text);
                    if (item.IsSelected)
                    {
                        _selectedItems.Add(item.Text);
                    }
                    // Ticked rows get SelectedItemColor at about two thirds of its alpha, and
                    // other rows are transparent.
                    item.Color = item.IsSelected ? SelectedItemColor.MultiplyAlpha(0.666) : Color.Transparent;
                }
            };

            SelectableItemsList.ItemTapped += (sender, args) =>
            {
                var item = (SelectableListItem)args.Item;
                // The toggle and the Add or Remove below keep _selectedItems matching the ticked
                // rows; with duplicate texts, Remove drops only the first copy.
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

                ((ListView)sender).SelectedItem = null;
            };

            AcceptButton.Clicked += (sender, args) =>
            {
                // From here the accepted list and the working list are the same object, which is
                // also handed to OnResult. The next appearance gives the working list a new
                // object, so later taps no longer change the accepted one.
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
        /// The previously accepted items, restored when the popup is shown again. Texts that match
        /// no row are dropped.
        /// </summary>
        public IList<string> SelectedItems
        {
            get
            {
                return _lastSelectedItems;
            }
            set
            {
                _lastSelectedItems = new List<string>();

                foreach (var item in SelectableItemsSource)
                {
                    // A null value unticks every row, and only texts that match a row are kept.
                    // Row colours are not changed here; they follow on the next appearance.
                    item.IsSelected = value != null && value.Contains(item.Text);
                    if (item.IsSelected)
                    {
                        _lastSelectedItems.Add(item.Text);
                    }
                }
            }
        }

        public int Priority { get; }

        public Color SelectedItemColor { get; set; }

        public EventHandler OnAppeared { get; set; }

        public EventHandler OnDismiss { get; set; }

        public EventHandler<OnPopupResultEventArgs<IList<string>>> OnResult { get; set; }

        public ObservableCollection<SelectableListItem> SelectableItemsSource
        {
            get { return (ObservableCollection<SelectableListItem>)SelectableItemsList.ItemsSource; }
            set { SelectableItemsList.ItemsSource = value; }
        }

        /// <summary>
        /// Only raises OnDismiss; taking the popup off screen is left to its handler.
        /// </summary>
        public void Dismiss()
        {
            OnDismiss?.Invoke(this, EventArgs.Empty);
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
