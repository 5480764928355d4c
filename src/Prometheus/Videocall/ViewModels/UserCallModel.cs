/*
 * Runs one video call screen: an Agora media session through IAgoraService, a signalling and chat
 * channel through IAgoraRtmService, and HTTP requests to api_videocall_utils.php. The constructor
 * attaches media events, and Init must be called next to log in to RTM and create the channel.
 * Joining that channel starts the ping loop and a member count, and the first message received
 * completes the handshake. One background loop either sends keep-alive pings or, when an admin
 * moves on to the next queued client, polls make_call_next. Each ending path goes through
 * OnEndSession and Deinit, guarded by shared flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Videocall.Views;
using Prometheus.Navigation;
using Xamarin.Forms;
using Prometheus.Rtm;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Videocall.ViewModels {
    public class UserCallModel : BaseViewModel {
        /// <summary>
        /// Set when the final teardown begins, so a repeated OnEndSession returns early instead of
        /// leaving the channel twice; Init clears it again.
        /// </summary>
        private bool _isEnded;
        private IAgoraService _agoraService;
        /// <summary>
        /// Stays null until Init's main-thread callback creates it, which is why most uses check
        /// for null first.
        /// </summary>
        private IAgoraRtmService _agoraRtmService;
        private bool _isAudioMute;
        private bool _isVideoMute;
        /// <summary>
        /// Starts true; OnSpeaker flips it before pushing the value, so the first tap sends false
        /// to the service.
        /// </summary>
        private bool _isSpeakerEnabled = true;
        private bool _isCameraSwitched;

        /// <summary>
        /// Read by the ping loop on each turn: when true it sends PING_LIVE and
        /// stay_up_call_client, then waits 10 seconds. OnEndSession clears it while the admin moves
        /// to the next client, and a start_call reply sets it again.
        /// </summary>
        public bool StartPingTaskExecute { get; set; } = true;

        private bool Presented { get; set; }
        public string DeviceToCall { get; set; }
        private bool _StartedSession = false;
        /// <summary>
        /// Filled from incoming PING_LIVE messages; the URL this side sends comes from
        /// SettingCorrente instead.
        /// </summary>
        public string CallToActionUrl = "";
        private bool _IsAdmin = false;
        private string _partecipaLabel;
        /// <summary>
        /// Shared with the settings and search pages, whose save and select handlers replace the
        /// whole object; the ping loop reads the call-to-action fields from whichever instance is
        /// current.
        /// </summary>
        public Setting SettingCorrente = new Setting();
        private bool _InConnection = false;
        private bool _isEnabledCallToAction = false;
        private string _BtnCallToAction = "";
        private bool _isVisibleRemoteVideo;
        private bool _isVisibleLocalVideo;

        /// <summary>
        /// Cancelled in Deinit; StartHandshakeTask checks it only when its task starts, not inside
        /// the wait loop.
        /// </summary>
        private CancellationTokenSource tokenSource_shake = new CancellationTokenSource();


        public bool IsAudioMute {
            get => _isAudioMute;
            set => SetProperty(ref _isAudioMute, value);
        }

        public bool IsVideoMute {
            get => _isVideoMute;
            set => SetProperty(ref _isVideoMute, value);
        }

        public bool IsSpeakerEnabled {
            get => _isSpeakerEnabled;
            set => SetProperty(ref _isSpeakerEnabled, value);
        }

        public bool IsCameraSwitched {
            get => _isCameraSwitched;
            set => SetProperty(ref _isCameraSwitched, value);
        }

        public bool StartedSession {
            get => _StartedSession;
            set => SetProperty(ref _StartedSession, value);
        }

        public bool IsAdmin {
            get => _IsAdmin;
            set => SetProperty(ref _IsAdmin, value);
        }
        public string PartecipaLabel
        {
            get => _partecipaLabel;
            set => SetProperty(ref _partecipaLabel, value);
        }


        public bool InConnection {
            get => _InConnection;
            set => SetProperty(ref _InConnection, value);
        }

        public bool IsEnabledCallToAction {
            get => _isEnabledCallToAction;
            set => SetProperty(ref _isEnabledCallToAction, value);
        }

        public string BtnCallToAction {
            get => _BtnCallToAction;
            set => SetProperty(ref _BtnCallToAction, value);
        }

        public bool IsVisibleRemoteVideo {
            get => _isVisibleRemoteVideo;
            set => SetProperty(ref _isVisibleRemoteVideo, value);
        }

        public bool IsVisibleLocalVideo {
            get => _isVisibleLocalVideo;
            set => SetProperty(ref _isVisibleLocalVideo, value);
        }

        private string outgoingText;

        public string OutGoingText {
            get { return outgoingText; }
            set { SetProperty(ref outgoingText, value); }
        }

        public ICommand SendCommand { get; set; }

        public string Room { get; set; }
        public string Quality { get; set; }
        public bool CloseClicked { get; set; }
        public bool SettingsOpened { get; set; }
        /// <summary>
        /// Queue length as text from server replies; OnEndSession and the make_call_next reply
        /// parse it with Convert.ToInt32, so when non-empty it must be numeric.
        /// </summary>
        public string InCoda { get; set; }
        /// <summary>
        /// Call id sent with stay_up_call_client, message_send, stop_call and as call_id_current;
        /// replaced by IdCallNuova when the next call starts.
        /// </summary>
        public string IdCall { get; set; }

        /// <summary>
        /// Set once a close has begun so LIVE_CLOSED and member-left handlers do not start another;
        /// cleared when moving to the next client or when no user is left.
        /// </summary>
        public bool InClosing { get; set; }
        /// <summary>
        /// Marks a make_call_next turn made before any id_call has come back.
        /// </summary>
        private bool PrimoGiro { get; set; } = true;
        /// <summary>
        /// Id of the next call being set up; empty until the first make_call_next reply and cleared
        /// again when that call starts.
        /// </summary>
        private string IdCallNuova { get; set; } = "";
        /// <summary>
        /// Empty means the recall question has not been asked; CancelCall stores "1" or "0" and
        /// sends it as recall.
        /// </summary>
        private string Recall { get; set; } = "";
        /// <summary>
        /// This and NumGiro are echoed back to make_call_next from the previous reply; both start
        /// at "0".
        /// </summary>
        private string NumDaChiamare { get; set; } = "0";
        private string NumGiro { get; set; } = "0";
        /// <summary>
        /// Set when the close prompt is shown, so a second tap while it is open skips the dialog;
        /// cleared when the user declines.
        /// </summary>
        private bool AskedClose = false;
        /// <summary>
        /// When true OnEndSession closes without asking; the automatic close paths set it.
        /// </summary>
        public bool DontAsk = false;
        /// <summary>
        /// Lets the admin's next-client question run at most once per call; cleared when a new call
        /// starts or no user is left.
        /// </summary>
        private bool DontAskProssimo = false;
        /// <summary>
        /// True only while the next-client question is open, so peer close events arriving then are
        /// ignored.
        /// </summary>
        private bool WaitForDecision = false;
        /// <summary>
        /// True while make_call_next is polled; it also makes the LIVE_CLOSED and member-left
        /// handlers ignore the old peer leaving.
        /// </summary>
        public bool StartCallTaskExecute { get; set; }
        /// <summary>
        /// Set once make_call_next gives an outcome or the attempt is cancelled, which stops
        /// further make_call_next requests.
        /// </summary>
        private bool risposto = false;
        /// <summary>
        /// Becomes true on the first non-null RTM message; StartHandshakeTask waits on it.
        /// </summary>
        private bool _handShaked = false;

        public bool OpenLive { get; set; }

        private CancellationTokenSource tokenSource2 = new CancellationTokenSource();
        /// <summary>
        /// Holds 0 or 1, swapped with Interlocked.Exchange so only one ping loop starts per
        /// instance; it is never reset.
        /// </summary>
        private int _pingTaskStarted;

        public UserCallModel(string call_id, bool open_live = false) {
            Title = AgoraConsts.CurrentVideoLive.CallTitle;
            IdCall = call_id;
            OpenLive = open_live;

            IsVisibleLocalVideo = true;
            IsVisibleRemoteVideo = true;
            InConnection = false;
            IsEnabledCallToAction = false;
            IsAdmin = false;
            // Only the token string "1" grants admin rights.
            if (AgoraConsts.UserToken.IsAdmin == "1") {
                IsAdmin = true;
            }

            EndSessionCommand = new Command(OnEndSession);
            AudioMuteCommand = new Command(OnAudioMute);
            VideoMuteCommand = new Command(OnVideoMute);
            SpeakerCommand = new Command(OnSpeaker);
            SwitchCameraCommand = new Command(SwitchCamera);
            SettingsCommand = new Command(Settings);
            VideoTapCommand = new Command(TapVideo);
            SendCommand = new Command(InviaMessaggio);
            // CancelCall takes no parameter, so it is passed as a plain Action.
            CancelCallCommand = new Command(CancelCall);

            OutGoingText = null;

            SettingCorrente.PartecipaEnabled = false;
            SettingCorrente.PartecipaDicitura = "";
            SettingCorrente.PartecipaOpened = false;
            SettingCorrente.CallToActionEnabled = false;
            SettingCorrente.CallToActionDicitura = "";
            SettingCorrente.CallToActionOpened = false;
            SettingCorrente.UserinCall = "";
            SettingCorrente.OneToOne = true;
            SettingCorrente.AcceptOpened = false;
            SettingCorrente.AcceptEnabled = false;


            // A new instance always has null here, so the media service is fetched and its three
            // events attached once per model.
            if (_agoraService == null) {
                _agoraService = DependencyService.Get<IAgoraService>();
                _agoraService.OnDisconnected += OnDisconnected;
                _agoraService.OnNewStream += OnNewStream;
                _agoraService.JoinChannelSuccess += OnJoinChannelSuccess;
            }
        }

        /// <summary>
        /// Admins post the text with message_send and broadcast it as MESSAGE_APPROVED with the
        /// display name and image returned; other users broadcast MESSAGE_SEND straight to the
        /// channel with no server call. Null or empty text, or no RTM service yet, does nothing.
        /// </summary>
        private async void InviaMessaggio(object param)
        {
            if (outgoingText != null && outgoingText != "" && _agoraRtmService != null)
            {
                if (IsAdmin)
                {
                    HttpHelper httpHelper = new HttpHelper();
                    httpHelper.OnResult += async (sender, e) =>
                    {
                        var args = (HttpHelperEventArgs<MsgVariablesHttpResponse>)e;
                        var response = args.response;

                        Prometheus.AppIsLoading = false;

                        if (response.Success == 1)
                        {
                            // The RTM send and the clearing of the bound text are posted to the UI
                            // thread from the HTTP result callback.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                                {
                                    MessageType = AgoraRtmMessageType.MESSAGE_APPROVED.ToString(),
                                    Message = outgoingText,
                                    UserAccountName = response.user_display_name,
                                    Image = response.immagine
                                });
                                OutGoingText = "";
                            });
                            // The reply, with its message field set from outgoingText, goes to
                            // OnChatMessageSend so the page can show the admin's own message.
                            response.message = outgoingText;
                            OnChatMessageSend?.Invoke(this, response);
                        }
                        else
                        {
                            // On failure the server error is shown, nothing is broadcast and the
                            // text stays in the box.
                            var ex = new System.Exception(response.Error);
                            await Prometheus.DisplayError(response.Error, ex);
                        }
                    };

                    httpHelper.OnError += new EventHandler<System.Exception>((sender, e) =>
                    {
                        Prometheus.AppIsLoading = false;
                    });

                    httpHelper.Post<MsgVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                    {
                        {"action", "message_send"}
                    }, new Dictionary<string, string>
                    {
                        {"message", outgoingText},
                        {"call_id", IdCall}
                    });
                }
                else
                {
                    _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage
                    {
                        MessageType = AgoraRtmMessageType.MESSAGE_SEND.ToString(),
                        Message = outgoingText
                    });
                    OutGoingText = "";
                }
                
            }
        }

        /// <summary>
        /// Rebroadcasts another user's message as MESSAGE_APPROVED with the name and image the
        /// caller supplies, and clears the input box; empty text or no RTM service does nothing.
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
        /// Toggles the tapped view between Fit and Hidden; parameters that are not AgoraVideoView
        /// are ignored.
        /// </summary>
        private void TapVideo(object param) {
            var videoView = param as AgoraVideoView;
            if (videoView != null) {
                videoView.Mode = videoView.Mode == VideoDisplayMode.Fit
                    ? VideoDisplayMode.Hidden
                    : VideoDisplayMode.Fit;
            }
        }

        /// <summary>
        /// Each toggle flips the bound flag first and then sends the new value, so the service
        /// receives the state the UI now shows; ToggleCamera takes no value.
        /// </summary>
        private void SwitchCamera(object param) {
            IsCameraSwitched = !IsCameraSwitched;
            _agoraService.ToggleCamera();
        }
        private void OnSpeaker(object param) {
            IsSpeakerEnabled = !IsSpeakerEnabled;
            _agoraService.SetSpeakerEnabled(IsSpeakerEnabled);
        }

        private void OnAudioMute(object param) {
            IsAudioMute = !IsAudioMute;
            _agoraService.SetAudioMute(IsAudioMute);
        }

        private void OnVideoMute(object param) {
            IsVideoMute = !IsVideoMute;
            _agoraService.SetVideoMute(IsVideoMute);
        }

        /// <summary>
        /// Ends the call or, for an admin with a queue, moves to the next client. A null or true
        /// parameter also closes the modal page; false keeps it open but still tears down.
        /// </summary>
        private async void OnEndSession(object param) {
            CloseClicked = true;
            bool conf = false;
            // Prompts only on the first user attempt; automatic paths set DontAsk to skip it.
            if (!AskedClose && !DontAsk) {
                AskedClose = true;
                conf = await Prometheus.DisplayAlert("Chiudi la chiamata", "Sei sicuro di chiudere la Chiamata?", "Confermo", "Annulla", Valsaria.Utils.AlertKind.Success);
            }
            if (conf || DontAsk) {
                // A close arriving after the final teardown has started stops here.
                if (_isEnded) {
                    return;
                }
                if (_agoraRtmService != null) {
                    _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage {
                        MessageType = AgoraRtmMessageType.LIVE_CLOSED.ToString()
                    });
                }

                bool tonext = false;
                // An admin with a non-empty, non-zero queue may move on instead of ending;
                // DontAskProssimo allows this check once per call.
                if (IsAdmin && !DontAskProssimo && !string.IsNullOrEmpty(InCoda) && InCoda != "0") {
                    bool passa = true;
                    WaitForDecision = true;
                    // With AcceptEnabled on, passa stays true and the admin moves on without a
                    // question.
                    if (!SettingCorrente.AcceptEnabled) {
                        DontAskProssimo = true;
                        passa = await Prometheus.DisplayAlert("Hai altri Clienti in coda", "Vuoi passare al Cliente successivo?",
                                                        "Si", "No, chiudi", Valsaria.Utils.AlertKind.Success);
                    }
                    WaitForDecision = false;
                    if (passa) {
                        tonext = true;
                        // Example: InCoda "3" becomes "2" and the label reads "2 in attesa".
                        int cod = Convert.ToInt32(InCoda) - 1;
                        InCoda = cod.ToString();
                        PartecipaLabel = InCoda + " in attesa";
                    }
                }
                // The RTM and media sessions stay open: the chat is cleared, connecting is shown,
                // and flipping the two flags switches the ping loop from keep-alive pings to
                // make_call_next polling.
                if (tonext) {
                    OnChatClean?.Invoke(this, null);
                    InConnection = true;
               
                    risposto = false;
                    StartCallTaskExecute = true;
                    StartPingTaskExecute = false;
                    AskedClose = false;
                    InClosing = false;
                }
                else {
                    // Set before teardown so calls that re-enter return at the check above.
                    _isEnded = true;

                    // Exceptions here are caught and ignored; a throw from an early step skips the
                    // later ones, including Deinit.
                    try {
                        if (_agoraRtmService != null) {
                            // LIVE_CLOSED is sent a second time, right before leaving the channel
                            // and logging out.
                            _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage {
                                MessageType = AgoraRtmMessageType.LIVE_CLOSED.ToString()
                            });
                            _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                            _agoraRtmService.Logout();

                        }

                        if (_agoraService != null) {
                            _agoraService.EndSession();
                        }
                        // Only a false bool parameter skips closing the modal page.
                        if (param == null || (param is bool && (bool)param)) {
                            await ControllerPage.CloseModalPage();
                        }
                        // Deinit cancels both background tasks and sends stop_call for IdCall.
                        Deinit();
                        Prometheus.inCall = false;
                        Prometheus.isPresentedIncomingCall = false;

                        Device.BeginInvokeOnMainThread(() => {
                           

                            // With OpenLive set, the user video call page is opened again after
                            // teardown.
                            if (OpenLive) {
                                Prometheus.isVideoCallPageOpening = true;
                                Prometheus.HideNotifications = true;
                                Videocall.Utils.VideocallHelper.OpenUserVideoCallPage(() => {
                                   
                                    ControllerPage.IsPresented = false;
                                }, () => { });
                            }
                        });

                    }
                    catch (System.Exception e) {


                    }
                }
            }
            else {
                // After a declined prompt the flags are cleared so the next tap asks again; when
                // DontAsk is set they are left alone.
                if (!DontAsk) {
                    CloseClicked = false;
                    AskedClose = false;
                }
            }
        }

        /// <summary>
        /// A peer leaving closes without asking, unless a close is already running, the next client
        /// is being called or the admin is deciding; the alert is not awaited.
        /// </summary>
        private void _agoraRtmService_OnMemberLeft(string memberId) {
            Device.BeginInvokeOnMainThread(() => {
                if (!InClosing && !StartCallTaskExecute && !WaitForDecision) {
                    InClosing = true;
                    DontAsk = true;
                    OnEndSession(true);
                    Prometheus.DisplayAlert("Chiamata Terminata", "La chiamata è terminata", "Chiudi", Valsaria.Utils.AlertKind.Undefined);
                }
            });
        }

        /// <summary>
        /// Must be called after construction before any RTM feature works. Repeated calls reset the
        /// ended flag and label but create the RTM service only once.
        /// </summary>
        public void Init() {
            _isEnded = false;
            PartecipaLabel = "0 in attesa";
            Prometheus.AppIsLoading = true;
            if (_agoraRtmService == null) {
                Device.BeginInvokeOnMainThread(() => {
                    // NewInstance gives this model its own RTM service object.
                    _agoraRtmService = DependencyService.Get<IAgoraRtmService>(DependencyFetchTarget.NewInstance);
                    _agoraRtmService.Init();
                    _agoraRtmService.OnLoggedStatus += _agoraRtmService_OnLoggedStatus;
                    _agoraRtmService.OnMessageReceived += _agoraRtmService_OnMessageReceived;
                    _agoraRtmService.OnMemberJoined += _agoraRtmService_OnMemberJoined;
                    _agoraRtmService.OnMemberLeft += _agoraRtmService_OnMemberLeft;
                    _agoraRtmService.OnJoinChannel += _agoraRtmService_OnJoinChannel;
                    _agoraRtmService.OnLeaveChannel += _agoraRtmService_OnLeaveChannel;
                    _agoraRtmService.OnGetMembers += _agoraRtmService_OnGetMembers;

                    // On login success IsLoading(true) is raised and the channel is created on the
                    // UI thread; login failure has an empty handler.
                    _agoraRtmService.Login(AgoraConsts.UserToken.Token, AgoraConsts.UserToken.ChannelName, () => {
                        Device.BeginInvokeOnMainThread(() => {

                            IsLoading?.Invoke(this, true);
                            _agoraRtmService.CreateChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);

                        });
                    }, () => {

                    });
                });
            }
        }

        /// <summary>
        /// Forced close without a prompt: sets InClosing and DontAsk, starts OnEndSession(true)
        /// without awaiting it, then shows the end alert. Unlike the peer-event handlers it has no
        /// guard.
        /// </summary>
        private void EndSession() {
            Device.BeginInvokeOnMainThread(async () => {
              
                    InClosing = true;
                    DontAsk = true;
                    OnEndSession(true);
                    await Prometheus.DisplayAlert("Chiamata Terminata", "La chiamata è terminata", "Chiudi", Valsaria.Utils.AlertKind.Undefined);
               
            });
        }
        /// <summary>
        /// The success flag is ignored: a count below 1 ends the call, otherwise the handshake wait
        /// starts.
        /// </summary>
        private void _agoraRtmService_OnGetMembers(bool success, int userCount) {
            if (userCount< 1) {
                EndSession();
            }

            else {
                StartHandshakeTask();
            }
        }

        /// <summary>
        /// Cancels the pending attempt to reach the next client after confirmation, asking once
        /// whether the client wants a recall.
        /// </summary>
        public async void CancelCall()
        {
            bool conf;
            conf = await Prometheus.DisplayAlert("Chiudi il tentativo chiamata", "Vuoi annullare?",
                                            "Si", "No", Valsaria.Utils.AlertKind.Generic);

            
            if (conf)
            {
                if (string.IsNullOrEmpty(IdCallNuova)) { //Finchè non ho ricevuto la Call ID non posso cancellarla
                    return;
                }
                // These stop the ping loop's make_call_next requests at once, even if the cancel
                // request later fails.
                risposto = true;
                StartCallTaskExecute = false;
                if (string.IsNullOrEmpty(Recall))
                {
                    bool rec;
                    rec = await Prometheus.DisplayAlert("Chiamata annullata", "Vuoi essere richiamato?",
                                                "Sì", "No", Valsaria.Utils.AlertKind.Undefined);
                    if (rec)
                    {
                        Recall = "1";
                    }
                    else
                    {
                        Recall = "0";
                    }
                }
                // Only a successful cancel_call_client reply tears down; a failed reply or a
                // transport error leaves the screen open.
                HttpHelper httpHelper = new HttpHelper();
                httpHelper.OnResult += async (sender, e) =>
                {
                    var args = (HttpHelperEventArgs<CallHttpResponse>)e;
                    var response = args.response;

                    Prometheus.AppIsLoading = false;
                    if (response.Success == 1)
                    {
                        
                        if (_agoraRtmService != null)
                        {
                            // Detached before leaving so the member-left handler does not start a
                            // second close.
                            _agoraRtmService.OnMemberLeft -= _agoraRtmService_OnMemberLeft;
                            _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                            _agoraRtmService.Logout();
                        }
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
                httpHelper.OnError += new EventHandler<System.Exception>((sender, e) =>
                {
                                  
                });
                httpHelper.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                {
                    {"action", "cancel_call_client"},
                    {"call_id", IdCallNuova},
                    {"recall", Recall},
                    {"device_tocall", DeviceToCall}
                });
            }
        }

        /// <summary>
        /// Waits up to 200 × 100 ms, about 20 seconds, for the first RTM message. Without it a
        /// warning is shown and the call closes without a prompt; with it the loading state is
        /// cleared.
        /// </summary>
        private void StartHandshakeTask() {
            var ct_shake = tokenSource_shake.Token;
            Task.Run(async () => {
                ct_shake.ThrowIfCancellationRequested();

                if (ct_shake.IsCancellationRequested) {
                    ct_shake.ThrowIfCancellationRequested();
                }
                int maxAttempt = 200;
                while (!_handShaked && maxAttempt > 0) {
                    await Task.Delay(100);
                    --maxAttempt;
                }
                if (!_handShaked) {

                    Device.BeginInvokeOnMainThread(async () => {
                        await Prometheus.DisplayWarning("Chiamata terminata");
                        DontAsk = true;
                        OnEndSession(true);
                    });
                }

                else {
                    Device.BeginInvokeOnMainThread(() => {
                        IsLoading?.Invoke(this, false);
                        Prometheus.AppIsLoading = false;
                    });
                }
            }, tokenSource_shake.Token);
        }

        private async void Settings(object param) {
            // A second tap while the settings page is open does nothing.
            if (SettingsOpened == true) { return; }
            LiveVideoSettingsPage bookPage = new LiveVideoSettingsPage(SettingCorrente);
            bookPage.isModal = true;
            // Save replaces SettingCorrente with the page's copy, so later pings carry the new
            // call-to-action values.
            bookPage.OnSave += async (sender, e) => {
                SettingCorrente = bookPage.SettingIniziale;
            };
            var navPage = new Valsaria.UI.Pages.NavigationPage(bookPage){
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () => {
                Device.BeginInvokeOnMainThread(()=> {
                    SettingsOpened = false;

                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                });
                }, ToolbarItemOrder.Default, 0));
            // Set before awaiting the open so taps during the transition hit the guard above.
            SettingsOpened = true;
            await ControllerPage.OpenModalPageAsync(navPage);
            ControllerPage.SetCustomControllerPage(navPage);

            // Search closes settings and opens the search page; selecting a result or closing it
            // calls Settings again with the same parameter, rebuilding both pages and their
            // handlers.
            bookPage.OnSearch += async (sender, e) =>
            {
         
                Device.BeginInvokeOnMainThread(()=> {
                    // Cleared so the later call to Settings is not stopped by its guard.
                    SettingsOpened = false;

                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();

                    var custListPage = new LiveVideoSearchPage(SettingCorrente);

                    custListPage.OnSelect += async (sender2, e2) =>
                    {
                        SettingCorrente = custListPage.SettingIniziale;
                        Device.BeginInvokeOnMainThread(()=> {
                        ControllerPage.ResetCustomControllerPage();
                        ControllerPage.CloseModalPage();
                        Settings(param);
                        });
                    };

                    var nav = new Valsaria.UI.Pages.NavigationPage(custListPage){
                        BarBackgroundColor = Configs.MainColors[0],
                        BarTextColor = Configs.TextColors[0]
                    };
                    nav.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () => {
               
                        Device.BeginInvokeOnMainThread(()=> {
                        ControllerPage.ResetCustomControllerPage();
                        ControllerPage.CloseModalPage();
                        Settings(param);
                        });
                    }, ToolbarItemOrder.Default, 0));
                    ControllerPage.OpenModalPageAsync(nav);

                    ControllerPage.SetCustomControllerPage(nav);
                });
            };
        }

        /// <summary>
        /// Teardown shared by every ending path; callers leave the RTM channel and end the media
        /// session before calling it.
        /// </summary>
        private void Deinit() {
        
            // The ping loop throws at the top of its next turn; the handshake task only checks its
            // token at start.
            tokenSource_shake.Cancel();
            tokenSource2.Cancel();
            Prometheus.isVideoCallPageOpening = false;
            Prometheus.HideNotifications = false;
                // RTM message, login and channel handlers are also detached, inside the
                // media-service check.
                if (_agoraService != null) {
                    _agoraService.OnDisconnected -= OnDisconnected;
                    _agoraService.OnNewStream -= OnNewStream;
                    _agoraService.JoinChannelSuccess -= OnJoinChannelSuccess;
                    _agoraRtmService.OnLoggedStatus -= _agoraRtmService_OnLoggedStatus;
                    _agoraRtmService.OnMessageReceived -= _agoraRtmService_OnMessageReceived;
                    _agoraRtmService.OnJoinChannel -= _agoraRtmService_OnJoinChannel;
                    _agoraRtmService.OnLeaveChannel -= _agoraRtmService_OnLeaveChannel;
                }

                HttpHelper httpHelper = new HttpHelper();
                httpHelper.OnResult += async (sender, e) =>
                {
                    var args = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                    var response = args.response;

                    Prometheus.AppIsLoading = false;

                    if (response.Success == 1)
                    {

                    }
                    else
                    {
                        var ex = new System.Exception(response.Error);
                        await Prometheus.DisplayError(response.Error, ex);
                    }
                };

                httpHelper.OnError += new EventHandler<System.Exception>((sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                });

                // The success reply to stop_call does nothing; a failure reply shows the server
                // error.
                httpHelper.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                {
                    {"action", "stop_call"},
                    {"call_id", IdCall}
                });
        }

        private void _agoraRtmService_OnLoggedStatus(bool obj) {

        }
        private void _agoraRtmService_OnMemberJoined(string memberId) {
        }

        /// <summary>
        /// The first non-null message of any type counts as the handshake and starts pinging.
        /// StartPingTask may already have been started from OnJoinChannel; only one loop runs.
        /// </summary>
        private async void _agoraRtmService_OnMessageReceived(string user, AgoraRtmMessage message) {
            // Null messages are dropped before the handshake and the dispatch below.
            if (message != null) {
                if (!_handShaked) {
                    _handShaked = true;
                    StartPingTask();
                }
            }
            else {
                return;
            };
            // Copies the peer's call-to-action state into the bound properties.
            if (message.MessageType == AgoraRtmMessageType.PING_LIVE.ToString()) {
                IsEnabledCallToAction = message.CallToActionEnabled;
                BtnCallToAction = message.BtnCallToAction;
                CallToActionUrl = message.CallToActionUrl;

            }
            else if (message.MessageType == AgoraRtmMessageType.LIVE_CLOSED.ToString()) {
                // The peer closed; the same guarded close as for a member leaving.
                Device.BeginInvokeOnMainThread(() => {
                    if (!InClosing && !StartCallTaskExecute && !WaitForDecision) {
                        InClosing = true;
                        DontAsk = true;
                        OnEndSession(true);
                        Prometheus.DisplayAlert("Chiamata Terminata", "La chiamata è terminata", "Chiudi", Valsaria.Utils.AlertKind.Undefined);
                    }
                });
            }
            else if (message.MessageType == AgoraRtmMessageType.MESSAGE_APPROVED.ToString())
            {
                OnChatMessageApproved?.Invoke(this, message);
            }
            else if (message.MessageType == AgoraRtmMessageType.MESSAGE_SEND.ToString())
            {
                // The sender id is stamped on the message before it is forwarded.
                message.User = user;
                OnChatMessageReceived?.Invoke(this, message);
            }
        }

        /// <summary>
        /// The one background loop that keeps the call alive and, for an admin, calls the next
        /// queued client.
        /// </summary>
        private void StartPingTask() {
            if (Interlocked.Exchange(ref _pingTaskStarted, 1) == 1) {
                return;
            }
            var ct = tokenSource2.Token;
            var task = Task.Run(async () => {
                ct.ThrowIfCancellationRequested();

                // Runs until tokenSource2 is cancelled in Deinit; the cancel check at the top of
                // each turn throws out of the loop.
                while (true) {
                    if (ct.IsCancellationRequested) {
                        ct.ThrowIfCancellationRequested();
                    }
                    if (StartPingTaskExecute) {
                        if (_agoraRtmService != null) {
                            // The RTM send and the HTTP request are posted to the UI thread.
                            Device.BeginInvokeOnMainThread(() => {
                                _agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage {
                                    MessageType = AgoraRtmMessageType.PING_LIVE.ToString(),
                                    BtnCallToAction = SettingCorrente.CallToActionDicitura,
                                    CallToActionEnabled = SettingCorrente.CallToActionEnabled,
                                    CallToActionUrl = SettingCorrente.CallToActionUrl
                                });

                                HttpHelper httpHelper = new HttpHelper();
                                httpHelper.OnResult += async (sender, e) =>
                                {

                                    var args = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                                    var response = args.response;

                                    if (response.Success == 1)
                                    {
                                        InCoda = response.InCoda;
                                        PartecipaLabel = response.InCoda + " in attesa";
                                    }
                                    else
                                    {
                                        // A failed stay-up reply ends the call without asking.
                                        DontAsk = true;
                                        EndSession();
                                    }
                                };

                                httpHelper.OnError += new EventHandler<System.Exception>((sender, e) =>
                                {
                                    
                                });

                                httpHelper.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                                {
                                    {"action", "stay_up_call_client"},
                                    {"call_id", IdCall}
                                });
                            });
                        }

                        await Task.Delay(10000);
                    }

                    // Next-client polling: every 2 seconds while StartCallTaskExecute is set and
                    // no outcome has arrived.
                    if (!risposto) {
                        if (StartCallTaskExecute) {
                            await Task.Delay(2000);

                            //Solo il primo giro
                            if (string.IsNullOrEmpty(IdCallNuova))
                            {
                                PrimoGiro = true;
                            }
                            Device.BeginInvokeOnMainThread(() => {
                                HttpHelper httpHelper = new HttpHelper();
                                httpHelper.OnResult += async (sender, e) =>
                                {
                                    var args = (HttpHelperEventArgs<CallHttpResponse>)e;
                                    var response = args.response;

                                    Prometheus.AppIsLoading = false;
                                    if (response.Success == 1) {
                                        NumGiro = response.num_giro;
               
                                        NumDaChiamare = response.num_da_chiamare;
                                        IdCallNuova = response.id_call;
                                        // Example: InCoda "5" and num_da_chiamare "2" give "3";
                                        // "1" and "2" give −1, clamped to 0.
                                        var cod_attesa = Convert.ToInt32(InCoda) - Convert.ToInt32(NumDaChiamare);
                                        if (cod_attesa < 0) { cod_attesa = 0; }
                                        InCoda = cod_attesa.ToString();
                                        PartecipaLabel = InCoda + " in attesa";
                                        // The next call has connected: IdCall switches to the new
                                        // id, polling stops and keep-alive pings resume.
                                        if (response.start_call == true) {
                                            risposto = true;
                                            InConnection = false;
                                            StartCallTaskExecute = false;
                                            InConnection = false;
                                            IdCall = IdCallNuova;
                                            IdCallNuova = "";
                                            StartPingTaskExecute = true;
                                            DontAsk = false;
                                            DontAskProssimo = false;
                                        }else if (response.no_user) {
                                            InClosing = false;
                                            DontAskProssimo = false;
                                            risposto = true;
                                            StartCallTaskExecute = false;
                                            if (_agoraRtmService != null) {
                                                _agoraRtmService.OnMemberLeft -= _agoraRtmService_OnMemberLeft;
                                                _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                                                _agoraRtmService.Logout();
                                            }
                                            if (_agoraService != null) {
                                                _agoraService.EndSession();
                                            }
                                            await ControllerPage.CloseModalPage();

                                            Deinit();
                                            Prometheus.inCall = false;
                                            Prometheus.isPresentedIncomingCall = false;
                                            await Prometheus.DisplayAlert("Chiamata Terminata", "Non ci sono più clienti in coda disponibili",
                                                                    "Chiudi", Valsaria.Utils.AlertKind.Undefined);
                                        } else {
                                            // Still ringing: the title shows the username from the
                                            // reply.
                                            Title = response.username;
                                        }
                                    }
                                    else {
                                        // A failed reply gets the same teardown as no_user.
                                        risposto = true;
                                        StartCallTaskExecute = false;
                                        if (_agoraRtmService != null) {
                                            _agoraRtmService.OnMemberLeft -= _agoraRtmService_OnMemberLeft;
                                            _agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
                                            _agoraRtmService.Logout();
                                        }
                                        if (_agoraService != null) {
                                            _agoraService.EndSession();
                                        }
                                        await ControllerPage.CloseModalPage();
                                        Deinit();
                                        Prometheus.inCall = false;
                                        Prometheus.isPresentedIncomingCall = false;
                                        await Prometheus.DisplayAlert("Chiamata Terminata", "Non ci sono più clienti in coda disponibili",
                                                                                       "Chiudi", Valsaria.Utils.AlertKind.Undefined);
                         
                                    }
                                };

                                httpHelper.OnError += new EventHandler<System.Exception>((sender, e) =>
                                {
   
                                });

                                // Checked again on the UI thread, because a reply that set
                                // risposto may have arrived after the background delay.
                                if (PrimoGiro || !string.IsNullOrEmpty(IdCallNuova)) {
                                    PrimoGiro = false;
                                    if (!risposto) {
                                        httpHelper.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                                        {
                                            {"action", "make_call_next"},
                                            {"call_id_current", IdCall},
                                            {"call_id", IdCallNuova},
                                            {"num_da_chiamare", NumDaChiamare},
                                            {"num_giro", NumGiro}
                                        });
                                    }
                                }
                            });
                        }
                    }
                }
            },tokenSource2.Token);
        }

        private void OnNewStream(uint arg1, int arg2, int arg3) {
        }

        private void OnDisconnected(uint obj) {
        }

        /// <summary>
        /// StartedSession is set on the UI thread when the media channel join succeeds.
        /// </summary>
        private void OnJoinChannelSuccess(uint obj) {
            Device.BeginInvokeOnMainThread(() => {
                StartedSession = true;
              
            });
            
        }
        
        /// <summary>
        /// StartPingTask returns at once if a loop already runs; on success the member list is
        /// requested and answered through OnGetMembers.
        /// </summary>
        private void _agoraRtmService_OnJoinChannel(bool obj) {
            StartPingTask();
            if (obj) {
                _agoraRtmService.GetMembers(AgoraConsts.CurrentVideoLive.RtmChannelName);
            }
        }

        private void _agoraRtmService_OnLeaveChannel(bool obj) {
        }

        public Command EndSessionCommand { get; }
        public Command AudioMuteCommand { get; }
        public Command VideoMuteCommand { get; }
        public Command SpeakerCommand { get; }
        public Command SwitchCameraCommand { get; }
        public Command SettingsCommand { get; }
        public Command VideoTapCommand { get; }
        public Command CancelCallCommand { get; }

        /// <summary>
        /// These are settable delegate properties, not events, so each assignment replaces the
        /// earlier handler; they are raised with ?. so unset ones are skipped.
        /// </summary>
        public EventHandler<bool> IsLoading { get; set; }
        public EventHandler<AgoraRtmMessage> OnChatMessageReceived { get; set; }
        public EventHandler<AgoraRtmMessage> OnChatMessageApproved { get; set; }
        public EventHandler<MsgVariablesHttpResponse> OnChatMessageSend { get; set; }
        public EventHandler OnChatClean { get; set; }
    }
}
