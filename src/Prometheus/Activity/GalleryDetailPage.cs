/*
 * Shows the detail page of either a photo gallery or a video gallery, as chosen by GalleryType,
 * and reacts to taps on its items. A photo tap opens a modal gallery positioned on the tapped
 * image; a video tap pushes a page that plays the video in a web view. The loading indicator stays
 * on while each page is being opened.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Media;
using Prometheus.Media;
using Prometheus.Navigation;
using System;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using GDP = Prometheus.FirstTheme.Activity.GalleryDetailPage;

namespace Prometheus.Activity
{
    public class GalleryDetailPage : IThemedPage
    {
        public LoadingPage page { get; set; }

		public AppGallery SelectedAppGallery { get; set; }

		public VideoGallery SelectedAppVideoGallery { get; set; }

        Page galleryPage { get; set; }

		public FirstTheme.Activity.GalleryPageType GalleryType { get; set; }

        public GalleryDetailPage(AppGallery SelectedGallery, VideoGallery SelectedVideoGallery, FirstTheme.Activity.GalleryPageType type)
        {
            SelectedAppGallery = SelectedGallery;
			SelectedAppVideoGallery = SelectedVideoGallery;
			GalleryType = type;
        }

        public Page GetThemedPage(params object[] args)
        {
            var currentTheme = Configs.CurrentTheme;

            page = new FirstTheme.Activity.GalleryDetailPage(SelectedAppGallery, SelectedAppVideoGallery, GalleryType);

			// The photo gallery takes precedence for the title; a modal gallery page is prepared
			// up front only when that gallery has images.
			if (SelectedAppGallery != null)
			{
				page.Title = SelectedAppGallery.titolo;
				if (SelectedAppGallery.immagini != null)
					galleryPage = new GalleryPage().GetThemedPage(SelectedAppGallery.immagini);
			}
			else if(SelectedAppVideoGallery != null)
				page.Title = SelectedAppVideoGallery.titolo;

            ((GDP)page).ImageTapped += async (sender, e) =>
            {
				switch (GalleryType)
				{
					case FirstTheme.Activity.GalleryPageType.Photo:

						page.IsLoading = true;
						var img = (Core.Entities.Image)sender;
						var imgIndex = SelectedAppGallery.immagini.IndexOf(img);

						// On iOS a fresh modal gallery is built on every tap instead of reusing
						// the one made in GetThemedPage.
						if (Device.OS == TargetPlatform.iOS)
						{
							galleryPage = new GalleryPage().GetThemedPage(SelectedAppGallery.immagini);
						}

						((GalleryModalPage)galleryPage).Position = imgIndex;

						await ControllerPage.OpenModalPage(galleryPage);

						page.IsLoading = false;
						break;
					case FirstTheme.Activity.GalleryPageType.Video:
						page.IsLoading = true;
						var video = (Video)sender;
                        WebViewSource webviewSource;
						// Embedded iframe HTML is preferred; full_path becomes the source only
						// when the iframe is blank.
						if (!String.IsNullOrWhiteSpace(video.iframe))
							webviewSource = new HtmlWebViewSource { Html = video.iframe };
						else
                            webviewSource = (WebViewSource)video.full_path;

                        var wv = new VideoWebView
                        {
                            Source = webviewSource
                        };
						var videoPage = new BaseContentPage
						{
							InnerContent = wv,
							IsLoading = false,
							Title = video.titolo
						};
						// Leaving the video page pauses playback and, if a status bar helper is
						// registered, calls Hide(false) on it.
						videoPage.DidDisappear += (s, ev) =>
						{
							wv.Pause();
							
							var statusbar = DependencyService.Get<IStatusBarHelper>();
							if (statusbar != null)
								statusbar.Hide(false);
						};

						await ControllerPage.PushNewPage(videoPage);
						page.IsLoading = false;
						
						break;


					// Any other GalleryType throws from inside the tap handler.
					default: throw new NotSupportedException();
				}


            };

            return page;
        }

    }
}
