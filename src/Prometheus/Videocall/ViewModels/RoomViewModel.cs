/*
 * Runs the client side of a live video room: it joins a messaging channel, keeps the session alive
 * with a ping watchdog, and lets the user ask to speak live or place a one-to-one call. The
 * constructor wires UI commands and the IAgoraService; Init then logs into a fresh
 * IAgoraRtmService, creates the channel, and a successful join asks for the member list. An empty
 * room ends the session at once; otherwise StartHandshakeTask waits until the first message
 * arrives, and that message starts StartPingTask. The ping loop shares IsWaitingtoCall, risposto,
 * StartChiamaExecute, TentativiChiamata and IdCallPartecipa with the UI commands, and uses them to
 * poll the call endpoint. OnEndSession and the call-start path both cancel tokenSource2, which
 * stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Popups;
using Prometheus.Rtm;
using Prometheus.UtilityPages;
using Prometheus.Videocall.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Valsaria.Utils;
namespace Prometheus.Videocall.ViewModels
{
    /// <summary>
    /// Construct it only after AgoraConsts.CurrentVideoLive is set, because the constructor reads
    /// it, then call Init to join the channel; teardown goes through OnEndSession.
    /// </summary>
    public class RoomViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by OnEndSession and by the call-start path so that teardown in OnEndSession runs
        /// once; Init clears it again.
        /// </summary>
        bool _isEnded;
        IAgoraService _agoraService;

        IAgoraRtmService _agoraRtmService;

        /// <summary>
        /// Written with DateTime.Now.Ticks on each PING_LIVE message. It starts at 0, so until the
        /// first ping arrives every check by the ping loop counts as a miss.
        /// </summary>
        public long lastPingTicks;
        /// <summary>
        /// Count of consecutive two-second checks without a fresh ping; a good check resets it to
        /// 0, and a fourth miss in a row (value 4 &gt; 3) ends the session.
        /// </summary>
        public int lostPings;
        /// <summary>
        /// True from a confirmed request in Partecipa until it is answered or cancelled. While
        /// true, Partecipa acts as cancel, PING_LIVE leaves BtnPartecipa alone, and in live mode
        /// the ping loop re-sends ENQUEUE on each good check.
        /// </summary>
        bool IsWaitingtoCall;
        /// <summary>
        /// Set by the first non-null channel message; StartHandshakeTask polls it, and checking it
        /// before setting it keeps StartPingTask from being started twice by this class.
        /// </summary>
        bool _handShaked;
        /// <summary>
        /// Latch for LIVE_CLOSED, so only the first such message schedules teardown and the closing
        /// alert.
        /// </summary>
        bool _sessionHended;
        /// <summary>
        /// Kept after the accept prompt is shown so that a later PARTECIPA_ENDED can close it if
        /// the user never answered.
        /// </summary>
        AcceptCancelTextPopup callTxtPopup;
        /// <summary>
        /// Together with StartChiamaExecute, gates call polling in the ping loop: polling runs only
        /// while StartChiamaExecute is true and risposto is false, and every final outcome sets
        /// risposto back to true.
        /// </summary>
        bool risposto;
        /// <summary>
        /// Raised by one on each ping-loop check while polling. A value of 1 with no id allows the
        /// first request, and once the result handler sees more than 12 it gives up, which is about
        /// 13 checks of roughly two seconds each.
        /// </summary>
        public int TentativiChiamata;
        public bool StartChiamaExecute { get; set; }
        public string CallToActionUrl = "";
        /// <summary>
        /// Shared by the ping loop and its Task.Run. OnEndSession, a fourth lost ping and a started
        /// call all cancel it, and this class never replaces it.
        /// </summary>
        CancellationTokenSource tokenSource2 = new CancellationTokenSource();
        /// <summary>
        /// Lets the first make_call_client request go out before any call id exists; the request
        /// block clears it as soon as it sends.
        /// </summary>
        bool PrimoGiro = true;
        /// <summary>
        /// Call id returned by make_call_client. An empty value means no call has been created yet,
        /// which both the polling gate and HangupgTask test.
        /// </summary>
        string IdCallPartecipa = "";
        /// <summary>
        /// Recall and Squilla hold the string flags that HangupgTask puts into the
        /// cancel_call_client request.
        /// </summary>
        public string Recall { get; set; } = "";
        public string Squilla { get; set; } = "";

        #region Properties

        bool _isAudioMute;
        public bool IsAudioMute
        {
            get => _isAudioMute;
            set => SetProperty(ref _isAudioMute, value);
        }
        bool _isVideoMute;
        public bool IsVideoMute
        {
            get => _isVideoMute;
            set => SetProperty(ref _isVideoMute, value);
        }
        bool _isSpeakerEnabled = true;
        public bool IsSpeakerEnabled
        {
            get => _isSpeakerEnabled;
            set => SetProperty(ref _isSpeakerEnabled, value);
        }
        bool _isInteractive = true;
        public bool IsInteractive
        {
            get => _isInteractive;
            set => SetProperty(ref _isInteractive, value);
        }
        bool _isCallInProgress;
        public bool IsCallInProgress
        {
            get => _isCallInProgress;
            set => SetProperty(ref _isCallInProgress, value);
        }
        bool _isQueueProgress;
        public bool IsQueueInProgress
        {
            get => _isQueueProgress;
            set => SetProperty(ref _isQueueProgress, value);
        }
        bool _isCameraSwitched;
        public bool IsCameraSwitched
        {
            get => _isCameraSwitched;
            set => SetProperty(ref _isCameraSwitched, value);
        }

        bool _isEnabledCallToAction;
        public bool IsEnabledCallToAction
        {
            get => _isEnabledCallToAction;
            set => SetProperty(ref _isEnabledCallToAction, value);
        }
        bool _isEnabledPartecipa;
        public bool IsEnabledPartecipa
        {
            get => _isEnabledPartecipa;
            set => SetProperty(ref _isEnabledPartecipa, value);
        }
        bool _PartecipaLive;
        public bool PartecipaLive
        {
            get => _PartecipaLive;
            set => SetProperty(ref _PartecipaLive, value);
        }
        bool _isEnabledAbbandona;
        public bool IsEnabledAbbandona
        {
            get => _isEnabledAbbandona;
            set => SetProperty(ref _isEnabledAbbandona, value);
        }

        string _BtnCallToAction;
        public string BtnCallToAction
        {
            get => _BtnCallToAction;
            set => SetProperty(ref _BtnCallToAction, value);
        }

        string _BtnPartecipa;
        public string BtnPartecipa
        {
            get => _BtnPartecipa;
            set => SetProperty(ref _BtnPartecipa, value);
        }

        /// <summary>
        /// Bound text for the queue view; UpdateQueueLabel rewrites it from UserBeforeMeInTheQueue.
        /// </summary>
        string _queueMessage = "Sei in coda";
        public string QueueMessage
        {
            get => _queueMessage;
            set => SetProperty(ref _queueMessage, value);
        }
        /// <summary>
        /// Overwritten by each QUEUED_USERS message.
        /// </summary>
        public int QueuedUsers { get; private set; }

        bool _isVisibleRemoteVideo;
        public bool IsVisibleRemoteVideo
        {
            get => _isVisibleRemoteVideo;
            set => SetProperty(ref _isVisibleRemoteVideo, value);
        }

        bool _isVisibleLocalVideo;
        public bool IsVisibleLocalVideo
        {
            get => _isVisibleLocalVideo;
            set => SetProperty(ref _isVisibleLocalVideo, value);
        }
        /// <summary>
        /// Lowered by one each time a DEQUEUE names another user, after which UpdateQueueLabel
        /// refreshes the text.
        /// </summary>
        public int UserBeforeMeInTheQueue { get; private set; }

        string outgoingText;
        public string OutGoingText
        {
            get => outgoingText;
            set => SetProperty(ref outgoingText, value);
        }
        public ICommand SendCommand { get; set; }
        #endregion

        #region Commands
        public Command EndSessionCommand { get; }
        public Command AudioMuteCommand { get; }
        public Command VideoMuteCommand { get; }
        public Command SpeakerCommand { get; }
        public Command SwitchCameraCommand { get; }
        public Command VideoTapCommand { get; }
        public Command PartecipaCommand { get; }
        public Command AbbandonaCommand { get; }
        public Command HangUpCommand { get; }

        public Command LeaveQueueCommand { get; }
        public Command SendMessageCommand { get; }
        #endregion



        #region Constructor
        /// <summary>
        /// Every command runs on the UI thread through Xamarin Forms commands. IsInteractive copies
        /// the live's current setting, and later ENABLE_INTERACTIVE or DISABLE_INTERACTIVE messages
        /// overwrite both.
        /// </summary>
        public RoomViewModel()
        {
            HangUpCommand = new Command(OnHangUp);
            EndSessionCommand = new Command(OnEndSession);
            AudioMuteCommand = new Command(OnAudioMute);
            VideoMuteCommand = new Command(OnVideoMute);
            SpeakerCommand = new Command(OnSpeaker);
            SwitchCameraCommand = new Command(SwitchCamera);
            VideoTapCommand = new Command(TapVideo);
            PartecipaCommand = new Command(Partecipa);
            AbbandonaCommand = new Command(Abbandona);
            LeaveQueueCommand = new Command(LeaveQueue);

            this.IsInteractive = AgoraConsts.CurrentVideoLive.Interactive;

            IsCallInProgress = false;
            IsQueueInProgress = false;
            IsVisibleLocalVideo = false;
            IsVisibleRemoteVideo = true;
            OutGoingText = null;
            SendCommand = new Command(InviaMessaggio);
            // The media service comes from DependencyService and is subscribed to disconnect and
            // new-stream events, whose handlers in this class do nothing.
            if (_agoraService == null)
            {
                _agoraService = DependencyService.Get<IAgoraService>();
                _agoraService.OnDisconnected += OnDisconnected;
                _agoraService.OnNewStream += OnNewStream;
            }
        }
        #endregion

        /// <summary>
        /// Sends the bound text as a MESSAGE_SEND chat message only when it is non-empty and the
        /// RTM service exists. It then clears OutGoingText through the property, so the entry box
        /// empties; incoming chat only reaches the view as MESSAGE_APPROVED through OnChatMessage.
        /// </summary>
        private async void InviaMessaggio(object param)
        {
            if (outgoingText != null && outgoingText != "" && _agoraRtmService != null)
            {
                var msg = new AgoraRtmMessage()
                {
                    MessageType = nameof(AgoraRtmMessageType.MESSAGE_SEND),
                    Message = outgoingText
                };
                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                OutGoingText = "";
            }
        }




        /// <summary>
        /// After confirmation it stops publishing with Partecipa(false), hides the local preview
        /// and disables this button. It then tells the channel PARTECIPA_ENDED. Since
        /// IsEnabledAbbandona becomes false, the next PING_LIVE may enable the Partecipa button
        /// again.
        /// </summary>
        private async void Abbandona(object param)
        {
            if (await Prometheus.DisplayAlert("Vuoi chiudere la chiamata?", "Clicca conferma per chiudere la chiamata in diretta", "Conferma", "Annulla", AlertKind.Undefined))
            {
                IsVisibleLocalVideo = false;
                _agoraService.Partecipa(false);
                IsEnabledAbbandona = false;
                var msg = new AgoraRtmMessage()
                {
                    MessageType = AgoraRtmMessageType.PARTECIPA_ENDED.ToString()
                };
                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);

            }

        }

        /// <summary>
        /// Starts publishing, swaps the Partecipa and Abbandona buttons, shows the local preview
        /// and announces PARTECIPA_STARTED. These are the same steps as the accept branch of the
        /// START_CALL handler.
        /// </summary>
        private async void StartCall()
        {
            _agoraService.Partecipa(true);
            IsEnabledPartecipa = false;
            IsEnabledAbbandona = true;
            IsVisibleLocalVideo = true;
            var msg = new AgoraRtmMessage()
            {
                MessageType = AgoraRtmMessageType.PARTECIPA_STARTED.ToString()
            };
            _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
        }

        /// <summary>
        /// Acts as a toggle on IsWaitingtoCall. With no pending request, the first prompt appears
        /// only when PartecipaLive is true, because &amp;&amp; evaluates the prompt after the flag.
        /// The second prompt appears only when PartecipaLive is false, so cancelling the first
        /// never shows the second. In live mode a confirmed request sends ENQUEUE; in call mode it
        /// arms polling by clearing risposto and setting StartChiamaExecute. With a request
        /// pending, a confirmed cancel sends DEQUEUE in live mode, or goes through
        /// HangupgTask(true) otherwise.
        /// </summary>
        private async void Partecipa(object param)
        {

            if (IsWaitingtoCall == false)
            {
                if (PartecipaLive && await Prometheus.DisplayAlert("Vuoi parlare in diretta?", "Solo noi potremo vederti, mentre l'audio sarà ascoltato da tutti.", "Conferma", "Annulla", AlertKind.Undefined))
                {

                    // Chiamata Richiesta
                    IsWaitingtoCall = true;
                    BtnPartecipa = "Richiesta Inviata - Annulla";
                    if (PartecipaLive)
                    {
                        var msg = new AgoraRtmMessage()
                        {
                            MessageType = nameof(AgoraRtmMessageType.ENQUEUE)
                        };
                        _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                    } else
                    {
                        risposto = false;
                        StartChiamaExecute = true;
                    }


                }
                else if (!PartecipaLive && await Prometheus.DisplayAlert("Conferma la chiamata", "La chiamata sarà inoltrata a un nostro operatore", "Conferma", "Annulla", AlertKind.Undefined))
                {
                    // Chiamata
                    TentativiChiamata = 0;
                    IsWaitingtoCall = true;
                    BtnPartecipa = "Richiesta Inviata - Annulla";
                    if (PartecipaLive)
                    {
                        var msg = new AgoraRtmMessage()
                        {
                            MessageType = nameof(AgoraRtmMessageType.ENQUEUE)
                        };
                        _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                    } else
                    {
                        risposto = false;
                        StartChiamaExecute = true;
                    }


                }
            }
            else
            {
                if (await Prometheus.DisplayAlert("Sei sicuro di annullare la richiesta?", "Clicca Conferma per annullare la richiesta.", "Conferma", "Annulla", AlertKind.Undefined))
                {
                    if (PartecipaLive)
                    {

                        IsWaitingtoCall = false;
                        var msg = new AgoraRtmMessage()
                        {
                            MessageType = nameof(AgoraRtmMessageType.DEQUEUE)
                        };
                        _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                    } else
                    {
                        HangupgTask(true);
                    }
                }
            }

        }
        /// <summary>
        /// The view passes the tapped AgoraVideoView as the command parameter; any other parameter
        /// is ignored. Each tap flips that view between Fit and Fill.
        /// </summary>
        private void TapVideo(object param)
        {
            if (param is AgoraVideoView view)
                view.Mode = view.Mode == VideoDisplayMode.Fit ? VideoDisplayMode.Fill : VideoDisplayMode.Fit;
        }

        /// <summary>
        /// IsCameraSwitched only tracks how many times the camera was toggled (odd or even); the
        /// service does the switch itself.
        /// </summary>
        private void SwitchCamera(object param)
        {
            IsCameraSwitched = !IsCameraSwitched;
            _agoraService.ToggleCamera();
        }

        /// <summary>
        /// OnSpeaker, OnAudioMute and OnVideoMute each flip the bound flag first and then pass the
        /// new value to the service, so the button state and the engine stay paired.
        /// </summary>
        private void OnSpeaker(object param)
        {
            IsSpeakerEnabled = !IsSpeakerEnabled;
            _agoraService.SetSpeakerEnabled(IsSpeakerEnabled);
        }

        private void OnAudioMute(object param)
        {
            IsAudioMute = !IsAudioMute;
            _agoraService.SetAudioMute(IsAudioMute);
        }

        private void OnVideoMute(object param)
        {
            IsVideoMute = !IsVideoMute;
            _agoraService.SetVideoMute(IsVideoMute);
        }
        /// <summary>
        /// Stops publishing if the media service exists, leaves call and queue modes, restores
        /// IsInteractive from the live's setting and announces HANGUP. It raises OnCallOne2OneEnded
        /// last, after a 500 ms pause on Android only. A HANGUP message for this user and
        /// LeaveQueue both end up here.
        /// </summary>
        private async void OnHangUp(object param)
        {
            if (_agoraService != null)
            {
                _agoraService.Partecipa(false);
            }

            IsCallInProgress = false;
            IsQueueInProgress = false;
            IsInteractive = AgoraConsts.CurrentVideoLive.Interactive;
            var msg = new AgoraRtmMessage()
            {
                MessageType = nameof(AgoraRtmMessageType.HANGUP)
            };
            this._agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);

            if (Device.RuntimePlatform == Device.Android)
            {
               await Task.Delay(500);
            }
            OnCallOne2OneEnded?.Invoke(this, new System.EventArgs() );
        }

        /// <summary>
        /// Cancelling the token comes before the _isEnded check, so even a repeated call stops the
        /// ping loop. The rest of the teardown runs once: it ends media, leaves the channel, logs
        /// out and unhooks handlers.
        /// </summary>
        private void OnEndSession(object param)
        {
            tokenSource2.Cancel();
            if (_isEnded)
            {
                return;
            }

            _isEnded = true;

            if (_agoraService != null)
            {
                _agoraService.EndSession();
            }

            if (_agoraRtmService != null)
            {
                _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                _agoraRtmService.Logout();
            }

            Deinit();
            // A null or true parameter closes the modal page unless Prometheus.CloseAgora is set,
            // and any exception from closing is swallowed. A false parameter skips closing but
            // still reaches the root-page push below.
            if ( param == null || (param is bool && ((bool) param)) )
            {
                if (!Prometheus.CloseAgora)
                {
                    try
                    {
                        Navigation.ControllerPage.CloseModalPage();
                    } catch
                    {

                    }
                }
            }
            // Unless CloseAgora is set, the app is re-rooted on a themed DynamicBlockPage built
            // for the homelivevideo block.
            if (!Prometheus.CloseAgora)
            {
                if (Prometheus.CloseAgora == false)
                {
                    {
                        Page pagina = new DynamicBlockPage(null, "homelivevideo", "0", "", true).GetThemedPage();
                        Navigation.ControllerPage.PushNewRootPage(pagina);
                    }
                }
            }
        }

        /// <summary>
        /// Clears _isEnded and sets the title. Only when no RTM service exists yet, it builds a new
        /// instance on the main thread, hooks the handlers and logs in with the user's token and
        /// channel name. Login success shows the loading state and creates the live's channel; the
        /// resulting join event drives the rest of startup. The onError callback is empty here.
        /// </summary>
        public void Init()
        {
            _isEnded = false;


            Title = AgoraConsts.CurrentVideoLive.LiveTitle;
            if (_agoraRtmService == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _agoraRtmService = DependencyService.Get<IAgoraRtmService>(DependencyFetchTarget.NewInstance);
                    _agoraRtmService.Init();
                    _agoraRtmService.OnLoggedStatus += _agoraRtmService_OnLoggedStatus;

                    _agoraRtmService.OnMessageReceived += _agoraRtmService_OnMessageReceived;
                    _agoraRtmService.OnJoinChannel += _agoraRtmService_OnJoinChannel;
                    _agoraRtmService.OnLeaveChannel += _agoraRtmService_OnLeaveChannel;
                    _agoraRtmService.OnGetMembers += _agoraRtmService_OnGetMembers;

                    _agoraRtmService.Login(
                        AgoraConsts.UserToken.Token,
                        AgoraConsts.UserToken.ChannelName,
                        onCompletion: () =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsLoading?.Invoke(this, true);
                                Prometheus.AppIsLoading = true;
                                _agoraRtmService.CreateChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                            });


                        }, onError: () =>
                        {


                        });
                });


            }
        }

        /// <summary>
        /// Runs on the main thread: teardown with page close, then a fix_online request whose
        /// result is not awaited or read, then a message. Mode "0" (empty room, handshake timeout
        /// path) shows Configs.TestoLive as a warning; any other value, such as "1" from lost
        /// pings, shows the generic "live ended" alert.
        /// </summary>
        private void EndSession(string mode)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                OnEndSession(true);

                HttpHelper http = new HttpHelper();
                http.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                {
                    { "action", "fix_online" }
                });

                if (mode == "0")
                    await Prometheus.DisplayWarning(Configs.TestoLive, null);
                else
                    await Prometheus.DisplayAlert("Diretta Video", "La diretta video è terminata", "Chiudi", AlertKind.Generic);
            });
        }

        /// <summary>
        /// Reached after a successful join. With zero members (userCount &lt; 1) the live is
        /// treated as absent and the session ends with mode "0"; with one or more it waits for the
        /// handshake. The success flag is not read.
        /// </summary>
        private void _agoraRtmService_OnGetMembers(bool success, int userCount)
        {
            if (userCount < 1)
            {
                this.EndSession("0");
            }
            else
            {
                StartHandshakeTask();
            }
        }

        /// <summary>
        /// Polls _handShaked every 100 ms for at most 200 rounds, about 20 seconds. If no message
        /// has arrived by then, it shows Configs.TestoLive and tears down; otherwise it clears the
        /// loading state on the main thread.
        /// </summary>
        void StartHandshakeTask()
        {
            Task.Run(async () =>
            {
                for (int maxAttempt = 200; !_handShaked && maxAttempt > 0; maxAttempt--)
                {
                    await Task.Delay(100);
                }

                if (!_handShaked)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Prometheus.DisplayWarning(Configs.TestoLive, null);
                        OnEndSession(true);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsLoading?.Invoke(this, false);

                        Prometheus.AppIsLoading = false;
                    });
                }



            });
        }



        /// <summary>
        /// Resets the app-wide flags for the call page and notifications, and unhooks four RTM
        /// handlers so a torn-down model stops reacting to channel traffic.
        /// </summary>
        void Deinit()
        {
            Prometheus.isVideoCallPageOpening = false;
            Prometheus.HideNotifications = false;
            if (_agoraRtmService != null)
            {
                _agoraRtmService.OnLoggedStatus -= _agoraRtmService_OnLoggedStatus;

                _agoraRtmService.OnMessageReceived -= _agoraRtmService_OnMessageReceived;
                _agoraRtmService.OnJoinChannel -= _agoraRtmService_OnJoinChannel;
                _agoraRtmService.OnLeaveChannel -= _agoraRtmService_OnLeaveChannel;
            }
        }

        private void _agoraRtmService_OnLoggedStatus(bool obj)
        {
        }

        /// <summary>
        /// Any non-null message counts as the handshake and starts the ping loop once. Branches
        /// that target one user compare message.User or message.UserAccountName with this user's
        /// channel name, and ignore messages meant for others. A null message returns before any
        /// branch runs.
        /// </summary>
        private async void _agoraRtmService_OnMessageReceived(string user, AgoraRtmMessage message)
        {
            if (message != null)
            {
                if (this._handShaked == false)
                {
                    this._handShaked = true;
                    StartPingTask();
                }
            }
            else
            {
                return;
            }

            //
            // Chiamata 1P1Con utente
            //
            if (message.MessageType == nameof(AgoraRtmMessageType.START_CALL))
            {
                if (message.User == AgoraConsts.UserToken.ChannelName)
                {
                    if (IsWaitingtoCall)
                    {

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            IsWaitingtoCall = false;
                            callTxtPopup = new AcceptCancelTextPopup("Richiesta accettata", $"Ti ricordiamo che solo noi potremo vederti, mentre l'audio sarà ascoltato da tutti.", "Accetta", "Rifiuta", null);
                            if (await Prometheus.DisplayTxtAlert(callTxtPopup, "Richiesta accettata", $"Ti ricordiamo che solo noi potremo vederti, mentre l'audio sarà ascoltato da tutti.", "Accetta", "Rifiuta", AlertKind.Undefined))
                            {
                                this._agoraService.Partecipa(true);
                                IsEnabledPartecipa = false;
                                IsEnabledAbbandona = true;
                                IsVisibleLocalVideo = true;
                                var msg = new AgoraRtmMessage()
                                {
                                    MessageType = AgoraRtmMessageType.PARTECIPA_STARTED.ToString()
                                };
                                this._agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                            }
                            else
                            {
                                var msg = new AgoraRtmMessage()
                                {
                                    MessageType = AgoraRtmMessageType.START_CALL_REFUSED.ToString()
                                };
                                this._agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                            }

                        });
                    }
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.START_CALL_REFUSED))
            {
                if (message.User == AgoraConsts.UserToken.ChannelName)
                {
                    if (IsWaitingtoCall)
                    {
                        IsWaitingtoCall = false;
                        if (await Prometheus.DisplayAlert("Richiesta rifiutata", "La tua richiesta di parlare in diretta è stata respinta", "Chiudi", ""))
                        {


                        }
                    }
                }
            }

            //
            // Richiesta di default
            //
            else if (message.MessageType == nameof(AgoraRtmMessageType.DEQUEUE))
            {
                if (message.UserAccountName == AgoraConsts.UserToken.ChannelName)
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this._agoraService.Partecipa(true);
                        if (Prometheus.CurrentApplicationStatus != AppStatus.Active)
                        {
                            var title = "Ora puoi parlare!";
                            var msg = "La tua chiamata è stata approvata e ora puoi parlare.";
                            LocalNotificationHelper.Show(title, msg);
                        }
                        var messageLive = new AgoraRtmMessage()
                        {
                            MessageType = nameof(AgoraRtmMessageType.START_CALL)
                        };
                        this._agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, messageLive);
                        IsCallInProgress = true;
                        IsInteractive = false;
                        IsQueueInProgress = false;
                        OnCallOne2OneStarted?.Invoke(this, new EventArgs());
                    });
                }
                else
                {
                    UserBeforeMeInTheQueue -= 1;
                    UpdateQueueLabel();
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.REFUSED))
            {
                if (message.UserAccountName == AgoraConsts.UserToken.ChannelName)
                {
                    await Prometheus.DisplayWarning("La tua richiesta di parlare è stata rifiutata");
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.HANDSHAKE))
            {
                if (message.UserAccountName == AgoraConsts.UserToken.ChannelName)
                {
                    if (this._handShaked == false)
                    {
                        this._handShaked = true;
                        StartPingTask();
                    }
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.HANGUP))
            {
                // The alert is not awaited, so OnHangUp runs while it is still shown.
                if (message.UserAccountName == AgoraConsts.UserToken.ChannelName)
                {
                    Prometheus.DisplayAlert("Chiamata terminata", "La chiamata è stata terminata", "Chiudi", AlertKind.Generic);
                    this.OnHangUp(null);
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.ENABLE_INTERACTIVE))
            {
                AgoraConsts.CurrentVideoLive.Interactive = true;
                IsInteractive = true;
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.DISABLE_INTERACTIVE))
            {
                AgoraConsts.CurrentVideoLive.Interactive = false;
                IsInteractive = false;
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.PING_LIVE))
            {
                // PING_LIVE both feeds the watchdog timestamp and pushes server-driven button
                // state. BtnPartecipa keeps its cancel text while a request is pending, and
                // IsEnabledPartecipa is left alone while Abbandona is enabled, i.e. while this
                // user is speaking.
                lastPingTicks = DateTime.Now.Ticks;
                IsEnabledCallToAction = message.CallToActionEnabled;
                BtnCallToAction = message.BtnCallToAction;
                PartecipaLive = message.PartecipaLive;
                if (!IsWaitingtoCall)
                {
                    BtnPartecipa = message.BtnPartecipa;
                }
                CallToActionUrl = message.CallToActionUrl;
                if (!IsEnabledAbbandona)
                {
                    IsEnabledPartecipa = message.PartecipaEnabled;
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.PARTECIPA_ENDED))
            {
                if (message.User == AgoraConsts.UserToken.ChannelName)
                {

                    // If the accept prompt is still open, the user never answered it, so it is
                    // closed and a missed-call message is shown instead of the thank-you message.
                    Device.BeginInvokeOnMainThread(async () =>
                    {


                        IsVisibleLocalVideo = false;
                        _agoraService.Partecipa(false);
                        IsEnabledAbbandona = false;
                        if (callTxtPopup != null && callTxtPopup.Opened)
                        {
                            Prometheus.CloseTxtAlert(callTxtPopup);
                            await Prometheus.DisplayAlert("Chiamata terminata", "Ti abbiamo chiamato ma non eri in linea", "Chiudi", "");
                        }
                        else
                        {
                            await Prometheus.DisplayAlert("Chiamata terminata", "Grazie di aver partecipato!", "Chiudi", "");
                        }
                    });
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.LIVE_CLOSED))
            {
                // The latch is set before the main-thread post, so further LIVE_CLOSED messages
                // are ignored while teardown is pending.
                if (!this._sessionHended)
                {
                    this._sessionHended = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (this._sessionHended)
                        {
                            OnEndSession(true);
                            await Prometheus.DisplayAlert("Diretta Video", "La diretta video è terminata", "Chiudi", AlertKind.Undefined);
                        }
                    }); 
                }
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.QUEUED_USERS))
            {
                QueuedUsers = message.QueuedUsers;
            }
            else if (message.MessageType == nameof(AgoraRtmMessageType.MESSAGE_APPROVED))
            {
                OnChatMessage?.Invoke(this, message);
            }

        }
        public Boolean StartedCall { get; set; }

        public Boolean StoChiamando { get; set; }

        /// <summary>
        /// Loops every two seconds until tokenSource2 is cancelled. It compares now with
        /// lastPingTicks in milliseconds: if the last ping came 2500 ms ago, 2500 &gt; 2000 counts
        /// a miss, and four misses in a row cancel the token and call EndSession("1"). A fresh ping
        /// resets the count, and in live mode re-sends ENQUEUE while a request is pending. While
        /// polling is armed, each tick also drives the call request below.
        /// </summary>
        void StartPingTask()
        {
            Task T = Task.Run(async () => {
                while (true)
                {
                    this.tokenSource2.Token.ThrowIfCancellationRequested();
                    if (this.tokenSource2.Token.IsCancellationRequested)
                        this.tokenSource2.Token.ThrowIfCancellationRequested();
                    await Task.Delay(2000);
                    long ticksDiff = DateTime.Now.Ticks;
                    long diff = (ticksDiff / TimeSpan.TicksPerMillisecond) - (lastPingTicks / TimeSpan.TicksPerMillisecond);
                    if (diff > 2000)
                    {
                        lostPings++;
                        if (lostPings > 3)
                        {
                            this.tokenSource2.Cancel();
                            EndSession("1");
                        }
                    }
                    else
                    {
                        lostPings = 0;
                        if (IsWaitingtoCall)
                        {
                            if (this.PartecipaLive)
                            {
                                var msg = new AgoraRtmMessage()
                                {
                                    MessageType = nameof(AgoraRtmMessageType.ENQUEUE)
                                };
                                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, msg);
                            }
                        }
                    }
                    if (StartChiamaExecute && !risposto)
                    {
                        TentativiChiamata += 1;
                        // On the first tick of a callback with no call id, PrimoGiro is set. The
                        // request below asks for a new call once, then follows up on every tick
                        // after an id arrives.
                        if (string.IsNullOrEmpty(IdCallPartecipa) && TentativiChiamata == 1) {
                            PrimoGiro = true;
                        }
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var http = new HttpHelper();

                            http.OnResult += async (sender, e) =>
                            {
                                // The HTTP result arrives asynchronously, so the flags it changes
                                // are read by later ticks, not by this one.
                                var args = (HttpHelperEventArgs<CallHttpResponse>)e;

                                var result = args.response;

                                if (result.Success == 1)
                                {

                                    IdCallPartecipa = result.id_call;

                                    // The operator answered. Polling stops and, guarded by
                                    // StartedCall so it runs once, the room is torn down inline:
                                    // the token is cancelled, media ends, the RTM session is left
                                    // and unhooked, and the modal page is closed. The user call
                                    // page then opens with the returned id.
                                    if (result.start_call)
                                    {
                                        risposto = true;
                                        StartChiamaExecute = false;
                                        StoChiamando = false;

                                        if (this.StartedCall == false)
                                        {
                                            Prometheus.AppIsLoading = true;
                                            this.StartedCall = true;
                                            this.tokenSource2.Cancel();

                                            this._isEnded = true;

                                            if (this._agoraService != null)
                                            {
                                                this._agoraService.EndSession();
                                            }

                                            if (this._agoraRtmService != null)
                                            {
                                                this._agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                                                this._agoraRtmService.Logout();
                                            }
                                            this._agoraRtmService.OnLoggedStatus -= _agoraRtmService_OnLoggedStatus;
                                            this._agoraRtmService.OnMessageReceived -= _agoraRtmService_OnMessageReceived;
                                            this._agoraRtmService.OnJoinChannel -= _agoraRtmService_OnJoinChannel;
                                            this._agoraRtmService.OnLeaveChannel -= _agoraRtmService_OnLeaveChannel;


                                            await Navigation.ControllerPage.CloseModalPage();
                                            IdCallPartecipa = "";
                                            VideocallHelper.OpenUserCallPage(result.id_call, true, () =>
                                            {

                                            }, () =>
                                            {
                                                Prometheus.DisplayError("Errore");
                                            });
                                        }
                                    }

                                    else if (result.no_user)
                                    {
                                        risposto = true;
                                        StartChiamaExecute = false;
                                        TentativiChiamata = 0;
                                        IsWaitingtoCall = false;
                                        StoChiamando = false;
                                        IdCallPartecipa = "";
                                        await Prometheus.DisplayError("Nessun utente disponile");
                                    } else if (result.busy == true)
                                    {
                                        risposto = true;
                                        StartChiamaExecute = false;
                                        TentativiChiamata = 0;
                                        StoChiamando = false;
                                        HangupgTask(false);
                                    }
                                    else
                                    {
                                        // Still ringing: the id is kept so later ticks keep
                                        // polling. After more than 12 attempts (the 13th check,
                                        // about 26 seconds) it gives up the same way as busy.
                                        IdCallPartecipa = result.id_call;
                                        StoChiamando = true;
                                        if (TentativiChiamata > 12)
                                        {
                                            risposto = true;
                                            StartChiamaExecute = false;
                                            TentativiChiamata = 0;
                                            StoChiamando = false;
                                            HangupgTask(false);
                                        }
                                    }
                                }
                                else
                                {
                                    // A Success other than 1, or a transport error below, ends
                                    // polling and drops the pending request and id.
                                    risposto = true;
                                    StartChiamaExecute = false;
                                    IsWaitingtoCall = false;
                                    StoChiamando = false;
                                    IdCallPartecipa = "";
                                }
                            };

                            http.OnError += (sender, e) =>
                                {
                                    risposto = true;
                                    StartChiamaExecute = false;
                                    IsWaitingtoCall = false;
                                    StoChiamando = false;
                                    IdCallPartecipa = "";
                                };

                            // Sends on the first armed tick or whenever an id is known. risposto
                            // is checked again because a result handler may have ended the attempt
                            // since the tick began.
                            if (this.PrimoGiro || (!string.IsNullOrEmpty(IdCallPartecipa)))
                            {
                                PrimoGiro = false;
                                if (!risposto)
                                {
                                    http.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                                    {
                                        { "action", "make_call_client" },
                                        { "call_id",  IdCallPartecipa},
                                        { "id_live", AgoraConsts.CurrentVideoLive.ID }
                                    });
                                }
                            }
                        });
                    }



                }

            },

            this.tokenSource2.Token
            );
        }

        /// <summary>
        /// Returns without doing anything while polling is armed and no id has arrived yet, so a
        /// cancel before the first reply is dropped. Otherwise it stops polling and sets the flags:
        /// a user cancel sends recall "0" and squilla "1" only if the server reported ringing,
        /// while a busy or timeout cancel sends "1" for both. A successful reply clears the id;
        /// errors are ignored.
        /// </summary>
        public async void HangupgTask(bool annulla)
        {

            if (String.IsNullOrEmpty(IdCallPartecipa) && StartChiamaExecute)
            {
                return;
            }
            this.risposto = true;
            this.StartChiamaExecute = false;
            this.TentativiChiamata = 0;
            if (annulla)
            {
                this.IsWaitingtoCall = false;
            }
            if (annulla)
            {
                Recall = "0";
                if (this.StoChiamando)
                {
                    Squilla = "1";
                    this.StoChiamando = false;
                }
                else
                {
                    Squilla = "0";
                }
            }
            else
            {
                Recall = "1";
                Squilla = "1";
            }


            var http = new HttpHelper();

            http.OnResult += async (sender, e) =>
            {
                var args = (HttpHelperEventArgs<CallHttpResponse>)e;

                var result = args.response;

                Prometheus.AppIsLoading = false;
                if (result.Success == 1)
                {
                    IdCallPartecipa = "";
                }
            };

            http.OnError += (sender, e) =>
            {


            };


            http.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
            {
                { "action", "cancel_call_client" },
                { "call_id",  IdCallPartecipa},
                { "recall",  Recall},
                { "squilla", Squilla }
            });
        }

        /// <summary>
        /// Maps the count to one of three texts: 3 gives the plural text with the number 3, 1 gives
        /// the single-user text, and 0 or a negative value gives the "your turn is near" text.
        /// </summary>
        private void UpdateQueueLabel()
        {
            if (UserBeforeMeInTheQueue > 1)
            {
                QueueMessage = $"Ci sono ancora {UserBeforeMeInTheQueue} davanti a te in questo momento.";
            }
            else if (UserBeforeMeInTheQueue > 0)
            {
                QueueMessage = "C'è ancora un utente davanti a te in questo momento!";
            }
            else
            {
                QueueMessage = "Tra poco tocca a te parlare!";
            }
        }

        private void OnNewStream(uint arg1, int arg2, int arg3)
        {
        }

        private void OnDisconnected(uint obj)
        {
        }

        /// <summary>
        /// Only a successful join asks for the member list; the answer comes back through
        /// OnGetMembers.
        /// </summary>
        private void _agoraRtmService_OnJoinChannel(bool obj)
        {
            if (obj)
            {
                _agoraRtmService.GetMembers(AgoraConsts.CurrentVideoLive.RtmChannelName);
            }
        }

        private void _agoraRtmService_OnLeaveChannel(bool obj)
        {
        }

        /// <summary>
        /// After confirmation it tells the channel LEAVE_QUEUE and then runs the normal hang-up
        /// path, which also announces HANGUP and raises OnCallOne2OneEnded.
        /// </summary>
        private async void LeaveQueue(object param)
        {
            if (await Prometheus.DisplayAlert("Abbandonare coda", "Sei sicuro di voler lasciare la coda?", "Lascia", "Annulla"))
            {
                var message = new AgoraRtmMessage()
                {
                    MessageType = AgoraRtmMessageType.LEAVE_QUEUE.ToString()
                };
                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, message);
                OnHangUp(null);
            }
        }

        /// <summary>
        /// Callbacks are assigned by the view and invoked with ?., so leaving one unset is
        /// harmless. IsLoading carries true while joining and false once the handshake arrives.
        /// </summary>
        public EventHandler<bool> IsLoading { get; set; }
        public EventHandler OnCallOne2OneStarted { get; set; }
        public EventHandler OnCallOne2OneEnded { get; set; }
        public EventHandler<AgoraRtmMessage> OnChatMessage { get; set; }
    }
}
