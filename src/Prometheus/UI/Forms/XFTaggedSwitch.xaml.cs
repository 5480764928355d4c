/*
 * Presents a titled on/off switch as a text field whose value is "1" when on and "0" otherwise. It
 * raises OnValueChanged from the switch's Toggled event with the previous and new text.
 */
using System;

using Prometheus.Core;


using Xamarin.Forms.Xaml;

using Valsaria.UI.Forms;

namespace Prometheus.UI.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XFTaggedSwitch : Xamarin.Forms.StackLayout, ITaggedField
    {
        private bool   _isRequired;
        private string _lastValue;

        public XFTaggedSwitch()
        {
            // Matches the switch's initial off state, so the first toggle reports "0" as the old
            // value.
            _lastValue = "0";

            InitializeComponent();
            // Takes the first configured main colour for the on state.
            Switch.OnColor    = Configs.MainColors[0];
            IsRequired        = true;

            Switch.Toggled += (sender, args) => {
                                  OnValueChanged?.Invoke(this, new OnValueChangedEventArgs{OldValue = _lastValue, NewValue = Value});
                                  _lastValue = Value;
                              };
        }

        //* GETTERS AND SETTERS *

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired                 = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        /// <summary>
        /// Acts on the inner switch only and leaves the layout itself enabled.
        /// </summary>
        public bool IsEnabled
        {
            get => Switch.IsEnabled;
            set => Switch.IsEnabled = value;
        }

        public string Tag { get; set; }

        public FieldType Type { get; set; }

        public string Value { get => Switch.IsToggled ? "1" : "0";
            // Any text other than "1", including null, turns the switch off.
            set => Switch.IsToggled = value == "1"; }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text      = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        public Xamarin.Forms.FontAttributes FontAttributes
        {
            get => TitleLabelView.FontAttributes;
            set => TitleLabelView.FontAttributes = value;
        }

        public double FontSize
        {
            get => TitleLabelView.FontSize;
            set => TitleLabelView.FontSize = value;
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            // Always reads transparent and ignores assignments, so the layout's background cannot
            // be changed through this property.
            get => Xamarin.Forms.Color.Transparent;
            set { }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
    }
}
