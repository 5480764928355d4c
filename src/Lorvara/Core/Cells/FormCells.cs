/*
 * Builds the row cells of a form list: each cell puts its own control into the shared row layout
 * through SetField, copies the item's state into that control in Bind, and applies later item
 * changes in Changed. Edits flow back from the control to the item's Value or typed properties.
 * Every path compares or guards before writing, so a model change and the control's change event
 * do not echo each other without end. Some cells move TitleLabel out of RowGrid, either above the
 * field or out of the row, and zero the first column so the field takes the full width. The option
 * cells show the options of a list check item and follow each option's IsSelected.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Cells
{
    /// <summary>
    /// Title and a switch. The switch starts from the item's BindableValue (a bool) when it has
    /// one, else from Value "true"; toggling writes "true" or "false" to Value.
    /// </summary>
    public class SwitchFormCell : FormCell
    {
        readonly Switch _switch;
        readonly Label _arrow;
        /// <summary>
        /// True only while Bind sets IsToggled, so the Toggled event that raises is not written
        /// back to the item.
        /// </summary>
        bool _binding;

        public SwitchFormCell() : base()
        {
            _switch = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
            _arrow = RightArrow();
            SetField(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _switch, _arrow } });
            // Toggling writes only Value, so an item whose switch starts from BindableValue keeps
            // that property unchanged.
            _switch.Toggled += (sender, e) =>
            {
                if (!_binding && Item != null)
                {
                    Item.Value = e.Value ? "true" : "false";
                }
            };
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            // Without the guard, the Toggled event raised two lines below would write "true" or
            // "false" into Value, replacing a null or any other text the item held.
            _binding = true;
            // BindableValue is looked up by reflection on the item's runtime type. With no such
            // property, or a value that is not a bool, the switch falls back to an exact,
            // case-sensitive match on "true", so "True" or null shows it off.
            var bindable = item.GetType().GetProperty("BindableValue")?.GetValue(item);
            _switch.IsToggled = bindable is bool b ? b : item.Value == "true";
            _binding = false;
            _arrow.IsVisible = item.ShowRightArrow;
        }

        internal static Label RightArrow()
        {
            // Created hidden; each cell shows it from the item's ShowRightArrow when it fills
            // itself from an item.
            return new Label { Text = "›", FontSize = 22, TextColor = Color.Silver, VerticalOptions = LayoutOptions.Center, IsVisible = false };
        }
    }

    /// <summary>
    /// A row led by an image button (the item's BindableValue) that raises the item's Clicked with
    /// this cell as sender, so the handler reaches the row through Item.
    /// </summary>
    public class LeftButtonFormCell : FormCell
    {
        readonly ImageButton _button;

        /// <summary>
        /// Hides the base Item with a typed view of the same BindingContext. It is null when the
        /// context is not an ILorvaraButtonItem, and then a click does nothing.
        /// </summary>
        public new ILorvaraButtonItem Item => BindingContext as ILorvaraButtonItem;

        public LeftButtonFormCell() : base()
        {
            _button = new ImageButton { WidthRequest = 24, HeightRequest = 24, BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.Center };
            // The title leaves the grid's first cell so the button can take it. The title then
            // becomes the field through SetField, in the place other cells give their control.
            RowGrid.Children.Remove(TitleLabel);
            RowGrid.Children.Add(_button, 0, 0);
            SetField(TitleLabel);
            _button.Clicked += (sender, e) => Item?.Clicked?.Invoke(this, EventArgs.Empty);
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            // A BindableValue that is not an ImageSource, or an item that is not a button item,
            // clears the image.
            _button.Source = (item as ILorvaraButtonItem)?.BindableValue as ImageSource;
        }
    }

    /// <summary>
    /// Title and an entry bound both ways to Value. ValidateText, when set, rewrites each new
    /// text first.
    /// </summary>
    public class TextFormCell : FormCell
    {
        readonly Entry _entry;
        /// <summary>
        /// The text the cell wrote itself (the rewritten text, or the item's value): it is taken as it is, not
        /// validated again. Xamarin applies a Text set from inside TextChanged after the handler returns.
        /// </summary>
        string _written;

        /// <summary>
        /// Sets the entry text and marks it as the cell's own, so the TextChanged event it raises
        /// skips ValidateText. The early return matters: setting an unchanged text raises no
        /// TextChanged, which would leave the mark set and let a later user text equal to it skip
        /// validation.
        /// </summary>
        void Write(string text)
        {
            if (_entry.Text == text)
                return;
            _written = text;
            _entry.Text = text;
        }

        public TextFormCell() : base()
        {
            _entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 14 };
            SetField(_entry);
            // Trace with a ValidateText that keeps at most two characters. Typing "abc" gives
            // "ab", which differs, so Write sets "ab" and this handler returns. The next
            // TextChanged carries "ab", matches _written, clears it and stores "ab" in Value.
            _entry.TextChanged += (sender, e) =>
            {
                var item = Item as ILorvaraTextFieldItem;
                // Items that are not text field items never receive edits from the entry.
                if (item == null)
                    return;

                string text;
                // Only one pending write is remembered, and it is cleared as soon as its text
                // arrives.
                if (_written != null && e.NewTextValue == _written)
                {
                    _written = null;
                    text = e.NewTextValue;
                }
                else
                    text = item.ValidateText != null ? item.ValidateText(e.NewTextValue) : e.NewTextValue;
                // A rewritten text is not stored yet; Value is updated when the entry reports the
                // rewritten text.
                if (text != e.NewTextValue)
                {
                    Write(text);
                    return;
                }
                // Comparing first leaves Value, and the PropertyChanged it raises, untouched when
                // the text came from the item itself, as in Bind and Changed.
                if (item.Value != text)
                    item.Value = text;
            };
            // HasFocus follows the entry's focus only for text field items.
            _entry.Focused += (sender, e) => { if (Item is ILorvaraTextFieldItem item) item.HasFocus = true; };
            _entry.Unfocused += (sender, e) => { if (Item is ILorvaraTextFieldItem item) item.HasFocus = false; };
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            var textItem = item as ILorvaraTextFieldItem;
            // A plain item gets a non-password entry with the default keyboard.
            _entry.IsPassword = textItem?.IsPassword ?? false;
            _entry.Keyboard = textItem?.KeyboardType ?? Keyboard.Default;
            _entry.Placeholder = item.PlaceHolder;
            // The item's value goes in as it is, without ValidateText.
            Write(item.Value);
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            // The inequality check stops an edit that just wrote Value from writing the same text
            // back into the entry.
            if (propertyName == nameof(ILorvaraListViewItem.Value) && _entry.Text != item.Value)
                Write(item.Value);
            else if (propertyName == nameof(ILorvaraListViewItem.PlaceHolder))
                _entry.Placeholder = item.PlaceHolder;
        }
    }

    /// <summary>
    /// Title above a multi line editor bound both ways to Value.
    /// </summary>
    public class EditorFormCell : FormCell
    {
        readonly Editor _editor;

        public EditorFormCell() : base()
        {
            _editor = new Editor { HeightRequest = 100, FontSize = 14 };
            // The title moves out of RowGrid into the top of the cell's outer stack, and the first
            // column collapses to zero width so the editor spans the row. This relies on View
            // being a StackLayout.
            RowGrid.Children.Remove(TitleLabel);
            ((StackLayout)View).Children.Insert(0, TitleLabel);
            RowGrid.ColumnDefinitions[0].Width = 0;
            SetField(_editor);
            // No validation here: every new text goes to Value, skipped only when Value already
            // holds it, which ends the loop started by Changed.
            _editor.TextChanged += (sender, e) =>
            {
                if (Item != null && Item.Value != e.NewTextValue)
                    Item.Value = e.NewTextValue;
            };
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            _editor.Placeholder = item.PlaceHolder;
            _editor.Text = item.Value;
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            if (propertyName == nameof(ILorvaraListViewItem.Value) && _editor.Text != item.Value)
                _editor.Text = item.Value;
        }
    }

    /// <summary>
    /// Title and a nullable date picker bound both ways to SelectedDate; the item's PlaceHolder
    /// shows while no date is set.
    /// </summary>
    public class DatePickerCell : FormCell
    {
        readonly NullableDatePicker _picker;
        /// <summary>
        /// True while Bind fills the picker, so the picker's NullableDate change is not sent back
        /// to the item.
        /// </summary>
        bool _binding;

        public DatePickerCell() : base()
        {
            _picker = new NullableDatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 14 };
            SetField(_picker);
            _picker.PropertyChanged += (sender, e) =>
            {
                // Only NullableDate changes are forwarded, and only when they differ from the
                // item's SelectedDate. The item's own PropertyChanged that follows then finds both
                // equal and starts no rebind.
                if (!_binding && e.PropertyName == nameof(NullableDatePicker.NullableDate) && Item is ILorvaraDateItem item && item.SelectedDate != _picker.NullableDate)
                    item.SelectedDate = _picker.NullableDate;
            };
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            var dateItem = item as ILorvaraDateItem;
            _binding = true;
            // A blank PlaceHolder leaves the picker's current placeholder in place.
            if (!string.IsNullOrWhiteSpace(item.PlaceHolder))
                _picker.PlaceHolder = item.PlaceHolder;
            // Items that are not date items, or that leave a bound null, get the fixed default
            // range written here.
            _picker.MinimumDate = dateItem?.MinimumDate ?? new DateTime(1900, 1, 1);
            _picker.MaximumDate = dateItem?.MaximumDate ?? new DateTime(2100, 12, 31);
            _picker.NullableDate = dateItem?.SelectedDate;
            _picker.UpdateDate();
            _binding = false;
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            // A SelectedDate change runs the whole Bind again, under the same guard, but only when
            // the picker shows a different date.
            if (propertyName == nameof(ILorvaraDateItem.SelectedDate) && item is ILorvaraDateItem dateItem && _picker.NullableDate != dateItem.SelectedDate)
                Bind(item);
        }
    }

    /// <summary>
    /// Title and a nullable time picker bound both ways to SelectedTime.
    /// </summary>
    public class TimePickerCell : FormCell
    {
        readonly NullableTimePicker _picker;
        /// <summary>
        /// Same guard as the date cell: true only while Bind fills the picker.
        /// </summary>
        bool _binding;

        public TimePickerCell() : base()
        {
            _picker = new NullableTimePicker { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 14 };
            SetField(_picker);
            _picker.PropertyChanged += (sender, e) =>
            {
                if (!_binding && e.PropertyName == nameof(NullableTimePicker.NullableTime) && Item is ILorvaraTimeItem item && item.SelectedTime != _picker.NullableTime)
                    item.SelectedTime = _picker.NullableTime;
            };
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            _binding = true;
            if (!string.IsNullOrWhiteSpace(item.PlaceHolder))
                _picker.PlaceHolder = item.PlaceHolder;
            // Items that are not time items clear the picker's time.
            _picker.NullableTime = (item as ILorvaraTimeItem)?.SelectedTime;
            _picker.UpdateTime();
            _binding = false;
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            // Rebinds only when the picker's time differs, so a change that came from the picker
            // itself stops here.
            if (propertyName == nameof(ILorvaraTimeItem.SelectedTime) && item is ILorvaraTimeItem timeItem && _picker.NullableTime != timeItem.SelectedTime)
                Bind(item);
        }
    }

    /// <summary>
    /// Title above two labelled entries bound both ways to FirstValue and SecondValue.
    /// </summary>
    public class RangeFormCell : FormCell
    {
        readonly Label _firstLabel, _secondLabel;
        readonly Entry _firstEntry, _secondEntry;

        public RangeFormCell() : base()
        {
            _firstLabel = new Label { TextColor = Color.Gray, FontSize = 12, VerticalOptions = LayoutOptions.Center };
            _secondLabel = new Label { TextColor = Color.Gray, FontSize = 12, VerticalOptions = LayoutOptions.Center };
            _firstEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 14 };
            _secondEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 14 };
            // Same layout change as the editor cell: the title goes above the two entries and
            // column 0 collapses.
            RowGrid.Children.Remove(TitleLabel);
            ((StackLayout)View).Children.Insert(0, TitleLabel);
            RowGrid.ColumnDefinitions[0].Width = 0;
            SetField(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { _firstLabel, _firstEntry, _secondLabel, _secondEntry }
            });
            // Each entry writes only its own value, and only when it differs, so a text set by
            // Bind or Changed does not echo back.
            _firstEntry.TextChanged += (sender, e) =>
            {
                if (Item is ILorvaraRangeItem item && item.FirstValue != e.NewTextValue)
                    item.FirstValue = e.NewTextValue;
            };
            _secondEntry.TextChanged += (sender, e) =>
            {
                if (Item is ILorvaraRangeItem item && item.SecondValue != e.NewTextValue)
                    item.SecondValue = e.NewTextValue;
            };
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            var range = item as ILorvaraRangeItem;
            // A non-range item leaves the labels and entries as they were.
            if (range == null)
                return;
            _firstLabel.Text = range.FirstLabelText;
            _secondLabel.Text = range.SecondLabelText;
            // Both entries share one keyboard; a null keyboard type means the default one.
            _firstEntry.Keyboard = _secondEntry.Keyboard = range.KeyboardType ?? Keyboard.Default;
            _firstEntry.Text = range.FirstValue;
            _secondEntry.Text = range.SecondValue;
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            // Precondition: the item is an ILorvaraRangeItem, which this cast requires.
            var range = (ILorvaraRangeItem)item;
            switch (propertyName)
            {
                case nameof(ILorvaraRangeItem.FirstValue):
                    if (_firstEntry.Text != range.FirstValue) _firstEntry.Text = range.FirstValue;
                    break;
                case nameof(ILorvaraRangeItem.SecondValue):
                    if (_secondEntry.Text != range.SecondValue) _secondEntry.Text = range.SecondValue;
                    break;
                case nameof(ILorvaraRangeItem.FirstLabelText):
                // A change to either label text refreshes both labels.
                case nameof(ILorvaraRangeItem.SecondLabelText):
                    _firstLabel.Text = range.FirstLabelText;
                    _secondLabel.Text = range.SecondLabelText;
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the item's CustomView over the full row. UpdateCell re-measures the row.
    /// </summary>
    public class CustomViewFormCell : FormCell
    {
        readonly ContentView _content;

        public CustomViewFormCell() : base()
        {
            _content = new ContentView();
            // The title is removed and not added anywhere else, so only the custom view shows,
            // across the full width.
            RowGrid.Children.Remove(TitleLabel);
            RowGrid.ColumnDefinitions[0].Width = 0;
            SetField(_content);
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            _content.Content = (item as ILorvaraCustomViewItem)?.CustomView;
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            // UpdateCell serves only as a signal name. An item raises PropertyChanged with it to
            // swap in its current CustomView and have the row measured again.
            if (propertyName == nameof(ILorvaraCustomViewItem.UpdateCell))
            {
                _content.Content = (item as ILorvaraCustomViewItem)?.CustomView;
                ForceUpdateSize();
            }
        }
    }

    /// <summary>
    /// Title and the chosen options (or the PlaceHolder in silver), with an arrow when the option
    /// page can open. The first time an item is shown its Value is filled from the options that
    /// start selected.
    /// </summary>
    public class ListCheckFormCell : FormCell
    {
        readonly Label _valueLabel;
        readonly Label _arrow;

        public ListCheckFormCell() : base()
        {
            _valueLabel = new Label { FontSize = 14, HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center };
            _arrow = SwitchFormCell.RightArrow();
            SetField(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _valueLabel, _arrow } });
        }

        protected override void Bind(ILorvaraListViewItem item)
        {
            // Value is rebuilt from the options on every Bind and written only when it differs, so
            // a Value already in step raises no change.
            if (item is ILorvaraListCheckItem listCheck)
            {
                var selected = SelectedValue(listCheck);
                if (listCheck.Value != selected)
                    listCheck.Value = selected;
            }
            ShowValue(item);
        }

        protected override void Changed(ILorvaraListViewItem item, string propertyName)
        {
            if (propertyName == nameof(ILorvaraListViewItem.Value) || propertyName == nameof(ILorvaraListViewItem.PlaceHolder)
                || propertyName == nameof(ILorvaraListCheckItem.Options) || propertyName == nameof(ILorvaraListViewItem.IsEnabled))
                ShowValue(item);
        }

        void ShowValue(ILorvaraListViewItem item)
        {
            // Whitespace-only text counts as empty, so the placeholder shows in silver instead.
            var empty = string.IsNullOrWhiteSpace(item.Value);
            _valueLabel.Text = empty ? item.PlaceHolder : item.Value;
            _valueLabel.TextColor = empty ? Color.Silver : Color.Black;
            _arrow.IsVisible = item.ShowRightArrow;
        }

        /// <summary>
        /// Texts of the selected options joined with the delimiter and a space, e.g. "a, b".
        /// </summary>
        internal static string SelectedValue(ILorvaraListCheckItem item)
        {
            // No options give an empty string, which ShowValue then treats as empty.
            if (item.Options == null)
                return "";
            // Null options and unselected ones are skipped. With options a, b and c, a and c
            // selected and a comma as delimiter, the result is "a, c".
            return string.Join(item.DelimiterChar + " ", item.Options.Where(o => o != null && o.IsSelected).Select(o => o.Text));
        }
    }

    /// <summary>
    /// The necessary label row that iOS inserts under an invalid field.
    /// </summary>
    public class NecessaryFieldCell : ViewCellWithSelectionStyle
    {
        public NecessaryFieldCell() : base()
        {
            var label = new Label { TextColor = Color.Maroon, FontSize = 10 };
            View = new StackLayout { BackgroundColor = Color.White, Padding = new Thickness(15, 0, 15, 5), Children = { label } };
            // The label text is read each time the binding context changes.
            BindingContextChanged += (sender, e) =>
            {
                if (BindingContext is ILorvaraListViewItem item)
                    label.Text = item.NecessaryLabel;
            };
        }
    }

    /// <summary>
    /// Empty row for items that are not visible.
    /// </summary>
    public class HiddenCell : ViewCellWithSelectionStyle
    {
        public HiddenCell() : base()
        {
            // Zero height and hidden, so the row takes no space.
            View = new ContentView { HeightRequest = 0, IsVisible = false };
        }
    }

    /// <summary>
    /// One option on the option page: its image when it has one, the text and CheckedImage while
    /// the option is selected.
    /// </summary>
    public class ListCheckFormChildrenCell : ViewCellWithSelectionStyle
    {
        readonly Image _image, _check;
        readonly Label _label;
        /// <summary>
        /// The option this cell listens to, kept so its handler can be removed when the context
        /// changes.
        /// </summary>
        ILorvaraListCheckChildren _option;

        public ListCheckFormChildrenCell() : base()
        {
            _image = new Image { WidthRequest = 40, HeightRequest = 40, Aspect = Aspect.AspectFill, VerticalOptions = LayoutOptions.Center };
            _label = new Label { FontSize = 14, TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            _check = new Image { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(15, 10),
                Children = { _image, _label, _check }
            };
            BindingContextChanged += (sender, e) =>
            {
                // Unsubscribing from the previous option first stops a reused cell from changing
                // its check mark on the old option's events.
                if (_option != null)
                    _option.PropertyChanged -= Option_PropertyChanged;
                _option = BindingContext as ILorvaraListCheckChildren;
                if (_option == null)
                    return;
                _option.PropertyChanged += Option_PropertyChanged;
                _label.Text = _option.Text;
                // The image shows only for a non-blank Immagine.Preview, and that text is then
                // used as the image source.
                _image.IsVisible = !string.IsNullOrWhiteSpace(_option.Immagine?.Preview);
                _image.Source = _image.IsVisible ? _option.Immagine.Preview : null;
                _check.Source = _option.CheckedImage;
                _check.IsVisible = _option.IsSelected;
            };
        }

        /// <summary>
        /// Only IsSelected is followed; a later change of Text or image leaves the row as it was
        /// bound.
        /// </summary>
        void Option_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ILorvaraListCheckChildren.IsSelected))
                _check.IsVisible = ((ILorvaraListCheckChildren)sender).IsSelected;
        }
    }
}
