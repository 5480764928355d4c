/*
 * Builds a scrolling page of gallery rows: an optional text, then one row per photo gallery and
 * one per video gallery, each with a preview image and a title. A tap builds that gallery's detail
 * page and pushes it through ControllerPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Activity;
using Prometheus.Navigation;
using Prometheus.UI.Widgets;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Xamarin.Forms;

namespace Prometheus.Activity
{
    /// <summary>
    /// List of photo and video galleries under an optional text; a tap opens the gallery's detail
    /// page.
    /// </summary>
    public class AppGalleryPage : IThemedPage
    {
        public List<AppGallery> Gallerie { get; set; }
        public List<VideoGallery> GallerieVideo { get; set; }
        public string Testo { get; set; }

        public AppGalleryPage(List<AppGallery> gallerie, List<VideoGallery> gallerieVideo, string testo)
        {
            Gallerie = gallerie;
            GallerieVideo = gallerieVideo;
            Testo = testo;
        }

        /// <summary>
        /// The args are not read; each call builds a new page from the current lists.
        /// </summary>
        public Page GetThemedPage(params object[] args)
        {
            var layout = new StackLayout { Padding = 10, Spacing = 10 };
            if (!string.IsNullOrWhiteSpace(Testo))
                layout.Children.Add(new PLabel { Text = Testo, FontSize = 15, TextColor = Color.FromHex("#333333") });

            // A null list adds no rows.
            if (Gallerie != null)
                foreach (var gallery in Gallerie)
                    AddRow(layout, gallery.immagini?.FirstOrDefault()?.Preview, gallery.titolo,
                        () => new GalleryDetailPage(gallery, null, GalleryPageType.Photo).GetThemedPage());
            if (GallerieVideo != null)
                foreach (var videoGallery in GallerieVideo)
                    AddRow(layout, VideoGallery.GetPreviewImage(videoGallery), videoGallery.titolo,
                        () => new GalleryDetailPage(null, videoGallery, GalleryPageType.Video).GetThemedPage());

            return new LoadingPage { InnerContent = new ScrollView { Content = layout } };
        }

        static void AddRow(StackLayout layout, string preview, string titolo, Func<Page> detailPage)
        {
            var row = new StackLayout { Spacing = 5 };
            row.Children.Add(new Xamarin.Forms.Image { Source = preview, HeightRequest = 180, Aspect = Aspect.AspectFill });
            row.Children.Add(new PLabelBold { Text = titolo, FontSize = 17, TextColor = Color.FromHex("#333333") });
            var tap = new TapGestureRecognizer();
            // detailPage runs on each tap, so a detail page is built only when asked for, and anew
            // every time.
            tap.Tapped += (sender, e) => ControllerPage.PushNewPage(detailPage());
            row.GestureRecognizers.Add(tap);
            layout.Children.Add(row);
        }
    }
}
