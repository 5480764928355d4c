/*
 * A banner view that fades in its background, then either plays an optional video or goes straight
 * to revealing a button row. HandlePresented starts the sequence. While a video runs,
 * VideoPlayer_PropertyChanged hides the loader once playback begins. When the video pauses within
 * half a second of its end, the handler removes the player and runs the same reveal animation.
 * ReInitializeProperties restores the starting values so the sequence can be shown again.
 */
using System;
using System.Threading.Tasks;
using FormsVideoLibrary;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.SlotMachine.Core
{
    public partial class VideoImageView : ContentView
    {
        VideoPlayer videoPlayer { get; set; }
        public EventHandler ButtonClicked { get; set; }
        string _imgSource { get; set; }
        public string ImgSource
        {
            get
            {
                return _imgSource;
            }
            set
            {
                _imgSource = value;
                // Setting ImgSource also pushes the string straight to the BannerImage element.
                BannerImage.Source = value;
            }
        }
        public string VideoSource { get; set; }
        public async void HandlePresented()
        {
            SetBgAnimated();
            // Waits three seconds after starting the 200 ms background fade before the video or
            // the button reveal begins.
            await Task.Delay(3000);
            if (!string.IsNullOrWhiteSpace(VideoSource))
            {
                videoPlayer.Source = FormsVideoLibrary.VideoSource.FromUri(VideoSource);
                // The player starts transparent with the loader shown; the status handler reveals
                // it once it reports Playing.
                videoPlayer.Opacity = 0;
                VideoPlayerContentView.Content = videoPlayer;
                LoaderView.IsVisible = true;
                videoPlayer.Play();
            }
            else
            {
                Animate();
            }
        }
        private void SetBgAnimated()
        {
            Animation animation = new Animation();
            Animation bgFadeIn = new Animation(d => BgView.Opacity = d, 0, 1);
            animation.Add(0, 0.4, bgFadeIn);
            // Runs at a 16 ms rate over 200 ms; the fade takes the first 40%, so the background is
            // fully opaque after 80 ms.
            animation.Commit(this, "FirstAnimation", 16, 200);
        }

        private void Animate()
        {
            Animation animation = new Animation();
            // Over 700 ms, the row grows from 0 to 60 and padding from 5 to 15 during the first
            // 280 ms, then the buttons fade in from 420 ms to the end; the container is made
            // visible in the row animation's finished callback.
            Animation rowCreate = new Animation(d => ButtonRow.Height = d, 0, 60, finished: () =>
            {
                ButtonContainer.IsVisible = true;
            });
            animation.Add(0, 0.4, rowCreate);
            Animation padding = new Animation(d => MainGrid.Padding = d, 5, 15);
            animation.Add(0, 0.4, padding);        
            Animation buttonFadeIn = new Animation(d => ButtonContainer.Opacity = d, 0, 1);
            animation.Add(0.6, 1, buttonFadeIn);
            // Uses the same animation name as SetBgAnimated on the same owner, so it replaces that
            // animation if it is still running.
            animation.Commit(this, "FirstAnimation", 16, 700);
        }

        private void Handle_Clicked(object sender, EventArgs e)
        {
            ButtonClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Resets to the values the animations start from, so HandlePresented can replay the whole
        /// sequence.
        /// </summary>
        public void ReInitializeProperties()
        {
            MainGrid.Padding = 5;
            ButtonRow.Height = 0;
            ButtonContainer.Opacity = 0;
            BgView.Opacity = 0;
        }

        private void VideoPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == VideoPlayer.StatusProperty.PropertyName)
            {
                // A pause with under 500 ms left counts as the end of the video; the teardown and
                // reveal are posted to the main thread.
                if (videoPlayer.Status == VideoStatus.Paused && videoPlayer.TimeToEnd < TimeSpan.FromMilliseconds(500))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        videoPlayer.IsVisible = false;
                        VideoPlayerContentView.Opacity = 0;
                        VideoPlayerContentView.Content = null;
                        Animate();
                    });
                    return;
                }
                // Playback has started, so the loader gives way to the now visible player.
                if (videoPlayer.Status == VideoStatus.Playing)
                {
                    LoaderView.IsVisible = false;
                    VideoPlayerContentView.Opacity = 1;
                    videoPlayer.Opacity = 1;
                    videoPlayer.IsVisible = true;
                }
            }
        }
    }
}
