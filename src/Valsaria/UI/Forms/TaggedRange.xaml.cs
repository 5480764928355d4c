/*
 * Provides a two-entry range field for tagged forms, plus CheckResult, a small pass/fail result
 * with an optional message. TaggedRange exposes the start and end entries separately and combined
 * through Value. Every text change in either entry is forwarded as OnValueChanged with the
 * previous and current combined value.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    /// <summary>
    /// Pairs a validity flag with a message; the one-argument constructor leaves Message null.
    /// </summary>
    public class CheckResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
        
        public CheckResult(bool isValid) : this(isValid, null)
        { }


        public CheckResult(bool isValid, string message)
        {
            IsValid = isValid;
            Message = message;
        }
    }
    public partial class TaggedRange : StackLayout, ITaggedField
    {
        #region Private properties

        private bool _isRequired;

        private string _lastValue;

        #endregion

        #region Public properties
        
        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                _isRequired = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        public string Tag { get; set; }

        /// <summary>
        /// Any FieldType can be assigned; nothing in this class reads it.
        /// </summary>
        public FieldType Type { get; set; }

        /// <summary>
        /// The getter joins with '-'. The setter splits on ';' if present, else on '-'. So "3;7" sets the fields, and
        /// reading back gives "3-7". When both fields are blank the getter returns "", not "-".
        /// </summary>
        public string Value
        {
            get
            {
                if (string.IsNullOrWhiteSpace(StartRangeField.Text) && string.IsNullOrWhiteSpace(EndRangeField.Text))
                    return "";
                return string.Format("{0}-{1}", StartRangeField.Text, EndRangeField.Text);
            }
            set
            {
                // "" clears both fields. Otherwise the input must contain exactly one ';', or exactly
                // one '-' when there is no ';'. Anything else throws. A
                // null value throws before the check is reached.
                if (value == "")
                {
                    StartRangeField.Text = "";
                    EndRangeField.Text = "";
                    return;
                }
                // Example: "3-7" splits into two parts and fills both fields, while "-2-5" splits
                // into "", "2" and "5" and throws.
                var values = value.Split(value.IndexOf(';') >= 0 ? ';' : '-');
                if (values.Length == 2)
                {
                    StartRangeField.Text = values[0];
                    EndRangeField.Text = values[1];
                }
                else
                {
                    throw new System.ArgumentException();
                }
            }
        }

        public string StartingValue
        {
            get => StartRangeField.Text;
            set => StartRangeField.Text = value;
        }

        public string EndingValue
        {
            get => EndRangeField.Text;
            set => EndRangeField.Text = value;
        }
        
        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
        
        public string Title {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        /// <summary>
        /// Always reports Transparent and ignores writes, so this field cannot be recolored through
        /// this property.
        /// </summary>
        public Color BackgroundColor
        {
            get => Color.Transparent;
            set { }
        }
        
        #endregion

        #region Constructors

        public TaggedRange()
        {
            _lastValue = "";
            InitializeComponent();
            // New ranges start as required, which also shows the required marker.
            IsRequired = true;

            StartRangeField.TextChanged += _onTextChanged;
            EndRangeField.TextChanged += _onTextChanged;
        }

        #endregion

        /// <summary>
        /// Runs on each text change in either entry. Setting Value to "3;7" from blank fields
        /// raises twice: first Old "" and New "3-", then Old "3-" and New "3-7".
        /// </summary>
        private void _onTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            OnValueChanged?.Invoke(this, new OnValueChangedEventArgs
            {
                OldValue = _lastValue,
                NewValue = Value
            });
            _lastValue = Value;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited IsEnabled.
        /// </summary>
        bool ITaggedField.IsEnabled
        {
            get => base.IsEnabled;
            set => base.IsEnabled = value;
        }
    }
}
