/*
 * Date field that shows either a grey italic placeholder or the chosen text in the same TextSpace
 * label. Tapping calls the ShowCalendar handler while the field is enabled, and that handler is
 * expected to write the result back through Date or Value. Value tells real text from placeholder
 * by comparing it with the current Placeholder. It reports FieldType.Text, so FormPopup validates
 * it like a text field.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
	public partial class TaggedCalendarPicker : StackLayout, ITaggedField, Lorvara.Core.Models.Interfaces.ILorvaraValidableView
	{
		private bool _isRequired = false;
		/// <summary>
		/// Holds the first non-blank placeholder ever assigned, and clearing Value restores it.
		/// </summary>
		private string? _initialPlaceholder;
		private string? _placeholder;

		public TaggedCalendarPicker()
		{
			InitializeComponent();

			var gesture = new TapGestureRecognizer();
			gesture.Tapped += (sender, args) =>
			{
				if (IsEnabled)
					ShowCalendar(this, new System.EventArgs());
			};
			TappableArea.GestureRecognizers.Add(gesture);

			// Falls back to the localized "Select" text when no placeholder was set during
			// InitializeComponent.
			if (string.IsNullOrWhiteSpace(Placeholder))
				Placeholder = Valsaria.Resources.Strings.Get("Select", null);
		}

		public Color TextColor
		{
			get => TextSpace.TextColor;
			set => TextSpace.TextColor = value;
		}

		/// <summary>
		/// Parses the displayed text. When the text cannot be parsed, for example while the
		/// placeholder is shown, it returns default(DateTime) instead of throwing.
		/// </summary>
		public DateTime Date
		{
			get
			{
				try
				{
					return DateTime.Parse(TextSpace.Text);
				}
				catch
				{
					return new DateTime();
				}
			}
			// Stores the date as formatted text, for example a day of 5 becomes "05" followed by
			// the month name and the year.
			set => Value = value.ToString("dd MMMM yyyy");
		}


		public EventHandler? ShowCalendar { get; set; }

		/// <summary>
		/// This property hides the base one, so the background tint only changes when it is set
		/// through this type.
		/// </summary>
		public bool IsEnabled
		{
			get => base.IsEnabled;
			set
			{
				base.IsEnabled = value;
				if (value == true)
					TappableArea.BackgroundColor = Color.White;
				else TappableArea.BackgroundColor = Color.FromHex("#f9f9f9");
			}
		}


		public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

		public bool IsRequired
		{
			get => _isRequired;
			set
			{
				_isRequired = value;
				RequiredLabelView.IsVisible = value;
			}
		}

		
		
		public string? Tag { get; set; }

		public string? Title
		{
			get => TitleLabelView.Text;
			set
			{
				TitleLabelView.Text = value;
				TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
			}
		}

		public FieldType Type => FieldType.Text;

		/// <summary>
		/// Returns an empty string both for blank text and for text equal to the placeholder.
		/// </summary>
		public string? Value
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(TextSpace.Text))
				{
					if (TextSpace.Text != Placeholder)
						return TextSpace.Text;

					return "";
				}                    

				return "";
			}
			set
			{
				// The old value is read before any change so the event can report both values. The
				// event fires on every assignment, even when the value is unchanged.
				var oldValue = Value;
				if (!string.IsNullOrWhiteSpace(value))
				{
					// Setting the placeholder to blank clears the label first, and the lines after
					// it then restyle the label as real content.
					Placeholder = "";
					TextSpace.FontSize = 16;
					TextSpace.Text = value;
					TextSpace.TextColor = Color.Black;
					TextSpace.FontAttributes = new FontAttributes();
				}
				else
				{
					Placeholder = _initialPlaceholder;
				}
				OnValueChanged?.Invoke(this, new OnValueChangedEventArgs() { OldValue = oldValue, NewValue = Value });
			}
		}

		public string? Placeholder {
			get => _placeholder;
			set
			{
                _placeholder = value;
				TextSpace.Text = value;
				TextSpace.TextColor = Color.Silver;

				TextSpace.FontAttributes = FontAttributes.Italic;

                // Only the first non-blank placeholder is kept, so the blank placeholder set by
                // Value does not overwrite it.
                if (string.IsNullOrWhiteSpace(_initialPlaceholder))
                    _initialPlaceholder = _placeholder;
			}
		}

		public DateTime? SelectedDate { get; set; }

        /// <summary>
        /// Depends only on SelectedDate, which setting Date or Value does not update.
        /// </summary>
        public bool IsValueValid()
        {
			return SelectedDate.HasValue;
        }
    }
}
