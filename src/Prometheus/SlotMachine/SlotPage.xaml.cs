/*
 * Runs a modal slot-wheel game page. The constructor loads the WheelData through Refresh, starts a
 * repeating pulse on the spin button and, once the page has appeared, mounts the wheel view and
 * may play an advert video in a popup. A tap on the spin button fades the overlay and then spins
 * the wheel. When the wheel reports that its game has ended, HandleGameEnded posts the end of the
 * play to the server and, on success, shows either a winning popup or a no-win alert. CanPop gates
 * both the hardware back button and the visibility of the back bar button, and it is false only
 * while a spin is running.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FormsVideoLibrary;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.SlotMachine.Core;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.SlotMachine
{
	public partial class SlotPage : Valsaria.UI.Pages.LoadingPage
	{
	    /// <summary>
	    /// When true, GoBack asks the user to confirm before leaving; the constructor sets it to
	    /// true.
	    /// </summary>
	    public bool AskForConfirm { get; set; } = false;

	    bool _canPop { get; set; }
	    /// <summary>
	    /// The button update is marshalled to the main thread because the setter is also called
	    /// from event callbacks; the bar image changes only when popping becomes allowed.
	    /// </summary>
	    public bool CanPop
	    {
	        get => _canPop;
	        set
	        {
	            _canPop = value;
                Device.BeginInvokeOnMainThread(() =>
                {
                    ButtonView.IsVisible = _canPop;
                    if (_canPop)
                    {
                        BarButton.ImageSource = "backNav.png";
                    }
                });
	        }
	    }

        public string IdGiocata { get; set; }
        double _savedH { get; set; }
        double _savedW { get; set; }

        /// <summary>
        /// Forwards to the wheel view; Refresh resets it to -1 on every data load.
        /// </summary>
        public int SpinNumber
        {
            get => SlotView.SpinNumber;
            set
            {
                SlotView.SpinNumber = value;
            }
        }
        public EventHandler GameEnded { get; set; }

        private WheelData Data { get; set; }

        /// <summary>
        /// Background taps do not close this popup, so it is removed only by the player's near-end
        /// pause handler.
        /// </summary>
        TychePopup _advVideoPopup { get; set; } = new TychePopup
        {
            CloseWhenBackgroundIsClicked = false,
            BackgroundColor = Color.Black,
        };

        VideoPlayer _advVideoPlayer { get; set; } = new VideoPlayer
        {
            AreTransportControlsEnabled = false,
            AutoPlay = false,
        };

        /// <summary>
        /// Created once and reused: it is attached to SlotContentView after the page appears and
        /// again after each play-again load.
        /// </summary>
        public SlotWheelContentView SlotView { get; private set; } = new SlotWheelContentView();

        public SlotPage(WheelData data)
        {
            InitializeComponent();

            CanPop = true;

            Refresh(data);

            Pulse();

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Spin;
            SpinButton.GestureRecognizers.Add(tapGestureRecognizer);

            // Back navigation is re-enabled before the end-of-play request is sent.
            this.SlotView.GameEnded += (sender, args) =>
            {
                CanPop = true;
                this.HandleGameEnded();
            };

            // Waits half a second after the page appears before mounting the wheel, then shows the
            // advert if the data carries a link.
            DidAppear += async (sender, e) =>
            {
                await Task.Delay(500);
                SlotContentView.Content = SlotView;
                ShowAdVideo();
            };

            // A pause that comes within the last 500 ms of the video counts as the end of
            // playback, and the popup is closed on the main thread.
            _advVideoPlayer.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == VideoPlayer.StatusProperty.PropertyName &&
                    _advVideoPlayer.Status == VideoStatus.Paused &&
                    _advVideoPlayer.TimeToEnd < TimeSpan.FromMilliseconds(500))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(_advVideoPopup);
                    });
                }
            };

            AskForConfirm = true;
            _advVideoPopup.Content = _advVideoPlayer;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            _savedH = height;
            _savedW = width;

            // Wheel size follows page height only, keeping a fixed 1470:897 width-to-height ratio.
            // For example, a page 1134 high gives a wheel 897 high and 1470 wide, and a spin
            // button that is a 378 by 378 square.
            SlotContentView.HeightRequest = GetSlotHeight(height);
            SlotContentView.WidthRequest = GetSlotWidth(height);

            SlotView.HeightRequest = GetSlotHeight(height);
            SlotView.WidthRequest = GetSlotWidth(height);

            SpinButton.HeightRequest = height / 3;
            SpinButton.WidthRequest = height / 3;

        }

        private void Spin(object sender, EventArgs e) { PerformSpin(); }

        private void PerformSpin()
        {
            // Taps are ignored until the wheel view reports that it is ready; HandleGameEnded
            // clears this flag again after each game.
            if (SlotView.WheelReady == false)
            {
                return;
            }
            var firstAnimation = new Animation();
            // Fades the overlay from opaque to clear over 200 ms at 16 ms frames. The overlay is
            // hidden and disabled, and the wheel spun, only when the fade finishes, so the wheel
            // never starts under a visible overlay.
            var animation = new Animation(d => OverLay.Opacity = d, 1.0, 0.0);

            firstAnimation.Add(0, 1, animation);

            // Back navigation stays blocked from the start of the fade until the wheel raises
            // GameEnded.
            CanPop = false;

            firstAnimation.Commit(this, "SecondAnimation", 16, 200, finished: (d, b) =>
            {
                OverLay.IsVisible = false;
                OverLay.IsEnabled = false;
                SlotView.Spin();
            });
        }

        /// <summary>
        /// Posts an end_play action for the current IdGiocata to api_slot.php and runs continueWith
        /// only when the response Success equals 1. An API error or a transport error shows a
        /// message and pops the modal page instead. The global loading flag is set for the request
        /// and cleared in both handlers.
        /// </summary>
        private void SetEffettivo(Action continueWith)
        {
            Prometheus.AppIsLoading = true;

            var http = new HttpHelper();

            var parameters = new Dictionary<string, string>
            {
                { "action", "end_play" }
            };

            var extraHeaders = new Dictionary<string, string>
            {
                { "id_giocata", IdGiocata }
            };

            http.Post<Valsaria.Utils.HttpResponse>(
                "api_slot.php",
                parameters,
                extraHeaders,
                null);

            http.OnResult += async (sender, e) =>
            {
                Prometheus.AppIsLoading = false;

                var result = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e;
                var response = result.response;

                if(response.Success == 1)
                {
                    continueWith?.Invoke();
                }
                else
                {
                    await Prometheus.DisplayError(response.Error);
                    await Navigation.PopModalAsync();
                }
            };

            http.OnError += async (sender, e) =>
            {
                Prometheus.AppIsLoading = false;

                await Prometheus.DisplayUnknownError(e);
                await Navigation.PopModalAsync();
            };
        }

        /// <summary>
        /// Alternates the spin button's scale between 1 and 1.2 every 800 ms by calling itself
        /// again after each ScaleTo completes. The next target depends on the current scale: above
        /// 1 it shrinks back to 1, otherwise it grows to 1.2.
        /// </summary>
        private void Pulse()
        {
            var scale = SpinButton.Scale;
            var size = scale > 1 ? 1 : 1.2;
            var animation = SpinButton.ScaleTo(size, 800);
            animation.ContinueWith(arg => Pulse());
        }


        private double GetSlotHeight(double pageHeight) => 897 * pageHeight / 1134;
        private double GetSlotWidth(double pageHeight) => 1470 * pageHeight / 1134;

        private void HandleGameEnded()
        {
            // Blocks further spins until new data is loaded or the page closes.
            SlotView.WheelReady = false;

            SetEffettivo(async () =>
            {
                // Read once here, so both the popup and its dismiss handler use this play's value.
                var canPlayAgain = Data.PlayAgain;

                if (Data.WinningBanner != null && Data.WinningBanner.Count > 0)
                {
                    var winPopup = new WinningPopUp(Data.WinningBannerObject[0], canPlayAgain, this);

                    winPopup.OnDismiss += async (sender2, e2) =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(sender2 as PopupPage);

                        // A dismiss with null arguments while another play is allowed starts a new
                        // play. Any other dismiss closes the modal, sets the global ShowPopUp flag
                        // and returns to the root page.
                        if (e2 == null && canPlayAgain)
                        {
                            HandlePlayAgain();
                        }
                        else
                        {
                            await ControllerPage.CloseModalPage();
                            global::Prometheus.Core.Configs.ShowPopUp = true;
                            ControllerPage.ReturnToRootPage(false, false);
                        }
                    };

                    await PopupNavigation.Instance.PushAsync(winPopup, true);
                }
                else
                {
                    var playAgain = false;

                    // With plays left, the alert offers to play again and shows the remaining
                    // count; otherwise it only offers to close, so playAgain stays false.
                    if (Data.PlayAgain)
                    {
                        playAgain = await Prometheus.DisplayAlert(
                            "😟 Non hai vinto",
                            "Riprova sarai più fortunato.\nHai ancora n." + Data.QuanteAncora + " giocate a disposizione",
                            "GIOCA ANCORA",
                            "CHIUDI");
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(
                            "😟 Non hai vinto",
                            "La prossima volta sarai più fortunato.",
                            "",
                            "CHIUDI");
                    }

                    if (playAgain)
                    {
                        HandlePlayAgain();
                    }
                    else
                    {
                        await ControllerPage.CloseModalPage();
                        global::Prometheus.Core.Configs.ShowPopUp = true;
                        ControllerPage.ReturnToRootPage(false, false);
                    }

                }
            });
        }

        private async void HandleCollectPrize(BannerImage winner)
        {
            await Navigation.PopModalAsync();
            await Task.Delay(500);
        }

        private void HandlePlayAgain()
        {
            // On success the page is refreshed in place and the overlay is restored to opaque and
            // enabled, so the next tap fades it again.
            Action<WheelData> _playAgainSuccess = (data) =>
            {
                this.Refresh(data);
                SlotView.IsVisible = true;
                SlotContentView.Content = SlotView;
                OverLay.IsVisible = true;
                OverLay.IsEnabled = true;
                OverLay.Opacity = 1;
            };

            Action<Exception> _playAgainError = async (ex) =>
            {
                // An exception with the message api_error carries the server's text in
                // InnerException. Anything else, including null, goes to the generic error
                // display, and the modal is closed in both cases.
                if (ex != null && ex.Message == "api_error" && ex.InnerException != null)
                {
                    await Prometheus.DisplayError(ex.InnerException.Message);
                }
                else
                {
                    await Prometheus.DisplayUnknownError(ex);
                }
                await ControllerPage.CloseModalPage();
            };

            // Reloads play data for the same instant-win id taken from the current Data.
            SlotHelper.LoadPlayData(Data.IdInstantWin, _playAgainSuccess, _playAgainError);
        }

        async void GoBack(object sender, EventArgs e)
        {
            if (this.AskForConfirm)
            {
                var confirmExit = await Prometheus.DisplayAlert("Attenzione", "Sei sicuro di voler uscire da questa pagina?", "Esci", "Annulla");
                if (!confirmExit) return;
            }

            await ControllerPage.CloseModalPage();
        }

        /// <summary>
        /// While popping is blocked this returns true, which consumes the back press; otherwise the
        /// platform default handles it.
        /// </summary>
        protected override bool OnBackButtonPressed() => (CanPop) ? base.OnBackButtonPressed() : !CanPop;

        private async void ShowAdVideo()
        {
            // AdvVideoLink is cleared after playback starts, so the advert plays only once per
            // data load even if the page appears again.
            if (Data != null && !string.IsNullOrWhiteSpace(Data.AdvVideoLink))
            {
                _advVideoPlayer.Source = VideoSource.FromUri(Data.AdvVideoLink);
                await PopupNavigation.Instance.PushAsync(_advVideoPopup);
                _advVideoPlayer.Play();
                Data.AdvVideoLink = null;
            }
        }


        /// <summary>
        /// Replaces the stored data and play id, passes the data to the wheel view as its banners
        /// and resets its spin number before redrawing.
        /// </summary>
        public void Refresh(WheelData data)
        {
            IdGiocata = data.IdGiocata;
            Data = data;

            SlotView.Banners = data;
            SlotView.SpinNumber = -1;
            SlotView.Refresh();
        }
	}
}
