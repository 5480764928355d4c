/*
 * Wraps a nullable date picker as a tagged form field whose value is a yyyy-MM-dd
 * invariant-culture string, or null when no date is chosen. The constructor forwards the picker's
 * DateSelected event as OnValueChanged with the previous and new strings. It also keeps the title
 * row shown only while a date is set.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Valsaria.UI.Forms;

namespace Prometheus.UI.Forms
{
    public partial class XFTaggedDatePicker : StackLayout, ITaggedField
    {
        /// <summary>
        /// EditIsEnabled and IsRequired both set the required marker to their conjunction, so they
        /// may be set in either order.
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
        
        public Color TextColor
        {
            get => DatePickerView.TextColor;
            set => DatePickerView.TextColor = value;
        }

        public string Tag { get; set; }
        public FieldType Type { get; set; }

        /// <summary>
        /// The setter accepts only yyyy-MM-dd text, since ParseExact throws FormatException on
        /// anything else; null clears the date.
        /// </summary>
        public string Value
        {
            get
            {
                if (DatePickerView.NullableDate != null) return ((DateTime)DatePickerView.NullableDate).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                
                return null;
            }
            set
            {
                if (value != null)
                    DatePickerView.NullableDate = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                else
                    DatePickerView.NullableDate = null;
                
                DatePickerView.UpdateDate();
                UpdateVisibility();
            }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        /// <summary>
        /// Holds the last string reported by DateSelected. It starts as null, so the first event
        /// reports OldValue as null.
        /// </summary>
        string _lastValue = null;

        /// <summary>
        /// Shows the title row only when a date is set, whatever the title text is.
        /// </summary>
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

        public XFTaggedDatePicker()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                DatePickerView.Margin = new Thickness(0);
            }
            DatePickerView.DateSelected += (sender, args) =>
            {
                OnValueChanged?.Invoke(this, new OnValueChangedEventArgs()
                {
                    OldValue = _lastValue,
                    NewValue = Value
                });
                _lastValue = Value;
                UpdateVisibility();
            };
            
            DatePickerView.UpdateDate();
            UpdateVisibility();
        }
        
        public string Format
        {
            get => DatePickerView.Format;
            set => DatePickerView.Format = value;
        }

        public DateTime MinimumDate
        {
            get => DatePickerView.MinimumDate;
            set => DatePickerView.MinimumDate = value;
        }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                DatePickerView.PlaceHolder = value;

                // Unlike UpdateVisibility, this also hides the title row when the title is blank.
                // A later date selection reapplies the date-only rule.
                TitleContainer.IsVisible = !String.IsNullOrWhiteSpace(value) && !String.IsNullOrWhiteSpace(Value);
                DatePickerView.UpdateDate();
            }
        }
    }
}
