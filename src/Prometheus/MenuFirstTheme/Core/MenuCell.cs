/*
 * Reusable list cell that renders a menu entry from whatever MenuListItem or MenuSubItem is set as
 * its binding context. Text and badge come from bindings set once in the constructor. The icon,
 * underline, expand arrow and blinking are applied in code by Bind every time the binding context
 * changes. The expand event of a group item is subscribed while the cell shows it and dropped on
 * the next rebind, so the arrow always tracks the item the cell currently displays.
 */
using System;
using Prometheus.Core;
using Prometheus.Core.Navigation;
using Prometheus.UI.Widgets;
using Valsaria.UI.Widgets;
using Xamarin.Forms;

namespace Prometheus.MenuFirstTheme.Core
{
    /// <summary>
    /// Menu row for a MenuListItem or MenuSubItem: the FontAwesome glyph (or the image when there
    /// is no glyph), the text and the unread badge. A group row shows an arrow that follows
    /// IsExpanded; the live row blinks while Configs.IsBlinking is set.
    /// </summary>
    public class MenuCell : ViewCellSelectionStyleNone
    {
        readonly PFontAwesomeLabel faLabel;
        readonly ColouredImage image;
        readonly PLabel textLabel;
        readonly PFontAwesomeLabel arrowLabel;
        readonly BoxView underline;
        /// <summary>
        /// The item whose OnExpandValueChanged this cell is subscribed to. It is null when the
        /// bound item has no sub-items or is not a MenuListItem.
        /// </summary>
        MenuListItem _group;

        public MenuCell(bool subItem, bool header, Color background, Color textColor)
        {
            faLabel = new PFontAwesomeLabel { FontSize = 18, TextColor = textColor, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            image = new ColouredImage { imageColor = textColor, HeightRequest = 22, WidthRequest = 22, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center };
            textLabel = new PLabel { TextColor = textColor, FontSize = subItem ? 14 : 16, VerticalOptions = LayoutOptions.Center };
            if (header)
                textLabel.FontAttributes = FontAttributes.Bold;
            arrowLabel = new PFontAwesomeLabel { FontSize = 14, TextColor = textColor, IsVisible = false, VerticalOptions = LayoutOptions.Center };
            underline = new BoxView { HeightRequest = 1, Color = textColor.MultiplyAlpha(0.3), IsVisible = false };

            var badge = new Frame { BackgroundColor = Color.Red, CornerRadius = 10, Padding = new Thickness(6, 2), HasShadow = false, VerticalOptions = LayoutOptions.Center, Content = new Label { TextColor = Color.White, FontSize = 12 } };
            badge.Content.SetBinding(Label.TextProperty, "DaLeggere");
            // On iOS the badge visibility follows BadgeVisibleiOS, elsewhere BadgeVisible. The
            // count text always comes from DaLeggere.
            badge.SetBinding(VisualElement.IsVisibleProperty, Device.RuntimePlatform == Device.iOS ? "BadgeVisibleiOS" : "BadgeVisible");
            textLabel.SetBinding(Label.TextProperty, "Text");

            // Sub-item rows start 45 units in rather than 20, on top of their smaller font.
            var grid = new Grid { Padding = new Thickness(subItem ? 45 : 20, 10, 20, 10), ColumnSpacing = 15, BackgroundColor = background };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The glyph and the image share column 0. Bind makes at most one of them visible.
            grid.Children.Add(faLabel, 0, 0);
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(textLabel, 1, 0);
            grid.Children.Add(badge, 2, 0);
            grid.Children.Add(arrowLabel, 3, 0);
            View = new StackLayout { Spacing = 0, BackgroundColor = background, Children = { grid, underline } };

            BindingContextChanged += (sender, e) => Bind();
        }

        void Bind()
        {
            // Drop the previous group's subscription first. Otherwise a recycled cell would keep
            // updating its arrow from an item it no longer shows.
            if (_group != null)
                _group.OnExpandValueChanged -= OnExpandChanged;
            _group = null;

            string fa = null, img = null;
            if (BindingContext is MenuListItem item)
            {
                fa = item.FAImage;
                img = item.imageSource;
                underline.IsVisible = item.Underline;
                if (item.SubItems != null && item.SubItems.Count > 0)
                {
                    _group = item;
                    _group.OnExpandValueChanged += OnExpandChanged;
                }
                // Blinking starts only if Configs.IsBlinking is set at bind time. Every 500 ms the
                // glyph's opacity flips between 1 and 0.2 (1 → 0.2 → 1 …). Once the cell is bound
                // to a different item, the timer restores full opacity and stops itself by
                // returning false.
                if (item.BlinkSupported && Configs.IsBlinking)
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        if (BindingContext != item)
                        {
                            faLabel.Opacity = 1;
                            return false;
                        }
                        faLabel.Opacity = faLabel.Opacity < 1 ? 1 : 0.2;
                        return true;
                    });
            }
            else if (BindingContext is MenuSubItem subItem)
            {
                fa = subItem.FAImage;
                img = subItem.imageSource;
            }

            faLabel.Text = fa;
            faLabel.IsVisible = !string.IsNullOrEmpty(fa);
            image.Source = img;
            // An item with both a glyph and an image shows the glyph only. With neither, column 0
            // stays empty.
            image.IsVisible = !faLabel.IsVisible && !string.IsNullOrEmpty(img);
            // Refresh the arrow right away, so a cell rebound from a group to a plain item hides
            // the arrow left over from before.
            OnExpandChanged(this, EventArgs.Empty);
        }

        void OnExpandChanged(object sender, EventArgs e)
        {
            // Only group rows show the arrow. It uses one glyph while the group is expanded and
            // the other while it is collapsed.
            arrowLabel.IsVisible = _group != null;
            if (_group != null)
                arrowLabel.Text = _group.IsExpanded ? "\uf077" : "\uf078";
        }
    }
}
