/*
 * Describes a choice row whose options are picked on LorvaraOptionSelectPage. Because cellType is
 * settable, one class serves both single and multiple choice. Value is written by that page after
 * each pick and alone decides IsValid. The setters of Options, Value, IsEnabled, IsVisible,
 * PlaceHolder and ShowNecessaryLabel raise PropertyChanged so that bound cells refresh.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Lorvara.Core.Cells;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Models
{
    public class LorvaraListCheckObject : ILorvaraListCheckItem
    {
        public FormListViewCellType cellType { get; set; }

        /// <summary>
        /// Required by default, unlike LorvaraCustomViewObject, whose IsNecessary starts false.
        /// </summary>
        public bool IsNecessary { get; set; } = true;

        public char DelimiterChar => ',';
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

        public bool Loaded { get; set; }

        /// <summary>
        /// Validity looks only at Value: null, "" or whitespace is invalid, whatever
        /// SelectedOptions holds.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Value);

        private IList<ILorvaraListCheckChildren> _options { get; set; }

        public IList<ILorvaraListCheckChildren> Options
        {
            get { return _options; }
            set
            {
                _options = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Options)));
            }
        }

        /// <summary>
        /// Plain property with no change event. LorvaraOptionSelectPage fills it from the options
        /// whose IsSelected is true when it is still null, and then adds and removes entries in
        /// place.
        /// </summary>
        public IList<ILorvaraListCheckChildren> SelectedOptions { get; set; }

        public bool ShowRightArrow
        {
            get
            {
                if (Options == null)
                {
                    return false;
                }
                // Counts the options by enumerating them. The arrow shows only when at least one
                // option exists and the row is enabled, so a null or empty list or a disabled row
                // hides it.
                IEnumerator<ILorvaraListCheckChildren> enu = Options.GetEnumerator();
                int i = 0;
                while (enu.MoveNext())
                {
                    i++;
                }

                return i > 0 && IsEnabled;
            }
        }

        public string Tag { get; set; }
        public string Text { get; set; }

        private string _value {get;set;}

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        /// <summary>
        /// IsEnabled and IsVisible start true, so a new row is shown and editable until told
        /// otherwise.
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

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
