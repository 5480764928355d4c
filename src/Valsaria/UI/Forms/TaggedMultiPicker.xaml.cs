/*
 * Shows a tappable text area for a multi-choice form field whose choices live in a
 * TaggedMultiPickerPopup. The constructor wraps the given strings as selectable items, creates the
 * popup and wires its result, focus and tap handlers. Showing the popup is left to the
 * IPopupManager passed in. Selections are stored as text joined with ", " and shown in TextSpace.
 * A silver italic placeholder stands in while nothing is selected, and each popup result raises
 * OnValueChanged with the previous and new joined text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Resources;
using Valsaria.UI.Forms.Core;
using Valsaria.UI.Pages;

namespace Valsaria.UI.Forms
{
    public partial class TaggedMultiPicker : StackLayout, ITaggedField
    {
        #region Private properties

        /// <summary>
        /// _initialPlaceholder keeps the first non-blank placeholder, so clearing the value can
        /// restore it after the value setters have set the placeholder to "".
        /// </summary>
        private string _initialPlaceholder, _placeholder;

        private bool _isRequired;

        private TaggedMultiPickerPopup _popup;

        /// <summary>
        /// Joined text from the last popup result, used as OldValue in OnValueChanged; starts as
        /// "".
        /// </summary>
        private string _lastValue;
        #endregion

        #region Public properties

        public string Placeholder
        {
            get => _placeholder;
            // Writing a placeholder also replaces the visible text and its style, which is why the
            // value setters assign it before writing their own text.
            set
            {
                this._placeholder = value;
                this.TextSpace.Text = value;
                this.TextSpace.TextColor = Color.Silver;
                this.TextSpace.FontAttributes = FontAttributes.Italic;

                if (string.IsNullOrWhiteSpace(_initialPlaceholder))
                {
                    _initialPlaceholder = _placeholder;
                }
            }
        }

        /// <summary>
        /// Hides the inherited property and colors only TextSpace, not the layout itself.
        /// </summary>
        public Color BackgroundColor
        {
            get => TextSpace.BackgroundColor;
            set => TextSpace.BackgroundColor = value;
        }

        /// <summary>
        /// This hides the inherited IsEnabled and forwards to it. When false, taps and focus do not
        /// open the popup.
        /// </summary>
        public bool IsEnabled { get => base.IsEnabled; set => base.IsEnabled = value; }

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

        public string Title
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
        /// Blank text, or text equal to the placeholder, counts as no value, so Value reads ""
        /// while the placeholder is shown.
        /// </summary>
        private string _textSpaceValue
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(TextSpace.Text) && TextSpace.Text != Placeholder)
                {
                    return TextSpace.Text;
                }
                return "";
            }

            set
            {

                // Assigning "A, B" blanks the placeholder (the initial one is kept) and shows "A,
                // B" in black at size 16. A blank value restores the initial placeholder text and
                // style.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Placeholder = "";
                    TextSpace.FontSize = 16;
                    TextSpace.Text = value;
                    TextSpace.TextColor = Color.Black;
                    TextSpace.FontAttributes = FontAttributes.None;
                }
                else
                {
                    Placeholder = _initialPlaceholder;
                }
            }
        }

        public string Value
        {
            get => _textSpaceValue;
            set
            {

                // Also splits the text on ", " to preselect popup items, so "Red, Blue" selects
                // Red and Blue. A blank value only restores the placeholder and leaves the popup's
                // selection unchanged.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Placeholder = "";
                    _popup.SelectedItems = value.Split(new string[] { ", " }, StringSplitOptions.None);
                    TextSpace.FontSize = 16;
                    TextSpace.Text = value;
                    TextSpace.TextColor = Color.Black;
                    TextSpace.FontAttributes = FontAttributes.None;
                }
                else
                {
                    Placeholder = _initialPlaceholder;
                }
            }
        }

        public IList<string> SelectedItems
        {
            get => _popup.SelectedItems;
            set
            {
                // Null or empty lists are ignored, so this cannot clear a selection. Items are
                // joined as "A, B, " and trimmed to "A, B"; the trim also strips any trailing
                // spaces or commas of the last item.
                if (value != null && value.Count > 0)
                {
                    var print = value.Aggregate("", (current, resultText) => string.Format("{0}{1}, ", current, resultText));

                    _popup.SelectedItems = value;
                    _textSpaceValue = print.TrimEnd(' ', ',');
                }
            }
        }

        public Color SelectedItemColor
        {
            get { return _popup.SelectedItemColor; }
            set { _popup.SelectedItemColor = value; }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// _popup is created here before any handler is attached, and Value, SelectedItems and
        /// SelectedItemColor all dereference it.
        /// </summary>
        public TaggedMultiPicker(IPopupManager controllerPage, IList<string> selectableItems)
        {
            _lastValue = "";
            InitializeComponent();

            var selectableListItems = new System.Collections.ObjectModel.ObservableCollection<SelectableListItem>();

            foreach (var si in selectableItems)
            {
                selectableListItems.Add(new SelectableListItem() { Text = si });
            }

            _popup = new TaggedMultiPickerPopup()
            {
                SelectableItemsSource = selectableListItems 
            };

            _popup.OnResult += (sender, args) =>
            {

                // An empty result joins to "", which restores the placeholder and makes Value "".
                var print = args.Result.Aggregate("", (current, resultText) => string.Format("{0}{1}, ", current, resultText));
                _textSpaceValue = print.TrimEnd(' ', ',');

                if (OnValueChanged != null)
                    OnValueChanged.Invoke(this, new OnValueChangedEventArgs
                    {
                        OldValue = _lastValue,
                        NewValue = Value
                    });

                // Updated only after raising, so handlers get the previous text through OldValue.
                _lastValue = Value;

                
            };



            Focused += (sender, args) =>
            {
                // Focus is dropped at once so the view does not stay focused, and the popup is
                // shown only while enabled.
                this.Unfocus();
                if (!IsEnabled)
                    return;
                _popup.OnAppeared(this, new EventArgs());
                controllerPage.ShowPopup(_popup);
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {   
                if (!IsEnabled)
                    return;
                _popup.OnAppeared(this, new EventArgs());
                // Unlike the focus path, the tap path sets SkipPopUpShowingRestrictions and a
                // fixed content background on the popup before showing it.
                _popup.SkipPopUpShowingRestrictions = true;
                _popup.Content.BackgroundColor = Color.FromHex("#E5FFFFFF");
                controllerPage.ShowPopup(_popup);
            };
            TappableArea.GestureRecognizers.Add(tapGestureRecognizer);

            // Falls back to the localized "Select" text when no placeholder is set by then, which
            // also makes it the initial placeholder.
            if (string.IsNullOrWhiteSpace(Placeholder))
                Placeholder = Strings.Get("Select");

        }

        #endregion
    }
}
