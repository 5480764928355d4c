/*
 * Lets the user pick several strings from a fixed list in a popup and shows them in one label
 * joined by ", ". The constructor wraps each string for XFMultiPickerPopup and wires the popup's
 * result, a focus handler and a tap handler. Both handlers open the popup through ShowPopup, which
 * hosts its content on a fresh PopupPage. A popup result rewrites the label through
 * _textSpaceValue and raises OnValueChanged against _lastValue. The Value and SelectedItems
 * setters update the label, the popup's selection and _lastValue without raising the event, and
 * the title row is shown only while a value exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Prometheus.UI.Forms.Core;

using Rg.Plugins.Popup.Services;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Valsaria.UI.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.UI.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XFTaggedMultiPicker : StackLayout, ITaggedField
    {
        string _initialPlaceholder;
        string _placeholder;

        bool _isRequired;

        XFMultiPickerPopup _popup;

        /// <summary>
        /// Text last reported or assigned; used as OldValue for the next popup result.
        /// </summary>
        string _lastValue = "";

        public XFTaggedMultiPicker(IList<string> selectableItems)
        {
            InitializeComponent();

            var listItems = new ObservableCollection<XFSelectableListItem>();
            foreach (var item in selectableItems)
            {
                listItems.Add(new XFSelectableListItem { Text = item });
            }

            _popup = new XFMultiPickerPopup { SelectableItemsSource= listItems };

            _popup.OnResult += (sender, args) =>
                               {
                                   // Joins the results with a trailing separator and trims it,
                                   // e.g. ["A", "B"] becomes "A, B, " and then "A, B". An empty
                                   // result leaves blank text, which restores the placeholder.
                                   var joinedText = args.Result.Aggregate("", (current, resultText) => $"{current}{resultText}, ");
                                   _textSpaceValue = joinedText.TrimEnd(' ', ',');

                                   OnValueChanged?.Invoke(this,
                                                          new OnValueChangedEventArgs
                                                          {
                                                              OldValue = _lastValue, NewValue = Value
                                                          });
                                   _lastValue = Value;

                                   UpdateVisibility();
                               };

            Focused += (sender, args) =>
                       {
                           // Focus is dropped at once so the field acts as a button. Unlike the
                           // tap path, this path leaves SkipPopUpShowingRestrictions as it is.
                           Unfocus();
                           _popup.OnAppeared(this, new EventArgs());
                           ShowPopup(_popup);
                       };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
                                           {
                                               _popup.OnAppeared(this, new EventArgs());
                                               _popup.SkipPopUpShowingRestrictions = true;
                                               ShowPopup(_popup);
                                           };
            TappableArea.GestureRecognizers.Add(tapGestureRecognizer);

            // Reads an application resource by key, so the app must define PrimarySemiLight before
            // this control is built.
            SelectedItemColor = (Color)Application.Current.Resources["PrimarySemiLight"];

            // Set after InitializeComponent, while the field is still enabled, so the required
            // marker shows.
            IsRequired = true;
        }

        //***INPUT***
        private string _textSpaceValue
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(TextSpace.Text))
                {
                    // Text equal to the placeholder reads as an empty value.
                    return TextSpace.Text == Placeholder ? "" : TextSpace.Text;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The placeholder is blanked before the text is written, because its setter
                    // overwrites the label.
                    Placeholder          = "";
                    TextSpace.FontSize       = 20;
                    TextSpace.Text           = value;
                    TextSpace.TextColor      = Color.Black;
                    TextSpace.FontAttributes = FontAttributes.None;
                }
                else
                {
                    Placeholder = _initialPlaceholder;
                }
            }
        }

        private void ShowPopup(IPopup popup)
        {
            // A new page wraps the same popup content each time the popup opens, and its dismissal
            // handler removes that particular page.
            var popUpPg = new Rg.Plugins.Popup.Pages.PopupPage();
            popUpPg.Content = popup.Content;

            popup.OnDismiss += (sender, e) =>
                               {
                                   PopupNavigation.Instance.RemovePageAsync(popUpPg);
                               };

            PopupNavigation.Instance.PushAsync(popUpPg);
        }

        private void UpdateVisibility()
        {
            // Works as a floating title: hidden while nothing is selected and shown once a value
            // exists.
            if (string.IsNullOrWhiteSpace(Value))
            {
                TitleContainer.IsVisible = false;
            }
            else
            {
                TitleContainer.IsVisible = true;
            }
        }



        //***GETTER AND SETTERS***

        public bool EditIsEnabled
        {
            get => IsEnabled;
            set
            {
                IsEnabled                   = value;
                Separator.IsVisible         = value;
                RequiredLabelView.IsVisible = value && IsRequired;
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

                if (string.IsNullOrWhiteSpace(_initialPlaceholder))
                {
                    _initialPlaceholder = _placeholder;
                }
            }
        }

        public Color BackgroundColor
        {
            get => TextSpace.BackgroundColor;
            set => TextSpace.BackgroundColor = value;
        }

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired                 = value;
                RequiredLabelView.IsVisible = value && EditIsEnabled;
            }
        }

        public string Tag { get; set; }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text      = value;
                // Setting Title also sets Placeholder, which overwrites the label, so a value
                // shown before the title is set reads empty afterwards. A first title also becomes
                // the placeholder restored when the value is cleared.
                Placeholder              = value;
                _popup.PopupTitle        = value;
                TitleContainer.IsVisible = !string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(Value);
            }
        }

        public FieldType Type => FieldType.Text;

        public string Value
        {
            get => _textSpaceValue;
            set
            {
                _textSpaceValue = value;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    Placeholder                 = "";
                    // Rebuilds the popup's selection by splitting on the same separator, e.g. "A,
                    // B" gives ["A", "B"].
                    _popup.SelectedItems        = value.Split(new[] { ", " }, StringSplitOptions.None);
                    TextSpace.FontSize       = 20;
                    TextSpace.Text           = value;
                    TextSpace.TextColor      = Color.Black;
                    TextSpace.FontAttributes = FontAttributes.None;
                    UpdateVisibility();
                }
                else
                {
                    UpdateVisibility();
                    // A blank value clears the popup's selection entirely.
                    _popup.SelectedItems = null;
                }

                // Resetting _lastValue here means a value set from code is never reported as a
                // change, and the next popup result reports it as the old value.
                _lastValue = Value;
            }
        }

        public IList<string> SelectedItems
        {
            get => _popup.SelectedItems;
            set
            {
                // Null or empty lists are ignored, which leaves the current selection and text in
                // place.
                if (value != null && value.Count > 0)
                {
                    var joinedText = value.Aggregate("", (current, resultText) => $"{current}{resultText}, ");
                    _popup.SelectedItems = (IList<string>) value;
                    _textSpaceValue      = joinedText.TrimEnd(' ', ',');
                    _lastValue           = Value;
                }
            }
        }

        public Color SelectedItemColor
        {
            get => _popup.SelectedItemColor;
            set => _popup.SelectedItemColor = value;
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
    }
}
