/*
 * Single-line text field that wraps an Entry with a title and a required marker, and forwards
 * focus, keyboard, password and placeholder settings to it. The background captured at
 * construction lets SetBgColor apply a temporary color that is reset on the next keystroke. Each
 * text change raises OnValueChanged with the previous and current text, tracked in _lastValue.
 * Fields are required by default.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public partial class TaggedEntry : StackLayout, ITaggedField
    {
        /// <summary>
        /// Read after InitializeComponent, so it reflects the Entry's background as set up by the
        /// markup.
        /// </summary>
        private readonly Color _defaultBackground;

        private bool _isRequired = false;

        private string _lastValue;

        /// <summary>
        /// The color lasts only until the text next changes, when the constructor's handler
        /// restores _defaultBackground.
        /// </summary>
        public void SetBgColor(Color color)
        {
            EntryView.BackgroundColor = color;
        }        

        public double FontSize
        {
            get => EntryView.FontSize;
            set => EntryView.FontSize = value;
        }

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        public Keyboard KeyboardType
        {
            get => EntryView.Keyboard;
            set => this.EntryView.Keyboard = value;
        }

        public bool IsPassword
        {
            get => EntryView.IsPassword;
            set => EntryView.IsPassword = value;
        }

        public string? Tag { get; set; }

        public FieldType Type { get; set; }

        public string? Value
        {
            get => EntryView.Text ?? "";
            set => EntryView.Text = value;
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

        public string? Placeholder
        {
            get => EntryView.Placeholder;
            set => EntryView.Placeholder = value;
        }

        /// <summary>
        /// Focus and Unfocus act on the inner Entry rather than on the layout itself.
        /// </summary>
        public bool Focus()
        {
            return EntryView.Focus();
        }

        /// <summary>
        /// Subscriptions are attached directly to the inner Entry, so handlers receive the Entry as
        /// the sender.
        /// </summary>
        public event EventHandler<FocusEventArgs> Focused
        {
            add
            {
                EntryView.Focused += value;
            }
            remove
            {
                EntryView.Focused -= value;
            }
        }

        public event EventHandler<FocusEventArgs> Unfocused
        {
            add
            {
                EntryView.Unfocused += value;
            }
            remove
            {
                EntryView.Unfocused -= value;
            }
        }

        public void Unfocus()
        {
            EntryView.Unfocus();
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        public TaggedEntry()
        {
            _lastValue = "";
            InitializeComponent();
            _defaultBackground = EntryView.BackgroundColor;
            IsRequired = true;
            EntryView.TextChanged += (sender, args) =>
            {
                // Any edit clears a color applied through SetBgColor.
                EntryView.BackgroundColor = _defaultBackground;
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
