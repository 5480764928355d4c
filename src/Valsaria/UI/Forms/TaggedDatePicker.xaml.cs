/*
 * Wraps a date picker as a tagged form field whose Value is the selected date as an invariant
 * "yyyy-MM-dd" string. Each DateSelected raises OnValueChanged with the previously reported value
 * and the new one. The new value then becomes the baseline for the next change.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public partial class TaggedDatePicker : StackLayout, ITaggedField
    {
		public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

		private bool _isRequired;

		public bool IsRequired { get { return _isRequired; } set { _isRequired = value; RequiredLabelView.IsVisible = value; } }

		public Color TextColor { get { return DatePickerView.TextColor; } set { DatePickerView.TextColor = value; } }

		private string _lastValue;
        public string Tag { get; set; }
        public FieldType Type { get; set; }
        /// <summary>
        /// The setter accepts only the exact "yyyy-MM-dd" form, or ParseExact throws
        /// FormatException. Null selects the current date and time.
        /// </summary>
        public string Value {
            get { return DatePickerView.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
            set {
				if (value != null)
				{
					DatePickerView.Date = DateTime.ParseExact(
						s: value,
						formats: new[] { "yyyy-MM-dd" },
						provider: CultureInfo.InvariantCulture,
						style: DateTimeStyles.None
					);
				}
				else
				{
					DatePickerView.Date = DateTime.Now;
				}
            }
        }
		public String Format { get { return DatePickerView.Format; } set { DatePickerView.Format = value; } }
		public DateTime MinimumDate { get { return DatePickerView.MinimumDate; } set { DatePickerView.MinimumDate = value; } }
		public DateTime Date { get { return DatePickerView.Date; } set { DatePickerView.Date = value; } }

		/// <summary>
		/// A blank title hides the whole title container, not just the label text.
		/// </summary>
		public string Title { get { return TitleLabelView.Text; } set { TitleLabelView.Text = value; TitleContainer.IsVisible = !String.IsNullOrWhiteSpace(value); } }		

		public TaggedDatePicker()
		{
			// Seeds the baseline with today's date, so the first selection reports a non-null
			// OldValue.
			_lastValue = DateTime.Now.ToString("yyyy-MM-dd");
			InitializeComponent();
			this.DatePickerView.DateSelected += (sender, args) =>
			{
				OnValueChanged?.Invoke(this, new OnValueChangedEventArgs() { OldValue = _lastValue, NewValue = this.Value });
				_lastValue = this.Value;
			};
		}
	}
}
