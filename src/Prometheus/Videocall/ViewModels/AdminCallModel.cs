/*
 * Runs the host side of a live video call. It ties a shared Agora video service and a per-model
 * Agora RTM messaging client to bindable state and commands for the call page, and it steps
 * through a server-held list of waiting callers. The constructor sets defaults and hooks the video
 * events, and Init logs into RTM and creates the channel. Joining that channel starts a background
 * loop that sends keep-alives while StartPingTaskExecute is set and polls make_call_next while
 * StartCallTaskExecute is set. OnEndSession either moves on to the next caller by swapping those
 * two flags or tears down through Deinit, which cancels the loop and sends stop_call.
 */
using System;
using System.Windows.Input;
using Prometheus.Core.Utils;
using Prometheus.Rtm;
using Prometheus.Videocall.Views;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Prometheus;
using Prometheus.Navigation;
using Prometheus.Core;
using System.Threading;
using Prometheus.Core.HttpResponses;
using System.Threading.Tasks;
using System.Collections.Generic;


namespace Prometheus.Videocall.ViewModels
{
    /// <summary>
    /// Bindable view model for the call page; all its public state goes through SetProperty from
    /// BaseViewModel so the page can bind to it.
    /// </summary>
    public class AdminCallModel : BaseViewModel
    {
        /// <summary>
        /// Set once OnEndSession commits to a full teardown, so a later confirmed close returns
        /// early instead of repeating it; Init clears it again.
        /// </summary>
        private bool _isEnded;
        IAgoraService _agoraService;
        IAgoraRtmService _agoraRtmService;
        /// <summary>
        /// These mirror the current media toggles; each command handler flips the property first
        /// and then passes the new value to the video service.
        /// </summary>
        bool _isAudioMute = false;
        bool _isVideoMute = false;
        bool _isCameraSwitched = false;
        bool _StartedSession = false;
        bool _IsAdmin = false;
        string _partecipaLabel;
        bool _InConnection = false;
        bool _isEnabledCallToAction = false;
        string _BtnCallToAction;
        bool _isVisibleRemoteVideo;
        bool _isVisibleLocalVideo;
        /// <summary>
        /// False while the polling branch should keep asking for a caller. It becomes true on a
        /// start_call, no_user or failed make_call_next reply, or in CancelCall. OnEndSession sets
        /// it back to false when the host moves on.
        /// </summary>
        private bool risposto;
        /// <summary>
        /// Filled from incoming PING_LIVE messages together with IsEnabledCallToAction and
        /// BtnCallToAction.
        /// </summary>
        public string CallToActionUrl = "";
        /// <summary>
        /// The settings that every keep-alive PING_LIVE broadcasts; the constructor gives it
        /// defaults and the settings and search pages replace it.
        /// </summary>
        public Setting SettingCorrente = new Setting();
        /// <summary>
        /// Selects the keep-alive branch of the background loop; true by default, cleared while
        /// polling for the next caller and set again once one connects.
        /// </summary>
        public bool StartPingTaskExecute { get; set; } = true;
        /// <summary>
        /// Lets a make_call_next request go out before the server has returned any id; each polling
        /// pass sets it again whenever IdCallNuova is still empty.
        /// </summary>
        Boolean PrimoGiro { get; set; } = true;
        /// <summary>
        /// These are echoed back to the server. NumDaChiamare and NumGiro start at "0" and each
        /// successful make_call_next reply replaces them, and the next request sends them back. An
        /// empty Recall means CancelCall has not asked its question yet.
        /// </summary>
        string IdCallNuova { get; set; } = "";
        string Recall { get; set; } = "";
        string NumDaChiamare { get; set; } = "0";
        string NumGiro { get; set; } = "0";
        /// <summary>
        /// Ends the background loop; Deinit cancels it and nothing replaces it, so the loop cannot
        /// be restarted on this instance.
        /// </summary>
        CancellationTokenSource tokenSource2 = new CancellationTokenSource();
        public bool IsAudioMute
        {
            get { return _isAudioMute; }
            set { SetProperty(ref _isAudioMute, value); }
        }

        public bool IsVideoMute
        {
            get { return _isVideoMute; }
            set { SetProperty(ref _isVideoMute, value); }
        }

        bool _isSpeakerEnabled = true;
        public bool IsSpeakerEnabled
        {
            get { return _isSpeakerEnabled; }
            set { SetProperty(ref _isSpeakerEnabled, value); }
        }

        public bool IsCameraSwitched
        {
            get { return _isCameraSwitched; }
            set { SetProperty(ref _isCameraSwitched, value); }
        }

        public bool StartedSession
        {
            get { return _StartedSession; }
            set { SetProperty(ref _StartedSession, value); }
        }

        public bool IsAdmin
        {
            get { return _IsAdmin; }
            set { SetProperty(ref _IsAdmin, value); }
        }

        public string PartecipaLabel
        {
            get { return _partecipaLabel; }
            set { SetProperty(ref _partecipaLabel, value); }
        }

        public bool InConnection
        {
            get { return _InConnection; }
            set { SetProperty(ref _InConnection, value); }
        }

        public bool IsEnabledCallToAction
        {
            get { return _isEnabledCallToAction; }
            set { SetProperty(ref _isEnabledCallToAction, value); }
        }
        public string BtnCallToAction
        {
            get { return _BtnCallToAction; }
            set { SetProperty(ref _BtnCallToAction, value); }
        }

        public bool IsVisibleRemoteVideo
        {
            get { return _isVisibleRemoteVideo; }
            set { SetProperty(ref _isVisibleRemoteVideo, value); }
        }

        public bool IsVisibleLocalVideo
        {
            get { return _isVisibleLocalVideo; }
            set { SetProperty(ref _isVisibleLocalVideo, value); }
        }

        /// <summary>
        /// Bound to the chat input; cleared after a send, and a null or empty value makes
        /// InviaMessaggio do nothing.
        /// </summary>
        public String OutGoingText
        {
            get { return outgoingText; }
            set { this.SetProperty(ref outgoingText, value); }
        }

        /// <summary>
        /// Bound to InviaMessaggio in the constructor.
        /// </summary>
        public ICommand SendCommand { get; set; }

        public string Room { get; set; }
        public string Quality { get; set; }
        /// <summary>
        /// Set on each close request and reset when the user declines the confirmation without
        /// DontAsk being set.
        /// </summary>
        public bool CloseClicked { get; set; }

        public bool SettingsOpened { get; set; }
        /// <summary>
        /// A count kept as text. It comes from stay_up_call replies, is lowered by make_call_next
        /// replies, and drops by one when the host moves on. It is parsed with Convert.ToInt32,
        /// where a null string counts as 0.
        /// </summary>
        public string InCoda { get; set; }

        /// <summary>
        /// The call id sent with stay_up_call, message_send, set_stream_call and stop_call; a
        /// start_call reply replaces it with IdCallNuova.
        /// </summary>
        public string IdCall { get; set; }
        public bool InClosing { get; set; } = false;
        /// <summary>
        /// Selects the polling branch of the loop; while it is true, remote LIVE_CLOSED and
        /// member-left events are ignored.
        /// </summary>
        public bool StartCallTaskExecute { get; set; }
        string outgoingText;

        public Command EndSessionCommand { get; }
        public Command AudioMuteCommand { get; }
        public Command VideoMuteCommand { get; }
        public Command SpeakerCommand { get; }
        public Command SwitchCameraCommand { get; }
        public Command SettingsCommand { get; }
        public Command VideoTapCommand { get; }
        public Command CancelCallCommand { get; }
        private VideoAgoraProfile agoraProfile;
        /// <summary>
        /// True once the confirmation prompt has been shown, so later close requests skip the
        /// prompt and proceed only if DontAsk is set; reset on decline or when moving on.
        /// </summary>
        bool AskedClose;
        /// <summary>
        /// When true, OnEndSession skips the confirmation. It is set by a remote close, a member
        /// leaving and a failed keep-alive, and cleared when a new caller connects.
        /// </summary>
        public bool DontAsk;
        public bool OpenLive { get; set; }
        /// <summary>
        /// Once true, the "next caller" question is not asked again; set when that question is
        /// shown and cleared when a caller connects or none are left.
        /// </summary>
        private bool DontAskProssimo { get; set; }
        /// <summary>
        /// True only while the next-caller question is open, so LIVE_CLOSED and member-left events
        /// cannot start a second teardown meanwhile.
        /// </summary>
        private bool WaitForDecision { get; set; }

        /// <summary>
        /// The profile is also stored globally in AgoraConsts.VideoAgoraProfile. open_live decides
        /// whether the user live page reopens after closing. IsAdmin comes only from the global
        /// user token holding "1".
        /// </summary>
        public AdminCallModel(string call_id, bool open_live, VideoAgoraProfile profile , string roomName = null)
        {
            Title = AgoraConsts.CurrentVideoLive.CallTitle;
            Room = roomName;
            IdCall = call_id;
            this.agoraProfile = profile;
            IsVisibleLocalVideo = true;
            IsVisibleRemoteVideo = true;
            InConnection = false;
            IsEnabledCallToAction = false;
            OpenLive = open_live;
            IsAdmin = false;
            if (AgoraConsts.UserToken.IsAdmin == "1")
            {
                IsAdmin = true;
            }

            // Each command routes to a handler below; CancelCall is also public, so it can be
            // called directly.
            EndSessionCommand = new Command(OnEndSession);
            AudioMuteCommand = new Command(OnAudioMute);
            VideoMuteCommand = new Command(OnVideoMute);
            SpeakerCommand = new Command(OnSpeaker);
            SwitchCameraCommand = new Command(SwitchCamera);
            SettingsCommand = new Command(Settings);
            VideoTapCommand = new Command(TapVideo);
            SendCommand = new Command(InviaMessaggio);
            CancelCallCommand = new Command(CancelCall);

            this.OutGoingText = null;
            AgoraConsts.VideoAgoraProfile = profile;
            // Defaults: one-to-one with every participation, call-to-action and accept option off,
            // so keep-alives broadcast a disabled call-to-action until the settings page changes
            // it.
            this.SettingCorrente.PartecipaEnabled = false;
            this.SettingCorrente.PartecipaDicitura = "";
            this.SettingCorrente.PartecipaOpened = false;
            this.SettingCorrente.CallToActionEnabled = false;
            this.SettingCorrente.CallToActionDicitura = "";
            this.SettingCorrente.CallToActionOpened = false;
            this.SettingCorrente.UserinCall = "";
            this.SettingCorrente.OneToOne = true;
            this.SettingCorrente.AcceptOpened = false;
            this.SettingCorrente.AcceptEnabled = false;
          
            // A fresh instance always has a null _agoraService, so each model subscribes here.
            // GlobalInstance gives every model the same video service, which is why Deinit must
            // detach these handlers before the model is dropped.
            if (_agoraService == null)
            {
                _agoraService = DependencyService.Get<IAgoraService>(DependencyFetchTarget.GlobalInstance);
                _agoraService.JoinChannelSuccess += (uint obj) =>
                {
                };
                _agoraService.OnDisconnected += OnDisconnected;
                _agoraService.OnNewStream += OnNewStream;
                _agoraService.JoinChannelSuccess += OnJoinChannelSuccess;
            }
        }

        /// <summary>
        /// Starts one endless background task on each RTM channel join; on each pass the keep-alive
        /// branch, the polling branch, both or neither may run, and only cancelling tokenSource2
        /// ends it. HTTP calls and RTM sends are posted to the main thread, so their replies can
        /// arrive after the next pass has begun.
        /// </summary>
        private void StartPingTask()
        {
            var ct = tokenSource2.Token;

            Task.Run(async () =>
            {
                // Were we already canceled?
                ct.ThrowIfCancellationRequested();
                while (true)
                {
                    // The token is checked on each pass, so after Deinit cancels it the loop stops
                    // at the top of its next pass.
                    if (ct.IsCancellationRequested)
                    {
                        ct.ThrowIfCancellationRequested();
                    }
                    // Keep-alive branch: broadcasts the current call-to-action settings and asks
                    // the server to keep the call up, then waits ten seconds.
                    if (StartPingTaskExecute)
                    {

                        if (_agoraRtmService != null)
                        {
                            // Viewers apply this broadcast in _agoraRtmService_OnMessageReceived.
                            // The stay_up_call reply refreshes InCoda and the label, and any
                            // non-success reply ends the session with no prompt through
                            // EndSession.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                                {
                                    MessageType = AgoraRtmMessageType.PING_LIVE.ToString(),
                                    BtnCallToAction = SettingCorrente.CallToActionDicitura,
                                    CallToActionEnabled = SettingCorrente.CallToActionEnabled,
                                    CallToActionUrl = SettingCorrente.CallToActionUrl
                                }) ;
                                HttpHelper helper = new HttpHelper();
                                helper.OnResult += async (sender, e) =>
                                {
                                    // The handler casts to the typed event args of the Get call
                                    // below.
                                    var args = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                                    var response = args.response;
                                    if (response.Success == 1)
                                    {
                                        InCoda = response.InCoda;
                                        PartecipaLabel = InCoda + " in attesa";
                                    }
                                    else
                                    {
                                        DontAsk = true;
                                        EndSession();
                                    }
                                };
                                helper.OnError += (sender, e) =>
                                {
                                };
                                helper.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string> { { "action", "stay_up_call" }, { "call_id", IdCall } });
                            });
                        }

                        // The ten-second wait belongs to this branch only; a pass where both flags
                        // are false does not wait.
                        await Task.Delay(10000);
                    }

                    // Polling branch: runs after the host chose to move on and until a caller
                    // answers, the list runs out or the attempt is cancelled.
                    if (risposto == false && StartCallTaskExecute)
                    {
                        // Two seconds pass before each poll.
                        await Task.Delay(TimeSpan.FromSeconds(2));
                        // Setting PrimoGiro here when no new id is known lets the guard further
                        // down still send a request.
                        if (string.IsNullOrEmpty(IdCallNuova))
                        {
                            PrimoGiro = true;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HttpHelper helper = new HttpHelper();
                            helper.OnResult += async (sender, e) =>
                            {
                                var args = (HttpHelperEventArgs<CallHttpResponse>)e;
                                var response = args.response;
                                Prometheus.AppIsLoading = false;
                                if (response.Success == 1)
                                {
                                    // The reply's counters and id are kept for the next request.
                                    // InCoda is lowered by NumDaChiamare and clamped at zero: with
                                    // InCoda "5" and NumDaChiamare "2" it becomes "3", and with
                                    // NumDaChiamare "7" it becomes "0".
                                    NumGiro = response.num_giro;
                                    NumDaChiamare = response.num_da_chiamare;
                                    IdCallNuova = response.id_call;
                                    var rimasti = Convert.ToInt32(InCoda) - Convert.ToInt32(NumDaChiamare);
                                    if (rimasti < 0)
                                    {
                                        rimasti = 0;
                                    }
                                    InCoda = rimasti.ToString();
                                    PartecipaLabel = InCoda + " in attesa";

                                    // A caller connected: IdCall switches to the new id, polling
                                    // stops, keep-alives resume, and both prompts are enabled
                                    // again.
                                    if (response.start_call)
                                    {
                                        risposto = true;
                                        InConnection = false;
                                        StartCallTaskExecute = false;
                                        InConnection = false;
                                        IdCall = IdCallNuova;
                                        IdCallNuova = "";
                                        StartPingTaskExecute = true;
                                        DontAsk = false;
                                        DontAskProssimo = false;
                                    }
                                    else if (response.no_user)
                                    {
                                        // No callers left: RTM is left, the video session ends and
                                        // the page closes. Deinit then sends stop_call for the
                                        // current IdCall, and the host is told the list is empty.
                                        InClosing = false;
                                        DontAskProssimo = false;
                                        LeaveRtm();

                                        risposto = true;
                                        StartCallTaskExecute = false;
                                        if (_agoraService != null)
                                        {
                                            _agoraService.EndSession();
                                        }
                                        await ControllerPage.CloseModalPage();

                                        Deinit();
                                        Prometheus.inCall = false;
                                        Prometheus.isPresentedIncomingCall = false;
                                        await Prometheus.DisplayAlert("Chiamata Terminata", "Non ci sono più clienti in coda disponibili", "Chiudi", AlertKind.Undefined);
                                    }
                                    else
                                    {
                                        // Still waiting: the title shows the username from the
                                        // reply.
                                        Title = response.username;
                                    }
                                }
                                else
                                {
                                    // A non-success reply tears down like the no_user case, except
                                    // that InClosing and DontAskProssimo are left as they are.
                                    LeaveRtm();
                                    risposto = true;
                                    StartCallTaskExecute = false;
                                    if (_agoraService != null)
                                    {
                                        _agoraService.EndSession();
                                    }
                                    await ControllerPage.CloseModalPage();

                                    Deinit();
                                    Prometheus.inCall = false;
                                    Prometheus.isPresentedIncomingCall = false;
                                    await Prometheus.DisplayAlert("Chiamata Terminata", "Non ci sono più clienti in coda disponibili", "Chiudi", AlertKind.Undefined);
                                }
                            };
                            helper.OnError += (sender, e) =>
                            {
                            };
                            // The request goes out only on a first pass or once the server has
                            // given a new id.
                            if (PrimoGiro == true  || ! string.IsNullOrEmpty(IdCallNuova))
                            {
                                PrimoGiro = false;
                                // risposto is checked again on the main thread because a reply
                                // handled after this pass began may already have set it.
                                if (this.risposto == false)
                                {
                                    helper.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string> { { "action", "make_call_next" }, { "call_id_current", IdCall }, { "call_id", IdCallNuova }, { "num_da_chiamare", NumDaChiamare }, { "num_giro", NumGiro } });
                                }
                            }
                        });

                    }
                   
                }


            }, tokenSource2.Token);
        }


            /// <summary>
            /// Sends the chat input. A host's text goes through message_send first and is broadcast
            /// as MESSAGE_APPROVED only after success, with the display name and image from the
            /// reply. Anyone else's text is broadcast directly as MESSAGE_SEND. Null or empty text,
            /// or no RTM client yet, does nothing.
            /// </summary>
            private async void InviaMessaggio(object param)
        {
            if (this.outgoingText != null && this.outgoingText != "" && _agoraRtmService != null)
            {
                if (IsAdmin)
                {
                    // The text is captured so that the broadcast and the view get what was sent,
                    // even if OutGoingText changes before the reply.
                    var testo = this.outgoingText;
                    HttpHelper helper = new HttpHelper();
                    helper.OnResult += async (sender, e) =>
                    {
                        var args = (HttpHelperEventArgs<MsgVariablesHttpResponse>)e;
                        var response = args.response;
                        Prometheus.AppIsLoading = false;
                        if (response.Success == 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                                {
                                    MessageType = AgoraRtmMessageType.MESSAGE_APPROVED.ToString(),
                                    Message = testo,
                                    UserAccountName = response.user_display_name,
                                    Image = response.immagine
                                });
                                // The input is cleared only after success, so on a failed reply
                                // the text stays in it.
                                OutGoingText = "";
                            });
                            // The reply is handed to the view with the sent text added, as it was
                            // when the message was posted.
                            response.message = testo;
                            OnChatMessageSend?.Invoke(this, response);
                        }
                        else
                        {
                            // The server's error text is wrapped in an exception because
                            // DisplayError takes one.
                            var exc = new System.Exception(response.Error);
                            await Prometheus.DisplayError(response.Error, exc);
                        }
                    };
                    // On a transport error only the loading flag is cleared; nothing is broadcast
                    // and the input keeps its text.
                    helper.OnError += (sender, e) =>
                    {
                        Prometheus.AppIsLoading = false;
                    };
                    // The POST reads outgoingText at call time; the query string carries the
                    // action and the body carries the message and call id.
                    helper.Post<MsgVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string> { { "action", "message_send" } }, new Dictionary<string, string> { { "message", this.outgoingText }, { "call_id", this.IdCall } }, null);

                }
                else
                {
                    _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                    {
                        MessageType = AgoraRtmMessageType.MESSAGE_SEND.ToString(),
                        Message = this.outgoingText
                    });
                    OutGoingText = "";
                }
            }
        }

        /// <summary>
        /// Rebroadcasts a given message as MESSAGE_APPROVED with the given name and image, so
        /// viewers pass it to OnChatMessageApproved. It does nothing for null or empty text or
        /// before RTM exists, and it also clears the chat input.
        /// </summary>
        public void ApprovaMessaggio(string message, string user_display_name, string immagine)
        {
            if (message != null && message != "" && _agoraRtmService != null)
            {
                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                {
                    MessageType = AgoraRtmMessageType.MESSAGE_APPROVED.ToString(),
                    Message = message,
                    UserAccountName = user_display_name,
                    Image = immagine
                });
                OutGoingText = "";
            }
        }
        /// <summary>
        /// Switches a tapped video view between Fit and Hidden; any other mode becomes Fit, and a
        /// parameter that is not an AgoraVideoView is ignored.
        /// </summary>
        private void TapVideo(object param)
        {
            var viewTapped = param as AgoraVideoView;
            if (viewTapped != null)
            {
                viewTapped.Mode = viewTapped.Mode == VideoDisplayMode.Fit
                    ? VideoDisplayMode.Hidden
                    : VideoDisplayMode.Fit;
            }
        }

        /// <summary>
        /// ToggleCamera takes no value, so IsCameraSwitched only tracks whether an odd number of
        /// switches has happened.
        /// </summary>
        private void SwitchCamera(object param)
        {
            IsCameraSwitched = !IsCameraSwitched;
            _agoraService.ToggleCamera();
        }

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
        /// Ends the current caller's part of the call. Unless DontAsk is set, the host confirms
        /// first. A host with callers still waiting may then move to the next caller, which keeps
        /// the page, RTM and video open and switches the loop to polling. Otherwise the model tears
        /// down: it closes RTM and video, closes the page for a null or true param, runs Deinit and
        /// may reopen the user live page.
        /// </summary>
        private async void OnEndSession(object param)
        {
            CloseClicked = true;
            bool ask = false;
            // The prompt is shown at most once until AskedClose is reset; a repeat tap while it is
            // pending gets ask false and proceeds only if DontAsk is set.
            if (!AskedClose)
            {
                if (!DontAsk)
                {
                    AskedClose = true;
                    ask = await Prometheus.DisplayAlert("Chiudi la chiamata", "Sei sicuro di chiudere la Chiamata?", "Confermo", "Annulla", AlertKind.Success);

                }
            }
            // With DontAsk set this goes ahead even though no prompt was shown.
            if (ask || DontAsk)
            {
                
                // Returns before any broadcast if the teardown already ran.
                if (_isEnded)
                    return;

                // LIVE_CLOSED goes out in both outcomes, so viewers see this caller's session
                // close even when the host moves on.
                if (_agoraRtmService != null)
                {
                    _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                    {
                        MessageType = AgoraRtmMessageType.LIVE_CLOSED.ToString()
                    });
                }
                Boolean tonext = false;
                // Example: a host with InCoda "3" who has not yet been asked reaches the question.
                // With InCoda null, empty or "0", or for a non-host, the model tears down.
                if (IsAdmin && !DontAskProssimo && !string.IsNullOrEmpty(InCoda) && InCoda != "0")
                {
                    var ask2 = true;
                    WaitForDecision = true;
                    // With AcceptEnabled on, the question is skipped and ask2 stays true, so the
                    // model moves on by itself and DontAskProssimo stays false.
                    if (SettingCorrente.AcceptEnabled == false)
                    {
                        DontAskProssimo = true;
                        ask2 = await Prometheus.DisplayAlert("Hai altri Clienti in coda", "Vuoi passare al Cliente successivo?", "Si", "No, chiudi", AlertKind.Success);
                    }
                    WaitForDecision = false;
                    if (ask2)
                    {
                        tonext = true;
                        // Moving on counts one caller as taken: InCoda "3" becomes "2".
                        var numCorrente = Convert.ToInt32(InCoda) - 1;
                        this.InCoda = numCorrente.ToString();
                        this.PartecipaLabel = this.InCoda + " in attesa";
                    }
                }
                // Moving on clears the chat view and turns on the polling branch with risposto
                // false. It stops keep-alives and resets AskedClose and InClosing so the next
                // caller's close can prompt and remote closes count again.
                if (tonext)
                {
                    OnChatClean?.Invoke(this, null);
                    InConnection = true;
                    risposto = false;
                    StartCallTaskExecute = true;
                    StartPingTaskExecute = false;
                    AskedClose = false;
                    InClosing= false;
                }
                else
                {
                    // Set before the teardown so any later confirmed close returns at the guard
                    // above.
                    _isEnded = true;

                    try
                    {
                        if (_agoraRtmService != null)
                        {
                            _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                            {
                                MessageType = AgoraRtmMessageType.LIVE_CLOSED.ToString()
                            });

                            _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                            _agoraRtmService.Logout();
                        }

                        if (_agoraService != null)
                        {
                            _agoraService.EndSession();
                        }

                        // A null param (the bound command) or true (remote or automatic ends)
                        // closes the page; false or any other object leaves it open.
                        if (param == null || (param is bool && (bool)param == true))
                            await ControllerPage.CloseModalPage();

                        Deinit();
                        Prometheus.inCall = false;
                        Prometheus.isPresentedIncomingCall = false;
                        // When OpenLive is set, the user live page is opened after teardown with
                        // the opening and notification flags set first; Deinit has just cleared
                        // both.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (OpenLive)
                            {
                                Prometheus.isVideoCallPageOpening = true;
                                Prometheus.HideNotifications = true;
                                Videocall.Utils.VideocallHelper.OpenUserVideoCallPage(() =>
                                {
                                    ControllerPage.IsPresented = false;
                                }, () =>
                                {
                                });
                            }
                        });
                    }
                    catch (Exception)
                    { }
                }
            }else
            {
                // A declined prompt without DontAsk resets the state so the next tap asks again.
                if (!DontAsk)
                {
                    CloseClicked = false;
                    AskedClose = false;
                }
            }
        }

        /// <summary>
        /// A member leaving is handled like a remote LIVE_CLOSED, but only when not already
        /// closing, not polling and no next-caller decision is pending. OnEndSession(true) then
        /// skips the confirmation and closes the page, though the host may still be asked about the
        /// next caller.
        /// </summary>
        void _agoraRtmService_OnMemberLeft(string memberId)
        {
            Device.BeginInvokeOnMainThread( () =>
            {

                if (!InClosing && !StartCallTaskExecute && ! WaitForDecision)
                {
                    InClosing = true;
                    DontAsk = true;
                    OnEndSession(true);
                    Prometheus.DisplayAlert("Chiamata Terminata", "La chiamata è terminata", "Chiudi", AlertKind.Undefined);
                }
            });
        }
        /// <summary>
        /// View callbacks: IsLoading reports true once RTM login succeeds and false once the stream
        /// is registered; the chat events carry received and approved messages.
        /// </summary>
        public EventHandler<bool> IsLoading { get; set; }
        public EventHandler<AgoraRtmMessage> OnChatMessageReceived { get; set; }
        public EventHandler<AgoraRtmMessage> OnChatMessageApproved { get; set; }

        /// <summary>
        /// Prepares a session and must follow the constructor. It resets the ended flag, the
        /// session flag and the label, and shows loading. On first use it creates this model's RTM
        /// client, subscribes its handlers and logs in with the global token. After login it
        /// creates the channel, whose join callback starts the background loop.
        /// </summary>
        public void Init()
        {
            _isEnded = false;
            StartedSession = false;
            PartecipaLabel = "0 in attesa";
            Prometheus.AppIsLoading = true;
            
            if (_agoraRtmService == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // NewInstance gives each model its own RTM client, unlike the shared video
                    // service.
                    _agoraRtmService = DependencyService.Get<IAgoraRtmService>(DependencyFetchTarget.NewInstance);
                    _agoraRtmService.Init();
                    _agoraRtmService.OnLoggedStatus += _agoraRtmService_OnLoggedStatus;
                    _agoraRtmService.OnMessageReceived += _agoraRtmService_OnMessageReceived;
                    _agoraRtmService.OnMemberJoined += _agoraRtmService_OnMemberJoined;
                    _agoraRtmService.OnMemberLeft += _agoraRtmService_OnMemberLeft;

                    _agoraRtmService.OnJoinChannel += _agoraRtmService_OnJoinChannel;
                    _agoraRtmService.OnLeaveChannel += _agoraRtmService_OnLeaveChannel;

                    _agoraRtmService.OnGetMembers += _agoraRtmService_OnGetMembers;
                    _agoraRtmService.Login(AgoraConsts.UserToken.Token, AgoraConsts.UserToken.ChannelName, () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsLoading?.Invoke(this, true);
                            // The channel is created only after login succeeds; on login failure
                            // nothing happens and loading stays on.
                            _agoraRtmService.CreateChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                        });

                    }, () =>
                    {

                    });
                });
            }
        }

        /// <summary>
        /// Used when a keep-alive fails. It marks the model as closing with no prompt, starts
        /// OnEndSession(true) without awaiting it, and shows the end-of-call alert.
        /// </summary>
        private void EndSession()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                InClosing = true;
                DontAsk = true;
                OnEndSession(true);
                await Prometheus.DisplayAlert("Chiamata Terminata", "La chiamata è terminata", "Chiudi", AlertKind.Undefined);
            });
        }

        /// <summary>
        /// Leaves the channel and logs out but keeps the client and its handlers; detaching
        /// handlers is left to Deinit.
        /// </summary>
        private void LeaveRtm()
        {
            if (_agoraRtmService != null)
            {
                _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                _agoraRtmService.Logout();
            }
        }

        private void _agoraRtmService_OnGetMembers(bool success, int userCount)
        {
            
        }

        /// <summary>
        /// Abandons a pending attempt after confirmation, and returns at once if no new call id has
        /// arrived yet. Otherwise it stops polling, asks once per model whether to be called back,
        /// and sends cancel_call_client. Only a success reply tears down, like the no_user case but
        /// without the final alert.
        /// </summary>
        public async void CancelCall()
        {
            bool ask;
            ask = await Prometheus.DisplayAlert("Chiudi il tentativo chiamata", "Vuoi annullare?", "Si", "No", AlertKind.Generic);
            if (ask)
            {
                //AnnullaRichiesta
                if (string.IsNullOrEmpty(IdCallNuova))
                {
                    return;
                }
                this.risposto = true;
                StartCallTaskExecute = false;
                // Once answered, Recall holds "1" or "0" and later cancels reuse it without
                // asking.
                if (string.IsNullOrEmpty(Recall))
                {
                    var ask2 = await Prometheus.DisplayAlert("Chiamata annullata", "Vuoi essere richiamato?", "Sì", "No", AlertKind.Undefined);
                    if (ask2)
                    {
                        Recall = "1";
                    }
                    else
                    {
                        Recall = "0";
                    }
                }

                HttpHelper helper = new HttpHelper();
                helper.OnResult += async (sender, e) =>
                {
                    var args = (HttpHelperEventArgs<CallHttpResponse>)e;
                    var response = args.response;
                    Prometheus.AppIsLoading = false;
                    if (response.Success == 1)
                    {
                        LeaveRtm();
                        if (_agoraService != null)
                        {
                            _agoraService.EndSession();
                        }
                        await ControllerPage.CloseModalPage();

                        Deinit();
                        Prometheus.inCall = false;
                        Prometheus.isPresentedIncomingCall = false;
                    }
                };
                helper.OnError += (sender, e) =>
                {
                };
                // DeviceToCall is sent only here, as set from outside on the public property.
                helper.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string> { { "action", "cancel_call_client" }, { "call_id", IdCallNuova }, { "recall", Recall }, { "device_tocall", DeviceToCall } });

            }
        }
        /// <summary>
        /// Opens the settings page modally inside a navigation page; SettingsOpened blocks a second
        /// open. Saving replaces SettingCorrente, so the next keep-alive broadcasts the new values.
        /// Search closes settings and opens a search page, and selecting a result or closing that
        /// page reopens settings through a recursive call, which starts from the updated
        /// SettingCorrente.
        /// </summary>
        private async void Settings(object param)
        {

            if (SettingsOpened) return;
            var bookPage = new LiveVideoSettingsPage(SettingCorrente) { isModal = true };
            bookPage.OnSave += async (sender, e) =>
            {
                this.SettingCorrente = bookPage.SettingIniziale;
            };
            var navPage = new Valsaria.UI.Pages.NavigationPage(bookPage)
            {
                BarBackgroundColor = Core.Configs.MainColors[0],
                BarTextColor = Core.Configs.TextColors[0]
            };
            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SettingsOpened = false;
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });

            }));
            // Set before the awaited open, so a quick second tap returns at the guard.
            SettingsOpened = true;
            await ControllerPage.OpenModalPageAsync(navPage);
            // Each close path below resets this custom controller page before closing the modal.
            ControllerPage.SetCustomControllerPage(navPage);
            bookPage.OnSearch += async (sender, e) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    SettingsOpened = false;
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage(); 
                    var custListPage = new LiveVideoSearchPage(this.SettingCorrente);
                    custListPage.OnSelect += async (sender2, e2) =>
                    {
                        // The selection is stored before settings reopen, so the new settings page
                        // starts from it.
                        this.SettingCorrente = custListPage.SettingIniziale;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                            Settings(param);
                        });
                    };
                    var searchNavPage = new Valsaria.UI.Pages.NavigationPage(custListPage)
                    {
                        BarBackgroundColor = Core.Configs.MainColors[0],
                        BarTextColor = Core.Configs.TextColors[0]
                    };
                    searchNavPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                            Settings(param);
                        });

                    }));

                    ControllerPage.OpenModalPageAsync(searchNavPage);

                    ControllerPage.SetCustomControllerPage(searchNavPage);
                });
            };
        }

        bool Presented { get; set; } = false;

        public string DeviceToCall { get; set; }

        /// <summary>
        /// Called at the end of each teardown path. It cancels the background loop, clears the
        /// global page flags, detaches the video handlers and some RTM handlers, and sends
        /// stop_call; a non-success reply is shown as an error.
        /// </summary>
        void Deinit()
        {
            // Cancelling first makes the loop stop at its next pass instead of sending more
            // keep-alives or polls.
            this.tokenSource2.Cancel();
            Prometheus.isVideoCallPageOpening = false;
            Prometheus.HideNotifications = false;
            if (_agoraService != null)
            {
                _agoraService.OnDisconnected -= OnDisconnected;
                _agoraService.OnNewStream -= OnNewStream;
                _agoraService.JoinChannelSuccess -= OnJoinChannelSuccess;

                _agoraRtmService.OnLoggedStatus -= _agoraRtmService_OnLoggedStatus;
                _agoraRtmService.OnMessageReceived -= _agoraRtmService_OnMessageReceived;
                _agoraRtmService.OnJoinChannel -= _agoraRtmService_OnJoinChannel;
                _agoraRtmService.OnLeaveChannel -= _agoraRtmService_OnLeaveChannel;
            }

            HttpHelper helper = new HttpHelper();
            helper.OnResult += async (sender, e) =>
            {
                var args = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                var response = args.response;
                Prometheus.AppIsLoading = false;
                if (response.Success != 1)
                {
                    var exc = new System.Exception(response.Error);
                    await Prometheus.DisplayError(response.Error, exc);
                }
            };
            helper.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
            };
            // stop_call uses IdCall as it is now, which after a start_call swap is the latest
            // caller's id.
            helper.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string> { { "action", "stop_call" }, { "call_id", this.IdCall }});
        }

        private void _agoraRtmService_OnLoggedStatus(bool obj)
        {
        }

        private void _agoraRtmService_OnMemberJoined(string memberId)
        {
        }
        public EventHandler<MsgVariablesHttpResponse> OnChatMessageSend { get; set; }

        public EventHandler OnChatClean { get; set; }

        /// <summary>
        /// Dispatches incoming RTM messages by comparing MessageType with enum names. PING_LIVE
        /// updates the call-to-action state, LIVE_CLOSED may start a teardown, and MESSAGE_APPROVED
        /// and MESSAGE_SEND go to the view. Any other type is ignored.
        /// </summary>
        private void _agoraRtmService_OnMessageReceived(string user, AgoraRtmMessage message)
        {
            if (message.MessageType == AgoraRtmMessageType.PING_LIVE.ToString())
            {
                IsEnabledCallToAction = message.CallToActionEnabled;
                BtnCallToAction = message.BtnCallToAction;
                CallToActionUrl = message.CallToActionUrl;
            }
            else if (message.MessageType == AgoraRtmMessageType.LIVE_CLOSED.ToString())
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // InClosing is set at once, so repeated LIVE_CLOSED messages start only one
                    // teardown; none starts while polling or while the next-caller question is
                    // open.
                    if (!InClosing && ! StartCallTaskExecute && !WaitForDecision)
                    {
                        InClosing = true;
                        DontAsk = true;
                        OnEndSession(true);
   
                        Prometheus.DisplayAlert("Chiamata Terminata", "La chiamata è terminata", "Chiudi", AlertKind.Undefined);
                    }
                });
            }
            else if (message.MessageType == AgoraRtmMessageType.MESSAGE_APPROVED.ToString())
            {
                OnChatMessageApproved?.Invoke(this, message);
            }
            else
                if (message.MessageType == AgoraRtmMessageType.MESSAGE_SEND.ToString())
            {
                // The MESSAGE_SEND payload built in InviaMessaggio carries only the type and text,
                // so the sender id from RTM is added before the view gets it.
                message.User = user;
                OnChatMessageReceived?.Invoke(this, message);
            }
        }

        private void OnNewStream(uint arg1, int arg2, int arg3)
        {
        }

        private void OnDisconnected(uint obj)
        {
        }

        /// <summary>
        /// Runs when the video channel is joined and reports the stream id to the server under the
        /// current IdCall. Only a success reply marks the session started and tells the view to
        /// stop loading; failures show the server's error.
        /// </summary>
        private void OnJoinChannelSuccess(uint obj)
        {
            HttpHelper helper = new HttpHelper();
            helper.OnResult += async (sender, e) =>
            {
                var args = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                var response = args.response;
                Prometheus.AppIsLoading = false;
                if (response.Success == 1)
                {
                    StartedSession = true;
                    IsLoading?.Invoke(this, false);
                    Prometheus.AppIsLoading = false;
                }
                else
                {
                    var exc = new System.Exception(response.Error);
                    await Prometheus.DisplayError(response.Error, exc);
                }
            };
            helper.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
            };
            helper.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string> { { "action", "set_stream_call" }, { "id_stream", obj.ToString() }, { "call_id", this.IdCall } });
        }

        /// <summary>
        /// Starts the background loop on every channel join, whether or not it succeeded; members
        /// are requested only on success.
        /// </summary>
        private void _agoraRtmService_OnJoinChannel(bool obj)
        {

            StartPingTask();
            if (obj)
            {
                _agoraRtmService.GetMembers(AgoraConsts.CurrentVideoLive.RtmChannelName);
            }
        }

        private void _agoraRtmService_OnLeaveChannel(bool obj)
        {
        }

    }

}
