/*
 * Describes a two-part range row whose Value is the two parts joined by a dash. FirstValue and
 * SecondValue hold the state. Value is built from them on read and split into them on write. Each
 * part's setter raises PropertyChanged under its own name. The row is valid, and its Value
 * non-empty, only when both parts have text.
 */
using System;
using System.Linq;
using Lorvara.Core.Cells;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using System.ComponentModel;
namespace Lorvara.Core.Models
{
    public class LorvaraRangeObject : ILorvaraRangeItem
    {
        public FormListViewCellType cellType => FormListViewCellType.RangeCell;

        private string _firstLabelText { get; set; }
        public string FirstLabelText
        {
            get { return _firstLabelText; }
            set
            {
                _firstLabelText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirstLabelText)));
            }
        }

        private string _secondLabelText { get; set; }
        public string SecondLabelText
        {
            get { return _secondLabelText; }
            set
            {
                _secondLabelText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondLabelText)));
            }
        }

        public bool IsNecessary { get; set; } = true;
        /// <summary>
        /// Uses the same test as the Value getter, so IsValid is true exactly when Value is not
        /// empty.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(FirstValue) && !string.IsNullOrWhiteSpace(SecondValue);

        public bool SkipValue { get; set; }

        private bool _showNecessaryLabel { get; set; }

        public bool ShowNecessaryLabel
        {
            get { return _showNecessaryLabel; }
            set
            {
                _showNecessaryLabel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowNecessaryLabel)));
            }
        }

        public bool ShowNecessaryLabelAndroid
        {
            get { return ShowNecessaryLabel && Device.RuntimePlatform == "Android"; }

        }

        public string NecessaryLabel { get; set; }

        public bool ShowRightArrow => false;

        public string Tag { get; set; }

        private string _text { get; set; }
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        public string Value
        {
            get
            {
                // Both parts must be non-blank: "10" and "20" give "10-20", while "10" and "" give
                // "", so a half-filled range reads as empty.
                if (!string.IsNullOrWhiteSpace(FirstValue) && !string.IsNullOrWhiteSpace(SecondValue))
                    return FirstValue + DelimiterChar + SecondValue;
                else
                    return string.Empty;
            }
            set
            {
                // Split runs before the empty check, so value must not be null.
                var values = value.Split(DelimiterChar);

                // "" clears both parts; otherwise exactly one delimiter is required. "10-20" sets both
                // parts, while "-5-10" or "5" throw. Negative numbers therefore cannot round-trip.
                if (value.Length == 0)
                {
                    FirstValue = string.Empty;
                    SecondValue = string.Empty;
                }
                else if (values.Count() == 2)
                {
                    // "10-" also passes the count test and sets FirstValue to "10" and SecondValue
                    // to "", after which Value reads back as "".
                    FirstValue = values[0];
                    SecondValue = values[1];
                }
                else
                {
                    throw new ArgumentException("Trying to set a wrong format value in LorvaraRangeObject.");
                }
            }
        }

        /// <summary>
        /// No PropertyChanged is raised under the name Value; a change to either part notifies only
        /// FirstValue or SecondValue.
        /// </summary>
        private string _firstValue { get; set; }
        public string FirstValue
        {
            get { return _firstValue; }
            set
            {
                // The setter notifies even when the value is unchanged, so each successful Value
                // assignment raises two events, FirstValue then SecondValue.
                _firstValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirstValue)));
            }
        }

        private string _secondValue { get; set; }
        public string SecondValue
        {
            get { return _secondValue; }
            set
            {
                _secondValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondValue)));
            }
        }

        /// <summary>
        /// The dash has no setter and is used by both the Value getter and setter, so the two
        /// always split and join on the same character.
        /// </summary>
        public char DelimiterChar => '-';

        /// <summary>
        /// IsEnabled and IsVisible start true and notify on every change, as in the list-check
        /// object.
        /// </summary>
        private bool _isEnabled { get; set; } = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        private bool _isVisible { get; set; } = true;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        private string _placeholder { get; set; } = "";

        public string PlaceHolder
        {
            get { return _placeholder; }
            set
            {
                _placeholder = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlaceHolder)));
            }
        }

        /// <summary>
        /// Plain property defaulting to Keyboard.Default; setting it raises no change event.
        /// </summary>
        public Keyboard KeyboardType { get; set; } = Keyboard.Default;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
