/*
 * Wraps a picker as a tagged, undoable form field whose Value is the text of the selected item.
 * Changes are committed on focus loss on iOS and on each index change on other platforms.
 * _onValueChanged compares against _lastValue, raises OnValueChanged and moves the old value into
 * PreviousValue, which UndoLastModified restores.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace Valsaria.UI.Forms
{
	public partial class TaggedPicker : StackLayout, ITaggedField, IUndoableField
    {
		public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

		private readonly Color _defaultBackground;
		private bool _isEnabled;
		private bool _isRequired;
		private string _lastValue;

		public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; PickerView.IsEnabled = value; } }
		public bool IsRequired { get { return _isRequired; } set { _isRequired = value; RequiredLabelView.IsVisible = value;  } }

		public Color TextColor { get { return PickerView.TextColor; } set { PickerView.TextColor = value; } }
        public string Tag { get; set; }
        public FieldType Type { get; set; }
        public string PreviousValue { get; private set; }
        public string Value {
            get {
				// No selection (index -1), or an index past the items, reads as an empty string.
				if (PickerView.SelectedIndex >= 0 && PickerView.SelectedIndex < this.Items.Count)
				{
					return this.Items[PickerView.SelectedIndex];
				}
				return "";
            }
            set {
				// Only the first assignment becomes the baseline; after that, change detection
				// updates _lastValue.
				if (_lastValue == null)
				{
					_lastValue = value;
				}
                // Text with no matching item leaves the selection unchanged; with duplicate items,
                // the last match wins.
                for (int i = 0; i < Items.Count; i++)
                {
                    if(this.Items[i] == value)
                    {
                        PickerView.SelectedIndex = i;
                    }
                }
            }
        }

		public string Title { get { return TitleLabelView.Text; } set { TitleLabelView.Text = value; TitleContainer.IsVisible = !String.IsNullOrWhiteSpace(value); } }
        public string Placeholder { get { return PickerView.Title; } set { PickerView.Title = value; } }

		public Color BackgroundColor { get { return this.PickerView.BackgroundColor; } set { this.PickerView.BackgroundColor = value; } }

		public IList<string> Items { get { return this.PickerView.Items; } set { this.PickerView.Items.Clear(); foreach (var item in value) { this.PickerView.Items.Add(item); } } }

        public event EventHandler SelectedIndexChanged { add { this.PickerView.SelectedIndexChanged += value; }remove { this.PickerView.SelectedIndexChanged -= value; } }

		public TaggedPicker()
		{
			InitializeComponent ();
			// Reads the inner picker's color, because BackgroundColor is redirected to PickerView.
			_defaultBackground = this.BackgroundColor;
            IsRequired = true;
			if (Device.OS == TargetPlatform.iOS)
			{
				PickerView.Unfocused += (sender, args) => _onValueChanged();
			}
			else
			{
				PickerView.SelectedIndexChanged += (sender, args) => _onValueChanged();
			}
 		}

		private void _onValueChanged()
		{
			// If Value was never assigned, _lastValue is null, and the first commit reports a null
			// OldValue.
			if (Value != _lastValue)
			{
				BackgroundColor = _defaultBackground;
				OnValueChanged?.Invoke(this, new OnValueChangedEventArgs() { OldValue = _lastValue, NewValue = Value });
				PreviousValue = _lastValue;
				_lastValue = Value;
			}
		}

		public void UndoLastModified()
		{
			// With no committed change there is nothing to restore, and NullReferenceException is
			// thrown. _lastValue is reset before the selection changes, so the next change check
			// sees no difference and PreviousValue is kept. A second undo therefore restores the
			// same value.
			if (PreviousValue != null)
			{
				_lastValue = PreviousValue;
				Value = PreviousValue;
				return;
			}
			throw new NullReferenceException();
		}
    }
}
