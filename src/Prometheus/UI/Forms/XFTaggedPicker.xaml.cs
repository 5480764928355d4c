/*
 * Wraps a single-choice picker whose value is the text of the selected item, and raises
 * OnValueChanged when the selection differs from the last recorded one. Detection runs through
 * _onValueChanged. On iOS it is triggered when the picker loses focus, and on other platforms on
 * every index change. Each reported change stores the prior text in PreviousValue, which
 * UndoLastModified restores. IsEnabled, BackgroundColor and TextColor act on the inner picker
 * only.
 */
using System;


using Lorvara.Core.Models.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Valsaria.Resources;
using Valsaria.UI.Forms;

namespace Prometheus.UI.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XFTaggedPicker : StackLayout, ITaggedField, IUndoableField
    {
        /// <summary>
        /// Picker background captured after the XAML loads. Every reported change resets the
        /// background to it, which clears any colour set through BackgroundColor in the meantime.
        /// </summary>
        readonly Color _defaultBackground;

        bool       _isRequired;
        string     _lastValue;

        public XFTaggedPicker()
        {
            InitializeComponent();
            _defaultBackground = BackgroundColor;

            IsRequired = true;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the change is evaluated when the picker is dismissed, not on each index
                // change.
                PickerView.Unfocused += (sender, args) => { _onValueChanged(); };
                PickerView.Margin    =  new Thickness(0);
            }
            else
            {
                PickerView.SelectedIndexChanged += (sender, args) => { _onValueChanged(); };
            }

            UpdateVisibility();
        }

        private void _onValueChanged()
        {
            // Comparing against _lastValue suppresses repeat notifications, e.g. when an iOS
            // picker closes without a new choice.
            if (Value != _lastValue)
            {
                BackgroundColor = _defaultBackground;
                OnValueChanged?.Invoke(this, new OnValueChangedEventArgs{OldValue = _lastValue, NewValue = Value});

                PreviousValue = _lastValue;
                _lastValue = Value;
            }

            UpdateVisibility();
        }

        public void UndoLastModified()
        {
            // Both fields are set before Value, so the index change that Value triggers matches
            // _lastValue and raises no event. PreviousValue itself is kept, so repeated undos
            // restore the same text. With no recorded change this throws.
            if (PreviousValue != null)
            {
                _lastValue = PreviousValue;
                Value = PreviousValue;
            }
            else
            {
                throw new NullReferenceException();
            }
        }

        //***INPUT***
        private void UpdateVisibility()
        {
        }



        //***GETTER AND SETTERS***

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled         = value;

                PickerView.IsEnabled = value;
            }
        }

        public bool EditIsEnabled
        {
            get => IsEnabled;
            set
            {
                IsEnabled                   = value;
                Separator.IsVisible         = value;
                RequiredLabelView.IsVisible = value && IsRequired;
            }
        }

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired                 = value;
                RequiredLabelView.IsVisible = value && EditIsEnabled;
            }
        }

        public Color TextColor
        {
            get => PickerView.TextColor;
            set => PickerView.TextColor = value;
        }

        public string Tag { get; set; }

        public FieldType Type { get; set; }

        public string PreviousValue { get; private set; }

        public string Value
        {
            get
            {
                // An index of -1 (no selection) or one out of range reads as empty text.
                return PickerView.SelectedIndex >= 0 && PickerView.SelectedIndex < Items.Count
                           ? Items[PickerView.SelectedIndex]
                           : "";
            }
            set
            {
                // The first assignment seeds _lastValue, so an initial value is not reported as a
                // change.
                if (_lastValue == null)
                    _lastValue = value;

                if (value == null)
                {
                    PickerView.SelectedItem = null;
                }
                else
                {
                    // There is no break, so with duplicate items the last match wins, e.g. items
                    // A, B, A and value A select index 2. A value not in Items leaves the
                    // selection unchanged.
                    for (var i = 0; i < Items.Count; i++)
                    {
                        if (Items[i] == value)
                        {
                            PickerView.SelectedIndex = i;
                        }
                    }
                }

                UpdateVisibility();
            }
        }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                PickerView.Placeholder    = "";
            }
        }

        public string Placeholder
        {
            get => PickerView.Title;
            set => PickerView.Title = value;
        }

        public Color BackgroundColor
        {
            get => PickerView.BackgroundColor;
            set => PickerView.BackgroundColor = value;
        }

        public System.Collections.Generic.IList<string> Items
        {
            get => PickerView.Items;
            set
            {
                PickerView.Items.Clear();
                foreach (var item in value)
                {
                    PickerView.Items.Add(item);
                }
            }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        /// <summary>
        /// Forwards subscriptions straight to the inner picker, bypassing the _lastValue
        /// comparison.
        /// </summary>
        public event EventHandler SelectedIndexChanged
        {
            add => PickerView.SelectedIndexChanged += value;
            remove => PickerView.SelectedIndexChanged -= value;
        }
    }
}
