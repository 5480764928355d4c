/*
 * Supplies the footer cell for form lists and the template selector that picks a cell for each
 * form row. The footer builds its view in code. One transparent StackLayout becomes the cell's
 * View once, and every Title assignment replaces that layout's children and padding. Title is
 * usually set from the Text of a new binding context. The selector creates one DataTemplate per
 * cell kind when it is constructed and returns those same instances for every row. It chooses
 * first by the row object's class, then by the item's visibility, then by its cellType.
 */
using System;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Cells;
using Xamarin.Forms;

namespace Lorvara.Core
{
    /// <summary>
    /// Footer row for form lists. Its content is rebuilt from Title each time the binding context
    /// carries an ILorvaraListViewItem.
    /// </summary>
    public class LorvaraFooterView : ViewCellWithSelectionStyle
    {
        private string _title { get; set; }
        /// <summary>
        /// Created once in the constructor and kept for the cell's lifetime; Title swaps only its
        /// children and padding, never the cell's View.
        /// </summary>
        private StackLayout _content { get; set; }

        public string Title
        { 
            get 
            { 
                return _title; 
            }
            set
            {
                _title = value;
                // The label row is built when the title has text, and on Android even when the
                // title is blank, in which case the row is added but hidden.
                if (!string.IsNullOrWhiteSpace(value)|| Device.OS == TargetPlatform.Android)
                {
                    
                    // Text is upper-cased, so a Title of "notes" shows "NOTES"; a null Title gives
                    // an empty label.
                    var label = new Label
                    { 
                        TextColor = Color.Gray,
                        FontSize = 10,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Text = value?.ToUpper() ?? ""
                    };

                    var labelStackLayout = new StackLayout
                    {
                        BackgroundColor = Color.Transparent,
                    };

                    // Both branches give _content the same 0,5,0,5 padding; they differ only in
                    // the inner padding and in whether the label row is visible.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        labelStackLayout.Padding = new Thickness(10, 6, 10, 5);
                        _content.Padding = new Thickness(0,5,0,5);
                    }
                    else
                    {
                        label.IsVisible = false;
                        labelStackLayout.Padding = new Thickness(0, 0, 0, 0);
                        labelStackLayout.IsVisible = false;
                        _content.Padding = new Thickness(0,5,0,5);
                    }

                    labelStackLayout.Children.Add(label);

                    // Previous children are cleared before the new label row is appended, so a
                    // reused cell shows only the current title.
                    _content.Children.Clear();
                    _content.Children.Add(labelStackLayout);
                }
                else
                {
                    // This path only runs off Android with a blank title.
                    _content.Children.Clear();
                    _content.Padding = new Thickness(0,5,0,5);
                    _content.Spacing = 0;
                }
            }
        }

        /// <summary>
        /// The layout is created before the binding handler is attached, because the Title setter
        /// writes into _content and would throw if it were still null.
        /// </summary>
        public LorvaraFooterView() : base()
        {

            _content = new StackLayout();

            View = _content;
            _content.Padding = new Thickness(0,5,0,5);
            _content.Spacing = 0;
            _content.BackgroundColor = Color.Transparent;
            // Title is refreshed only when the new context implements ILorvaraListViewItem. A
            // null or other context keeps the previous content.
            BindingContextChanged += (sender, e) =>
            {
                if (BindingContext != null)
                {
                    if (BindingContext is ILorvaraListViewItem item)
                    {
                        Title = item.Text;                       
                    }
                }
            };
        }
        
    }

    /// <summary>
    /// Each template is created once per selector instance, so every row of one kind shares the
    /// same DataTemplate object.
    /// </summary>
    class FormListViewDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate HeaderCellTemplate;
        private readonly DataTemplate FooterCellTemplate;

        private readonly DataTemplate SwitchCellTemplate;
        private readonly DataTemplate CancellableCellTemplate;
        private readonly DataTemplate TextCellTemplate;
        private readonly DataTemplate TextAreaCellTemplate;
        private readonly DataTemplate DatePickerCellTemplate;
        private readonly DataTemplate TimePickerCellTemplate;
        private readonly DataTemplate RangeCellTemplate;
        private readonly DataTemplate CustomViewCellTemplate;
        private readonly DataTemplate ListCheckCellTemplate;
        private readonly DataTemplate NecessaryCellTemplate;
        private readonly DataTemplate HiddenCellTemplate;

        public FormListViewDataTemplateSelector()
        {
            HeaderCellTemplate = new DataTemplate(typeof(LorvaraHeaderView));
            FooterCellTemplate = new DataTemplate(typeof(LorvaraFooterView));
            SwitchCellTemplate = new DataTemplate(typeof(SwitchFormCell));
            CancellableCellTemplate = new DataTemplate(typeof(LeftButtonFormCell));
            TextCellTemplate = new DataTemplate(typeof(TextFormCell));
            TextAreaCellTemplate = new DataTemplate(typeof(EditorFormCell));
            DatePickerCellTemplate = new DataTemplate(typeof(DatePickerCell));
            TimePickerCellTemplate = new DataTemplate(typeof(TimePickerCell));
            RangeCellTemplate = new DataTemplate(typeof(RangeFormCell));
            CustomViewCellTemplate = new DataTemplate(typeof(CustomViewFormCell));
            ListCheckCellTemplate = new DataTemplate(typeof(ListCheckFormCell));
            NecessaryCellTemplate = new DataTemplate(typeof(NecessaryFieldCell));
            HiddenCellTemplate = new DataTemplate(typeof(HiddenCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Header and footer objects are matched by class before the ILorvaraListViewItem cast,
            // so they get their own cell even if they also implement that interface.
            if (item is LorvaraHeaderObject)
            {
                return HeaderCellTemplate;
            }

            if (item is LorvaraFooterObject)
            {
                return FooterCellTemplate;
            }

            var listViewItem = item as ILorvaraListViewItem;

            // A row object that is not a list item gets no template at all.
            if (listViewItem == null)
            {
                return null;
            }

            // Visibility is checked before cellType, so a hidden item always maps to HiddenCell.
            // Even a cellType that the switch has no case for will not throw while the item is
            // hidden.
            if (!listViewItem.IsVisible)
            {
                return HiddenCellTemplate;
            }

            switch (listViewItem.cellType)
            {
                case FormListViewCellType.SwitchCell:
                    return SwitchCellTemplate;
                case FormListViewCellType.LeftButtonCell:
                    return CancellableCellTemplate;
                case FormListViewCellType.TextCell:
                    return TextCellTemplate;
                case FormListViewCellType.TextAreaCell:
                    return TextAreaCellTemplate;
                case FormListViewCellType.DatePickerCell:
                    return DatePickerCellTemplate;
                case FormListViewCellType.TimePickerCell:
                    return TimePickerCellTemplate;
                case FormListViewCellType.RangeCell:
                    return RangeCellTemplate;
                case FormListViewCellType.Custom:
                    return CustomViewCellTemplate;
                // Single and multiple choice share one cell; the difference is handled in
                // LorvaraOptionSelectPage.ItemSelected.
                case FormListViewCellType.ListCheckCell:
                case FormListViewCellType.MultiListCheckCell:
                    return ListCheckCellTemplate;
                case FormListViewCellType.Special:
                    return NecessaryCellTemplate;
                // Any cellType without a case above ends here, and its value is included in the
                // exception message.
                default:
                    throw new NotSupportedException("LorvaraFormListView does not support the type: " + listViewItem.cellType.ToString());
            }
        }
    }
}
