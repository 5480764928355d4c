/*
 * Boolean field backed by a Switch that exposes its state as the string "1" or "0". Each toggle
 * raises OnValueChanged with the previous and current strings, tracked in _lastValue. Because
 * Value is never blank, a required switch always passes FormPopup.CheckField, whether it is on or
 * off.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public partial class TaggedSwitch : StackLayout, ITaggedField
    {
        private bool _isRequired = false;

        /// <summary>
        /// Starts at "0", the string for an untoggled switch, so the first toggle reports OldValue
        /// "0".
        /// </summary>
        private string _lastValue;

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        public bool IsEnabled
        {
            get => Switch.IsEnabled;
            set => Switch.IsEnabled = value;
        }

        public string? Tag { get; set; }

        public FieldType Type { get; set; }

        /// <summary>
        /// Only the exact string "1" turns the switch on. Null, "true" or any other text turns it
        /// off.
        /// </summary>
        public string? Value
        {
            get => Switch.IsToggled ? "1" : "0";
            set => Switch.IsToggled = value == "1";
        }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        public FontAttributes FontAttributes
        {
            get => TitleLabelView.FontAttributes;
            set => TitleLabelView.FontAttributes = value;
        }

        public double FontSize
        {
            get => TitleLabelView.FontSize;
            set => TitleLabelView.FontSize = value;
        }

        /// <summary>
        /// Hides the base property. Reads always return Transparent and writes are ignored.
        /// </summary>
        public Color BackgroundColor
        {
            get => Color.Transparent;
            set { }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        public TaggedSwitch()
        {
            _lastValue = "0";
            InitializeComponent();
            IsRequired = true;
            Switch.Toggled += (sender, args) =>
            {
                OnValueChanged?.Invoke(this, new OnValueChangedEventArgs()
                {
                    OldValue = _lastValue,
                    NewValue = Value
                });
                // Updated after the event so handlers still see the old value in OldValue.
                _lastValue = Value;
            };
        }
    }
}
