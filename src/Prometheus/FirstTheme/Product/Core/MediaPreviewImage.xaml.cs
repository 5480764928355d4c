/*
 * Builds a tappable preview tile for a Media item, with a title label and an image loaded from its
 * Preview URL. Tapping a "youtube" or "vimeo" item pushes a page holding a web view, which shows
 * the item's iFrame HTML or, when that is blank, its absolute path. Tapping any other type toggles
 * play and pause on a media player service that is looked up on first use. Stop halts that player.
 */
using System;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
using Xamarin.Forms;
using Valsaria.Services.Media;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class MediaPreviewImage : ContentView
	{
        public IMediaPlayer _mediaPlayer;

        public MediaPreviewImage(global::Prometheus.Core.Entities.Media media)
		{
			InitializeComponent ();

			var tap = new TapGestureRecognizer();
			tap.Tapped += (object sender, EventArgs args) =>
			{
                // The type match is case-sensitive.
                if(media.Type == "youtube" || media.Type == "vimeo")
                {
                    try 
                    {
                        WebViewSource source;
                        if (!string.IsNullOrWhiteSpace(media.iFrame))
                        {
                            source = new HtmlWebViewSource() { Html = media.iFrame }; ;
                        }
                        else
                        {
							source = media.AbsolutePath; ;
						}

                        var wv = new VideoWebView() { Source = source };

                        var page = new Valsaria.UI.Pages.BaseContentPage()
                        {
                            InnerContent = wv,
                            IsLoading = false,
                            Title = media.Title
                        };
                        // Leaving the video page pauses the web view and calls Hide(false) on the
                        // status bar helper when the platform provides one.
                        page.DidDisappear += (s, ev) =>
                        {
                            wv.Pause();
                            var statusBar = DependencyService.Get<Valsaria.Utils.IStatusBarHelper>();
                            if (statusBar != null)
                                statusBar.Hide(false);
                        };

                        global::Prometheus.FirstTheme.Navigation.ControllerPage.GetInstance().PushNewPage(page);

                    }catch(Exception ex)
                    {
                        // Any failure while building or pushing the page is reported through
                        // DisplayUnknownError rather than escaping the tap handler.
                        Prometheus.DisplayUnknownError(ex);
                    }

                    // Returning here keeps web videos away from the media player.
                    return;
                }


				if (_mediaPlayer == null)
					_mediaPlayer = DependencyService.Get<IMediaPlayer>();

				// The player is reset and prepared only when the path differs. Tapping the same
				// item again therefore just toggles play and pause without reloading.
				if (_mediaPlayer.DataSource != media.AbsolutePath)
				{
					_mediaPlayer.Reset();
					_mediaPlayer.DataSource = media.AbsolutePath;
					_mediaPlayer.Prepare();
				}
				if (!_mediaPlayer.IsPlaying)
				{
					_mediaPlayer.Start();
				}
				else
				{
					_mediaPlayer.Pause();
				}
            };

			GestureRecognizers.Add(tap);

            if (media.Title != null && media.Title != "")
            {
                TitleLabel.Text = " " + media.Title;
            }
            else
            {
                TitleLabel.Text = " " + Strings.Get("Untitled", null);
            }

            try
            {
                // The Uri constructor throws on a null, relative or malformed Preview; the
                // exception is swallowed and the image stays empty.
                ImageView.Source = ImageSource.FromUri(new Uri(media.Preview));
            }
            catch
            {

            }
        }

		/// <summary>
		/// Stops the player only if it was created and is playing; otherwise nothing happens.
		/// </summary>
		public void Stop()
		{
			if (_mediaPlayer != null)
				if (_mediaPlayer.IsPlaying)
					_mediaPlayer.Stop();
		}
	}
	
}
