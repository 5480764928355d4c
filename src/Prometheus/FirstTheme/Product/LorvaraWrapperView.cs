using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product
{
    /// <summary>
    /// Custom view on adding some restrictions to the given view
    /// </summary>
    public class LorvaraWrapperView : StackLayout, ILorvaraValidableView
    {
        private Label TitleLabel { get; set; }
        /// <summary>
        /// Generating the view
        /// </summary>
        /// <param name="title">Title of the view</param>
        /// <param name="view">View itself</param>
        public LorvaraWrapperView(string title, View view)
        {
            Padding = 0;
            BackgroundColor = Color.White;

            TitleLabel = new Label()
            {
                Text = title,
                TextColor = Color.Gray,
                Margin = new Thickness(17, 10, 17, 0)
            };
            Children.Add(TitleLabel);
            // Overwrites any margin the caller set on the view, so it lines up with the 17-unit
            // side insets of the caption.
            view.Margin = new Thickness(17, 0, 17, 10);
            Children.Add(view);

            // A 0.5-high silver strip acts as the divider below the input.
            var line = new StackLayout()
            {
                HeightRequest = 0.5,
                BackgroundColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Children.Add(line);
        }
        /// <summary>
        /// Checks only the first child that implements ILorvaraValidableView and returns its result,
        /// so the caption colour follows that child alone. With no such child the view counts as
        /// valid and the caption is left unchanged.
        /// </summary>
        public bool IsValueValid()
        {
            foreach (var child in Children)
            {
                if (child is ILorvaraValidableView validableView)
                {
                    var isValid = validableView.IsValueValid();
                    if (!isValid)
                    {
                        // Maroon shows the field as invalid; a later valid result sets it back to
                        // grey.
                        TitleLabel.TextColor = Color.Maroon;
                    }
                    else
                    {
                        TitleLabel.TextColor = Color.Gray;
                    }
                    return isValid;
                }
            }
            return true;
        }
    }
}
