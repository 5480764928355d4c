/*
 * Transparent popup page that shows a 70×70 centred loading indicator. With no argument it shows a
 * running white activity indicator. With an image name, it picks an SVG image view or a regular
 * cached image view depending on the name's extension.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Widgets
{
    public class LoadingView : PopupPage
    {
        public LoadingView()
        {
            StackLayout _content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            _content.Children.Add(new PrettyActivityIndicator
            {
                IsRunning = true,
                HeightRequest = 70,
                WidthRequest = 70,
                Color = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });
            this.Content = _content;
        }

        public LoadingView(string gif)
        {
            StackLayout _content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            // Chooses the view from the text after the last dot. "loader.svg" gives an SVG image,
            // while "spinner.gif" gives a cached image downsampled to the view size. A name with
            // no dot is checked as a whole.
            string[] nameComponents = gif.Split('.');
            if (nameComponents.Length > 0 && nameComponents[nameComponents.Length - 1].Contains("svg"))
            {
                _content.Children.Add(new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    Source = gif,
                    HeightRequest = 70,
                    WidthRequest = 70,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                });
            }
            else
            {
                _content.Children.Add(new FFImageLoading.Forms.CachedImage
                {
                    Source = gif,
                    HeightRequest = 70,
                    WidthRequest = 70,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                });
            }
            this.Content = _content;
        }
    }
}
