/*
 * Wraps a single-line entry as a tagged form field with a floating title row, a required marker
 * and a separator. Its Value is the entry text and is never null. The title row appears only while
 * the entry holds non-whitespace text. Each text change restores the original background, raises
 * OnValueChanged with the previous and current text, and rechecks the title row. Focus calls and
 * focus events are passed through to the inner entry.
 */
using System;
using Xamarin.Forms;
using Valsaria.UI.Forms;

namespace Prometheus.UI.Forms
{
    public partial class XFTaggedEntry : StackLayout, ITaggedField
    {
        /// <summary>
        /// Captured in the constructor after the layout is built. TextChanged resets the entry to
        /// this color, so a color set by SetBgColor lasts only until the next edit.
        /// </summary>
        readonly Color _defaultBackground;

        public Color TextColor
        {
            get => EntryView.TextColor;
            set => EntryView.TextColor = value;
        }
        
        public Color PlaceholderColor
        {
            get => EntryView.PlaceholderColor;
            set
            {
                TitleLabelView.TextColor = value;
                EntryView.PlaceholderColor = value;
            }
        }

        public void SetBgColor(Color color)
        {
            EntryView.BackgroundColor = color;
        }
        
        public double FontSize
        {
            get => EntryView.FontSize;
            set => EntryView.FontSize = value;
        }

        /// <summary>
        /// Disabling hides the separator and the required marker. Re-enabling shows the marker
        /// again only if the field is required.
        /// </summary>
        public bool EditIsEnabled
        {
            get => base.IsEnabled;
            set
            {
                base.IsEnabled = value;
                Separator.IsVisible = value;
                RequiredLabelView.IsVisible = value && IsRequired;
            }
        }

        bool _isRequired;
        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;
                RequiredLabelView.IsVisible = value && EditIsEnabled;
            }
        }
        
        public Keyboard KeyboardType
        {
            get => EntryView.Keyboard;
            set => EntryView.Keyboard = value;
        }

        public bool IsPassword
        {
            get => EntryView.IsPassword;
            set => EntryView.IsPassword = value;
        }

        public string Tag { get; set; }

        public FieldType Type { get; set; }

        public string Value
        {
            get => EntryView.Text != null ? EntryView.Text : "";
            set
            {
                EntryView.Text = value;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Also overwrites the placeholder, so set Placeholder after Title to keep a different one.
        /// </summary>
        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                EntryView.Placeholder = value;

                TitleContainer.IsVisible = !String.IsNullOrWhiteSpace(value) && !String.IsNullOrWhiteSpace(Value);
            }
        }

        public string Placeholder
        {
            get => EntryView.Placeholder;
            set => EntryView.Placeholder = value;
        }

        public bool Focus()
        {
            return EntryView.Focus();
        }

        public event EventHandler<FocusEventArgs> Focused
        {
            add => EntryView.Focused += value;
            remove => EntryView.Focused -= value;
        }

        public event EventHandler<FocusEventArgs> Unfocused
        {
            add => EntryView.Unfocused += value;
            remove => EntryView.Unfocused -= value;
        }

        public void Unfocus()
        {
            EntryView.Unfocus();
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        /// <summary>
        /// Starts empty like the Value getter, so the first change reports OldValue as an empty
        /// string.
        /// </summary>
        string _lastValue = "";

        void UpdateVisibility()
        {
            if (String.IsNullOrWhiteSpace(Value))
            {
                TitleContainer.IsVisible = false;
            }
            else
            {
                TitleContainer.IsVisible = true;
            }
        }

        public XFTaggedEntry()
        {
            InitializeComponent();

            _defaultBackground = EntryView.BackgroundColor;

            // Fields start out required, and the marker shows because the layout is enabled by
            // default.
            IsRequired = true;
            if (Device.RuntimePlatform == Device.iOS)
            {
                TitleContainer.Margin = new Thickness(0, 0, 0, 10);
                EntryView.Margin = new Thickness(0, 0, 0, 10);
            }
            EntryView.TextChanged += (sender, args) =>
            {
                EntryView.BackgroundColor = _defaultBackground;
                OnValueChanged?.Invoke(this, new OnValueChangedEventArgs()
                {
                    OldValue = _lastValue,
                    NewValue = Value
                });
                _lastValue = Value;
                UpdateVisibility();
            };

            // Sets the initial title row state, which is hidden while the entry is empty.
            UpdateVisibility();
        }
    }
}
