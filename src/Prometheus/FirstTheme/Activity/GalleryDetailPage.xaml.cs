/*
 * Builds one tappable thumbnail for each photo or video of the gallery chosen by type. Only the
 * gallery that matches the type is read, so the other may be null. A tap on a thumbnail raises
 * ImageTapped with the photo or video object itself as sender, so subscribers cast the sender
 * according to the type they opened the page with.
 */
using System;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// Thumbnails of a photo gallery or of a video gallery. A tap raises ImageTapped with the
    /// Image or the Video as sender.
    /// </summary>
    public partial class GalleryDetailPage : LoadingPage
    {
        public event EventHandler ImageTapped;

        public GalleryDetailPage(AppGallery gallery, VideoGallery videoGallery, GalleryPageType type)
        {
            InitializeComponent();
            // A matching type with a null gallery leaves the page without thumbnails.
            if (type == GalleryPageType.Photo && gallery != null)
            {
                TextLabel.Text = gallery.testo_pulito;
                if (gallery.immagini != null)
                    foreach (var img in gallery.immagini)
                        AddItem(img.Preview, null, img);
            }
            else if (type == GalleryPageType.Video && videoGallery != null)
            {
                TextLabel.Text = videoGallery.testo_pulito;
                if (videoGallery.video != null)
                    foreach (var video in videoGallery.video)
                        AddItem(video.preview, video.titolo, video);
            }
            // The text label is hidden when the chosen gallery has no text.
            TextLabel.IsVisible = !string.IsNullOrWhiteSpace(TextLabel.Text);
        }

        void AddItem(string preview, string caption, object item)
        {
            // Each cell is 110 units wide, and AspectFill crops the 110-high image to fill that
            // size.
            var cell = new StackLayout { WidthRequest = 110, Margin = 3, Spacing = 2 };
            cell.Children.Add(new Xamarin.Forms.Image { Source = preview, HeightRequest = 110, Aspect = Aspect.AspectFill });
            // Photos pass a null caption, so only videos get a title under the thumbnail.
            if (!string.IsNullOrWhiteSpace(caption))
                cell.Children.Add(new Label { Text = caption, FontSize = 12, HorizontalTextAlignment = TextAlignment.Center });
            var tap = new TapGestureRecognizer();
            // The item, not the page, is passed as sender.
            tap.Tapped += (sender, e) => ImageTapped?.Invoke(item, e);
            cell.GestureRecognizers.Add(tap);
            itemsLayout.Children.Add(cell);
        }
    }
}
