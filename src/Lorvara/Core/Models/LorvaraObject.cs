/*
 * Base model for form rows. Each property a cell displays is stored in a private backing property,
 * and its setter raises PropertyChanged with the property's name even when the value is unchanged.
 * Subclasses choose their cell through cellType and may override Value and IsValid. The header,
 * footer and necessary-label rows below opt out of validation by clearing IsNecessary and
 * reporting themselves valid.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Models
{
    /// <summary>
    /// Common state of the built-in form rows. Every change a cell shows raises PropertyChanged.
    /// </summary>
    public abstract class LorvaraObject : ILorvaraListViewItem
    {
        public abstract FormListViewCellType cellType { get; }

        private string _text { get; set; }
        public string Text
        {
            get { return _text; }
            set { _text = value; OnPropertyChanged(nameof(Text)); }
        }

        private string _value { get; set; }
        public virtual string Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        public bool SkipValue { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// Default rule: any non-blank Value is valid, so whitespace alone fails.
        /// </summary>
        public virtual bool IsValid => !string.IsNullOrWhiteSpace(Value);

        /// <summary>
        /// Rows are necessary unless a subclass or caller clears this.
        /// </summary>
        public bool IsNecessary { get; set; } = true;

        /// <summary>
        /// Always false for these rows, so cells that read it keep their arrow hidden.
        /// </summary>
        public bool ShowRightArrow => false;

        private bool _showNecessaryLabel { get; set; }
        public bool ShowNecessaryLabel
        {
            get { return _showNecessaryLabel; }
            set { _showNecessaryLabel = value; OnPropertyChanged(nameof(ShowNecessaryLabel)); }
        }

        /// <summary>
        /// Computed, with no event of its own; listeners get ShowNecessaryLabel's change and must
        /// read this again.
        /// </summary>
        public bool ShowNecessaryLabelAndroid => ShowNecessaryLabel && Device.RuntimePlatform == "Android";

        public string NecessaryLabel { get; set; }

        private bool _isEnabled { get; set; } = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        private bool _isVisible { get; set; } = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        private string _placeholder { get; set; } = "";
        public string PlaceHolder
        {
            get { return _placeholder; }
            set { _placeholder = value; OnPropertyChanged(nameof(PlaceHolder)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Section title row added by ReloadListView. It holds no value and is always valid.
    /// </summary>
    public class LorvaraHeaderObject : LorvaraObject
    {
        public LorvaraHeaderObject() { IsNecessary = false; }
        public override FormListViewCellType cellType => FormListViewCellType.Custom;
        public override bool IsValid => true;
    }

    /// <summary>
    /// Section footer row added by ReloadListView.
    /// </summary>
    public class LorvaraFooterObject : LorvaraObject
    {
        public LorvaraFooterObject() { IsNecessary = false; }
        public override FormListViewCellType cellType => FormListViewCellType.Custom;
        public override bool IsValid => true;
    }

    /// <summary>
    /// Label row inserted under an invalid necessary field on iOS. Its Special type marks it as
    /// that label for ShowHideNecessaryLabel.
    /// </summary>
    public class LorvaraNecessaryObject : LorvaraObject
    {
        public LorvaraNecessaryObject() { IsNecessary = false; }
        public override FormListViewCellType cellType => FormListViewCellType.Special;
        public override bool IsValid => true;
    }
}
