/*
 * Builds a centred placeholder: a 120-pixel image, a silver italic message and, only when
 * canRefresh is true, a faded refresh button whose clicks are passed on through RefreshClicked.
 * The button reads RefreshClicked when it is clicked, so the handler can be assigned after
 * construction.
 */
using System;
using Xamarin.Forms;
using Prometheus.UI.Widgets;

namespace Prometheus.UtilityPages.Core
{
    /// <summary>
    /// Centred image and italic message shown in place of empty or failed content; the refresh
    /// button is added only when canRefresh is set and raises RefreshClicked.
    /// </summary>
    public class CourtesyView : StackLayout
    {
        /// <summary>
        /// A settable delegate property rather than an event, so assigning it replaces any earlier
        /// handler instead of adding to it.
        /// </summary>
        public EventHandler RefreshClicked { get; set; }

        public CourtesyView(string message, string imageSource, bool canRefresh)
        {
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            Padding = new Thickness(30);
            Spacing = 13;

            Children.Add(new Image { Source = imageSource, WidthRequest = 120, HeightRequest = 120, HorizontalOptions = LayoutOptions.Center });
            Children.Add(new PLabelItalic
            {
                Text = message,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
                FontSize = 20,
                TextColor = Color.Silver
            });

            if (canRefresh)
            {
                var button = new Button
                {
                    HorizontalOptions = LayoutOptions.Center,
                    ImageSource = "refresh.png",
                    Opacity = 0.6,
                    BackgroundColor = Color.Transparent
                };
                // A null RefreshClicked makes the click do nothing; the sender passed on is this
                // view, not the button.
                button.Clicked += (sender, e) => RefreshClicked?.Invoke(this, EventArgs.Empty);
                Children.Add(button);
            }
        }
    }
}
