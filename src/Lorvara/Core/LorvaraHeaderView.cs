/*
 * Supplies the header cell for form lists, built the same way as the footer: one StackLayout set
 * as the cell's View, whose children and padding each Title assignment replaces, with Title taken
 * from the binding context's Text.
 */
using System;
using Xamarin.Forms;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Cells;

namespace Lorvara.Core
{
    /// <summary>
    /// Header row for form lists. It mirrors LorvaraFooterView but uses larger text and more top
    /// padding.
    /// </summary>
    class LorvaraHeaderView : ViewCellWithSelectionStyle
    {
        private string _title { get; set; }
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
                // A titled header shows a 13-size upper-cased label; a blank title keeps a hidden
                // label row on Android and leaves the layout empty elsewhere.
                if (!string.IsNullOrWhiteSpace(value) || Device.OS == TargetPlatform.Android)
                {
                    var label = new Label
                    {
                        TextColor = Color.Gray,
                        FontSize = 13,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.FillAndExpand,                       
                        Text = value?.ToUpper() ?? "",
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    var labelStackLayout = new StackLayout()
                    {
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        labelStackLayout.Padding = new Thickness(10, 12, 10, 0);
                        // With a title, the outer top padding drops from 40 to 10 and the label's
                        // own padding adds 12 above the text; without one, the 40-unit top padding
                        // stays as plain space.
                        _content.Padding = new Thickness(0,10,0,10);
                    }
                    else
                    {
                        label.IsVisible = false;
                        labelStackLayout.Padding = new Thickness(0, 0, 0, 0);
                        labelStackLayout.IsVisible = false;
                        _content.Padding = new Thickness(0,40,0,10);
                    }

                    labelStackLayout.Children.Add(label);

                    // Cleared before appending, so a second Title assignment on the same cell
                    // replaces the row.
                    _content.Children.Clear();
                    _content.Children.Add(labelStackLayout);
                }
                else
                {
                    _content.Children.Clear();
                    _content.Padding = new Thickness(0,40,0,10);
                    _content.Spacing = 0;
                }
            }
        }

        public LorvaraHeaderView() : base()
        {

            // FillAndExpand on this layout, the inner stack and the label lets the label row
            // stretch to the cell's height.
            _content = new StackLayout() {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // These defaults match the blank-title branches, so a header that never gets a title
            // still shows the 40-unit top gap.
            _content.Padding = new Thickness(0,40,0,10);
            _content.Spacing = 0;
            _content.BackgroundColor = Color.Transparent;

            View = _content;
            // As in the footer, a null context or one that is not an ILorvaraListViewItem leaves
            // the current title unchanged.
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
}
