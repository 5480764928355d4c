/*
 * Shows gallery slides in a 300-high carousel with position dots below it. Assigning
 * GalleryDataSource hands the list to the carousel, and each templated slide binds image, sentence
 * and author by property name. Tapping a slide opens its element's Url unless that is blank.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Prometheus.UI.Widgets;

namespace Prometheus.UtilityPages.Core
{
    /// <summary>
    /// One slide: an image with an optional sentence, author and link.
    /// </summary>
    public class GalleryElement : Test.sliderImage
    {
    }

    /// <summary>
    /// Horizontal slider of GalleryElement with position dots; tapping a slide with a Url opens it.
    /// </summary>
    public class GallerySlider : StackLayout
    {
        readonly Xamarin.Forms.CarouselView carousel;

        IList<GalleryElement> _galleryDataSource;
        public IList<GalleryElement> GalleryDataSource
        {
            get => _galleryDataSource;
            // The list goes to the carousel as is, so the property and the carousel refer to the
            // same list.
            set { _galleryDataSource = value; carousel.ItemsSource = value; }
        }

        public GallerySlider()
        {
            Spacing = 5;
            carousel = new Xamarin.Forms.CarouselView
            {
                HeightRequest = 300,
                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Image { Aspect = Aspect.AspectFill, HeightRequest = 240 };
                    // Binding paths are plain strings and must match property names on the bound
                    // item.
                    image.SetBinding(Image.SourceProperty, "Immagine");
                    var frase = new PLabelItalic { FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
                    frase.SetBinding(Label.TextProperty, "ShortSentence");
                    var autore = new PLabelBold { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
                    autore.SetBinding(Label.TextProperty, "Autore");
                    var slide = new StackLayout { Spacing = 3, Children = { image, frase, autore } };
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) =>
                    {
                        // The slide's BindingContext is the item the carousel gave it; a null or
                        // whitespace Url means the tap is ignored.
                        var url = (slide.BindingContext as GalleryElement)?.Url;
                        if (!string.IsNullOrWhiteSpace(url))
                            Device.OpenUri(new System.Uri(url));
                    };
                    slide.GestureRecognizers.Add(tap);
                    return slide;
                })
            };
            var indicator = new IndicatorView { IndicatorColor = Color.LightGray, SelectedIndicatorColor = Color.Gray, HorizontalOptions = LayoutOptions.Center };
            // Linking the indicator makes its dots follow the carousel position.
            carousel.IndicatorView = indicator;
            Children.Add(carousel);
            Children.Add(indicator);
        }
    }
}
