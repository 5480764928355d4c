/*
 * Multi-line text field that wraps an Editor with a title and a required marker. Each text change
 * raises OnValueChanged with the previous and current text, and _lastValue carries the previous
 * text between changes. Fields are required by default.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public partial class TaggedEditor : StackLayout, ITaggedField
    {
        private bool _isRequired = false;

        /// <summary>
        /// Previous text reported as OldValue. It starts empty to match a null Editor text, which
        /// Value reports as "".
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
            get => Editor.IsEnabled;
            set => Editor.IsEnabled = value;
        }

        public string? Tag { get; set; }

        public FieldType Type { get; set; }

        public string? Value
        {
            get => Editor.Text ?? "";
            set => Editor.Text = value;
        }

        public string? Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        public double FontSize
        {
            get => Editor.FontSize;
            set => Editor.FontSize = value;
        }

        /// <summary>
        /// The getter returns the rendered height, which can differ from the last value requested
        /// through the setter.
        /// </summary>
        public double EditorHeight
        {
            get => Editor.Height;
            set => Editor.HeightRequest = value;
        }

        /// <summary>
        /// Hides the base property. Reads always return Transparent and writes are ignored, so the
        /// container background cannot be changed through this type.
        /// </summary>
        public Color BackgroundColor
        {
            get => Color.Transparent;
            set { }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        public TaggedEditor()
        {
            _lastValue = "";
            InitializeComponent();
            IsRequired = true;
            Editor.TextChanged += (sender, args) =>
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
