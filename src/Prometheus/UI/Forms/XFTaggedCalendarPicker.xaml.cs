/*
 * Shows a date as text in a tappable field and leaves opening any calendar to its owner, which
 * supplies the ShowCalendar handler and writes the chosen date back through Date or Value. The
 * label TextSpace shows both the placeholder and the value. Placeholder writes grey italic text
 * into it, and Value writes black upright text after blanking the placeholder. The Value getter
 * tells the two apart by comparing the label with the current placeholder.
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
    public partial class XFTaggedCalendarPicker : StackLayout, ITaggedField, ILorvaraValidableView
    {
        private bool _isRequired;

        string _initialPlaceholder;
        string _placeholder;

        public XFTaggedCalendarPicker()
        {
            InitializeComponent();

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The field opens nothing itself, so ShowCalendar must be assigned before an enabled
            // field is tapped. Taps on a disabled field are ignored.
            tapGestureRecognizer.Tapped += (sender, args) =>{
                                               if (IsEnabled)
                                               {
                                                   this.ShowCalendar(this, new EventArgs());
                                               }
                                           };
            TappableArea.GestureRecognizers.Add(tapGestureRecognizer);


            // Applied only when no placeholder exists yet, so this text also becomes the one
            // restored when Value is cleared.
            if (string.IsNullOrWhiteSpace(Placeholder))
                Placeholder = Strings.Get("Select");
        }



        public Color TextColor
        {
            get => TextSpace.TextColor;
            set => TextSpace.TextColor = value;
        }

        public DateTime Date
        {
            // Parses the shown text with the current culture. While only the placeholder is shown,
            // or on any other parse failure, this yields DateTime.MinValue instead of throwing.
            get
            {
                try
                {
                    return DateTime.Parse(TextSpace.Text);
                }
                catch
                {
                    return default(DateTime);
                }
            }
            // Stored as text with a two-digit day, the full month name and a four-digit year, so
            // Date reads it back only when that text parses under the same culture.
            set => Value = value.ToString("dd MMMM yyyy");
        }




        public EventHandler ShowCalendar { get; set; }

        public bool EditIsEnabled
        {
            get => IsEnabled;
            set
            {
                IsEnabled = value;
                Separator.IsVisible = value;
                // The required marker shows only when the field is both editable and required.
                RequiredLabelView.IsVisible = value && IsRequired;
            }
        }

        public event EventHandler<OnValueChangedEventArgs>  OnValueChanged;

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired        = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        public string Tag { get; set; }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text    = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        public FieldType Type => FieldType.Text;

        public string Value
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(TextSpace.Text))
                {
                    return TextSpace.Text == Placeholder ? "" : TextSpace.Text;
                }

                return "";
            }
            set
            {
                var oldValue = Value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The placeholder is blanked first because its setter overwrites the label,
                    // and so the getter does not mistake the new text for a placeholder.
                    Placeholder          = "";
                    TextSpace.FontSize       = 16;
                    TextSpace.Text           = value;
                    TextSpace.TextColor      = Color.Black;
                    TextSpace.FontAttributes = FontAttributes.None;
                }
                else
                {
                    Placeholder = _initialPlaceholder;
                }
                // Raised on every assignment, even when the text is unchanged.
                OnValueChanged?.Invoke(this, new OnValueChangedEventArgs() { OldValue = oldValue, NewValue = Value });
            }
        }

        public string Placeholder
        {
            get => _placeholder;
            set
            {
                _placeholder             = value;
                TextSpace.Text           = value;
                TextSpace.TextColor      = Color.Silver;
                TextSpace.FontAttributes = FontAttributes.Italic;

                // Keeps only the first non-blank placeholder, so the blank one assigned by Value
                // does not overwrite the restore point.
                if (string.IsNullOrWhiteSpace(_initialPlaceholder))
                {
                    _initialPlaceholder = _placeholder;
                }
            }
        }

        public DateTime? SelectedDate { get; set; }
        /// <summary>
        /// Validity depends only on SelectedDate, which is set from outside; the text shown plays
        /// no part.
        /// </summary>
        public bool IsValueValid() => SelectedDate.HasValue;
    }
}
