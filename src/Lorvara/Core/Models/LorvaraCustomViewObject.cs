/*
 * Describes a form row whose content is any Xamarin.Forms view, and hands the row's validity to
 * that view. Only the ShowNecessaryLabel and PlaceHolder setters and UpdateCell raise
 * PropertyChanged. The other properties are plain and notify no one when they are set.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Lorvara.Core.Cells;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Models
{
    public class LorvaraCustomViewObject : ILorvaraCustomViewItem
    {
        /// <summary>
        /// Fixed to Custom, which the form list's template selector maps to CustomViewFormCell.
        /// </summary>
        public FormListViewCellType cellType => FormListViewCellType.Custom;

        public View CustomView { get; set; }

        public bool IsNecessary { get; set; }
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
            // True only when the label is requested and the app runs on Android; it raises no
            // change event of its own.
            get { return ShowNecessaryLabel && Device.RuntimePlatform == "Android"; }

        }

        public string NecessaryLabel { get; set; }

        public bool IsValid
        {
            get
            {
                // Only views implementing ILorvaraValidableView are checked, and only when
                // IsNecessary is set. Any other view always counts as valid.
                if(CustomView is ILorvaraValidableView validable)                
                {
                    // When IsNecessary is false the view is not asked, so an empty optional view
                    // still counts as valid.
                    return !IsNecessary || validable.IsValueValid();
                }                
              
                return true;
            }
        }

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public bool ShowRightArrow => false;

        public string Tag { get; set; }
        public string Text { get; set; }

        public string Value { get; set; }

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

        /// <summary>
        /// Raises PropertyChanged with the name "UpdateCell", which is not a property, so only
        /// listeners that test for that exact name react.
        /// </summary>
        public void UpdateCell()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateCell)));
        }
    }
}
