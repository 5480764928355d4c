/*
 * Runs the host side of a live video session. The constructor attaches handlers to a global video
 * service, and Init creates a messaging client, logs it in and creates the room's channel. Joining
 * that channel starts a ping loop and a call-timeout loop. Channel messages keep two waiting lists
 * and the current one-to-one partner, UserInCall, up to date: UtentiInAttesa holds member ids and
 * SettingCorrente.InAttesa holds records returned by the backend. PassaAlProssimo moves the call
 * on to the head of the queue. OnEndSession ends the video, broadcasts LIVE_CLOSED, leaves the
 * channel, and then Deinit detaches handlers and sends stop_live to the backend.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Videocall.Views;
using Valsaria.UI.Pages;
using System.Collections.Generic;
using Prometheus.Videocall.Views.Base;
using Prometheus.Core;
using Valsaria.Utils;
using Prometheus.Rtm;
using System.Threading.Tasks;
using System.Threading;
using Prometheus.Navigation;
using System.Linq;
using NavigationPage = Valsaria.UI.Pages.NavigationPage;

namespace Prometheus.Videocall.ViewModels
{
    public class LiveVideoModel : BaseViewModel
    {
		/// <summary>
		/// Set once the session teardown in OnEndSession has started, so a second confirmed close
		/// does nothing; Init clears it.
		/// </summary>
		private bool _isEnded;

		/// <summary>
		/// The video service comes from the global dependency instance in the constructor, while
		/// the messaging client stays null until Init creates it, which is why messaging calls are
		/// guarded by null checks.
		/// </summary>
		private IAgoraService _agoraService;
		private IAgoraRtmService _agoraRtmService;

		private bool _isAudioMute;
		public bool IsAudioMute
		{
			get { return _isAudioMute; }
			set { SetProperty(ref _isAudioMute, value); }
		}

		private bool _isVideoMute;
		public bool IsVideoMute
		{
			get { return _isVideoMute; }
			set { SetProperty(ref _isVideoMute, value); }
		}

		/// <summary>
		/// Starts true to match the speaker being on; OnSpeaker flips it and passes the new value
		/// to the service.
		/// </summary>
		private bool _isSpeakerEnabled = true;
		public bool IsSpeakerEnabled
		{
			get { return _isSpeakerEnabled; }
			set { SetProperty(ref _isSpeakerEnabled, value); }
		}

		private bool _isCameraSwitched;
		public bool IsCameraSwitched
		{
			get { return _isCameraSwitched; }
			set { SetProperty(ref _isCameraSwitched, value); }
		}

		public string Room { get; set; }

		public string Quality { get; set; }
		
		public bool CloseClicked { get; set; }
		public bool SettingsOpened { get; set; }
		public bool ViewQueueOpened { get; set; }

		/// <summary>
		/// Ids of channel members from join and leave events, with MembersCount kept equal to its
		/// Count; joins are added without a duplicate check and a leave removes only the first
		/// match.
		/// </summary>
		private List<string> currentMembers = new List<string>();

		private int _membersCount;
		public int MembersCount
		{
			get { return _membersCount; }
			set { SetProperty(ref _membersCount, value); }
		}

		private string _utentiLabel;
		public string UtentiLabel
		{
			get { return _utentiLabel; }
			set { SetProperty(ref _utentiLabel, value); }
		}

		private bool _StartedSession = false;
		public bool StartedSession
		{
			get { return _StartedSession; }
			set { SetProperty(ref _StartedSession, value); }
		}

		/// <summary>
		/// Shared with the settings and search pages, whose saved copy replaces this instance.
		/// InAttesa holds backend-confirmed waiting records, and its order matters because
		/// PassaAlProssimo always takes index 0.
		/// </summary>
		public Setting SettingCorrente = new Setting();
		/// <summary>
		/// The current one-to-one partner; empty device and user with accepted false is the no-call
		/// state that EndCall, PassaAlProssimo and the message handlers restore or replace.
		/// </summary>
		public UserTarget UserInCall = new UserTarget();

		public Command EndSessionCommand { get; }
		public Command AudioMuteCommand { get; }
		public Command VideoMuteCommand { get; }
		public Command SpeakerCommand { get; }
		public Command SwitchCameraCommand { get; }
		public Command SettingsCommand { get; }
		public Command VideoTapCommand { get; }
		public Command PartecipaCommand { get; }
		public Command StartRTMPCommand { get; }
		public Command ViewQueueCommand { get; }
		public Command EndCallCommand { get; }

		private bool _PartecipaEnabled = false;
		public bool PartecipaEnabled
		{
			get { return _PartecipaEnabled; }
			set { SetProperty(ref _PartecipaEnabled, value); }
		}

		private bool _ViewLabelQueue = false;
		public bool ViewLabelQueue
		{
			get { return _ViewLabelQueue; }
			set { SetProperty(ref _ViewLabelQueue, value); }
		}

		private string _partecipaLabel;
		public string PartecipaLabel
		{
			get { return _partecipaLabel; }
			set { SetProperty(ref _partecipaLabel, value); }
		}

		private bool _isVisibleRemoteVideo;
		public bool IsVisibleRemoteVideo
		{
			get { return _isVisibleRemoteVideo; }
			set { SetProperty(ref _isVisibleRemoteVideo, value); }
		}

		private string _LabelRemoteVideo;
		public string LabelRemoteVideo
		{
			get { return _LabelRemoteVideo; }
			set { SetProperty(ref _LabelRemoteVideo, value); }
		}

		private bool _isVisibleLocalVideo;
		public bool IsVisibleLocalVideo
		{
			get { return _isVisibleLocalVideo; }
			set { SetProperty(ref _isVisibleLocalVideo, value); }
		}

		private VideoAgoraProfile agoraProfile;

		/// <summary>
		/// roomName serves as both page title and room. The profile is also written to the static
		/// AgoraConsts, and AgoraConsts.CurrentVideoLive must already be set because its ID is read
		/// here.
		/// </summary>
		public LiveVideoModel(VideoAgoraProfile profile, string quality, string roomName = null)
		{
			Title = roomName;
			Room = roomName;
			Quality = quality;
			agoraProfile = profile;
			// With zero members the label reads "0 online".
			MembersCount = 0;
			updateUtentiLabel();
			IsVisibleLocalVideo = true;
			IsVisibleRemoteVideo = false;

			EndSessionCommand = new Command(OnEndSession);
			AudioMuteCommand = new Command(OnAudioMute);
			VideoMuteCommand = new Command(OnVideoMute);
			SpeakerCommand = new Command(OnSpeaker);
			SwitchCameraCommand = new Command(SwitchCamera);
			SettingsCommand = new Command(Settings);
			VideoTapCommand = new Command(TapVideo);
			PartecipaCommand = new Command(Partecipa);
			StartRTMPCommand = new Command(StartRTMP);
			SendCommand = new Command(InviaMessaggio);
			ViewQueueCommand = new Command(ViewQueue);
			EndCallCommand = new Command(EndCall);
			OutGoingText = null;

			AgoraConsts.VideoAgoraProfile = profile;

			// Every RTMP and call-to-action option starts off. RtmpConfigured reflects whether
			// RTMP is available, which decides later in Settings whether StartRTMP is called at
			// all.
			SettingCorrente.IdLive = AgoraConsts.CurrentVideoLive.ID;
			SettingCorrente.PartecipaLive = true;
			SettingCorrente.PartecipaEnabled = false;
			SettingCorrente.PartecipaDicitura = "";
			SettingCorrente.PartecipaOpened = false;
			SettingCorrente.CallToActionEnabled = false;
			SettingCorrente.CallToActionDicitura = "";
			SettingCorrente.CallToActionOpened = false;
			SettingCorrente.UserinCall = "";
			SettingCorrente.OneToOne = false;
			SettingCorrente.AcceptOpened = false;
			SettingCorrente.AcceptEnabled = false;
			SettingCorrente.RtmpConfigured = AgoraConsts.HasRTMP;
			SettingCorrente.RtmpEnabled = false;
			SettingCorrente.RtmpOpened = false;
			
			// The field has no initializer, so this branch runs on every construction. Because the
			// service instance is global, each model adds its own handlers until Deinit removes
			// them.
			if (_agoraService == null)
			{
				_agoraService = DependencyService.Get<IAgoraService>(DependencyFetchTarget.GlobalInstance);
				_agoraService.JoinChannelSuccess += (uid) => { };
				_agoraService.OnDisconnected += OnDisconnected;
				_agoraService.OnNewStream += OnNewStream;
				_agoraService.JoinChannelSuccess += OnJoinChannelSuccess;
			}
		}

		/// <summary>
		/// Bound to SendCommand. The text is first posted to the backend with action message_send.
		/// Only on Success == 1 is it broadcast as MESSAGE_APPROVED, carrying the display name and
		/// image from the response, and then raised locally through OnChatMessage. Nothing happens
		/// when the text is null or empty, or before Init has created the messaging client.
		/// </summary>
		private async void InviaMessaggio(object param){
            if (outgoingText != null && outgoingText != "" && _agoraRtmService != null)
			{
				HttpHelper httpHelper = new HttpHelper();
				httpHelper.OnResult += async (sender, e) =>
				{
					HttpHelperEventArgs<MsgVariablesHttpResponse> args = e as HttpHelperEventArgs<MsgVariablesHttpResponse>;
					MsgVariablesHttpResponse response = args.response;
					// The loading flag is cleared on both the result and the error path, so a
					// failed post does not leave the spinner on.
					Prometheus.AppIsLoading = false;

					if (response.Success == 1) {
						// Sending and clearing the entry text happen on the UI thread because
						// OutGoingText is bound to the view.
						Device.BeginInvokeOnMainThread(() => {
							_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
							{
								MessageType = AgoraRtmMessageType.MESSAGE_APPROVED.ToString(),
								Message = outgoingText,
								UserAccountName = response.user_display_name,
								Image = response.immagine,

							});
							OutGoingText = "";
						});
						response.message = outgoingText;
						OnChatMessage?.Invoke(this, response);
					}
					else
					{
						Exception ex = new Exception(response.Error);
						await Prometheus.DisplayError(response.Error, ex);
					}
				};
				httpHelper.OnError += (sender, e) =>
				{
					Prometheus.AppIsLoading = false;
				};
				httpHelper.Post<MsgVariablesHttpResponse>(
					"api_videocall_utils.php",
					new Dictionary<string, string> { 
						{ "action", "message_send" },
					},
					new Dictionary<string, string> {
						{ "message", outgoingText },
					}
				);
			}
        }

		/// <summary>
		/// Broadcasts an already composed message as approved, with no backend round trip, and
		/// clears the outgoing text like a normal send. It is skipped for a null or empty message
		/// or before Init.
		/// </summary>
		public void ApprovaMessaggio(string message, string user_display_name, string immagine)
		{
            if (message != null && message != "" && _agoraRtmService != null)
            {
				_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
				{
					MessageType = AgoraRtmMessageType.MESSAGE_APPROVED.ToString(),
					Message = message,
					UserAccountName = user_display_name,
					Image = immagine,

				});
				OutGoingText = "";
			}
        }

		private string outgoingText;
		public string OutGoingText
		{
			get
			{
				return outgoingText;
			}
			set
			{
				SetProperty(ref outgoingText, value);
			}
		}

		public ICommand SendCommand { get; set; }
		public List<string> UtentiInAttesa { get; set; }

		public EventHandler<MsgVariablesHttpResponse> OnChatMessage { get; set; }
		public EventHandler<AgoraRtmMessage> OnChatMessageReceived { get; set; }

		/// <summary>
		/// For example, MembersCount 3 gives "3 online".
		/// </summary>
		private void updateUtentiLabel()
		{
			UtentiLabel = (MembersCount).ToString() + " online";
		}

		private void Partecipa(object param)
		{
		}

		/// <summary>
		/// Toggles a tapped view between Fit and Hidden display modes; a parameter that is not an
		/// AgoraVideoView is ignored.
		/// </summary>
		private void TapVideo(object param)
		{
			var videoView = param as AgoraVideoView;
			if(videoView != null)
			{
				videoView.Mode = videoView.Mode == VideoDisplayMode.Fit ? VideoDisplayMode.Hidden : VideoDisplayMode.Fit;
			}
		}

		/// <summary>
		/// The flag only counts toggles, flipping once per call, and does not read back which
		/// camera is active.
		/// </summary>
		private void SwitchCamera(object param)
		{
			IsCameraSwitched = !IsCameraSwitched;
			_agoraService.ToggleCamera();
		}

		private string _MessageBounds;

		public string MessageBounds
		{
			get { return _MessageBounds; }
			set { SetProperty(ref _MessageBounds, value); }
		}

		/// <summary>
		/// AskedClose skips the close prompt once a close has been confirmed. AskEndCall is set to
		/// false by the wait loop on timeout so EndCall closes without asking, and EndCall sets it
		/// back to true.
		/// </summary>
		bool AskedClose = false;
		bool AskEndCall = true;
		/// <summary>
		/// Prevents EnqueueUser from stacking several "Vuoi rispondere?" prompts while one is still
		/// open.
		/// </summary>
		public bool PopUpRispondiDisplayed = false;

		/// <summary>
		/// tokenSourcewait stops the wait loop and tokenSource2 stops the ping loop; OnEndSession
		/// cancels tokenSource2.
		/// </summary>
		CancellationTokenSource tokenSourcewait = new CancellationTokenSource();
		CancellationTokenSource tokenSource2 = new CancellationTokenSource();
		/// <summary>
		/// Starts at 9 so the first ping tick reaches 10 and sends stay_up at once. After that,
		/// stay_up goes out every tenth tick, about every 20 seconds at 2 seconds per tick.
		/// </summary>
		int stayUpCounter = 9;
		/// <summary>
		/// Counts 2-second ticks while a call is pending; once it passes 8, after about 18 seconds,
		/// the wait loop ends the call.
		/// </summary>
		int stayUpCounter2 = 0;
		/// <summary>
		/// True from sending START_CALL until PARTECIPA_STARTED, a refusal, the partner leaving or
		/// the timeout clears it; the wait loop counts only while it is true.
		/// </summary>
		bool WaitTaskExecute = false;

		/// <summary>
		/// Ends the current one-to-one call, asking first unless the wait timeout cleared
		/// AskEndCall. CloseClicked guards against reentry; it is reset when the host cancels or
		/// once the call has been closed.
		/// </summary>
		public async void EndCall()
		{
			// A second tap while the prompt or teardown is running returns here.
			if (CloseClicked) return;
			CloseClicked = true;

			bool ok = true;
			if (AskEndCall)
			{
				ok = await Prometheus.DisplayAlert("Chiudi la chiamata", "Vuoi chiudere la chiamata?", "Chiudi", "Annulla", AlertKind.Generic);
			}

			if (ok)
			{
				// Tells the partner's device the call is over, then hides remote video, removes
				// that device from both waiting lists and resets UserInCall to the no-call state.
				_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
				{
					MessageType = AgoraRtmMessageType.PARTECIPA_ENDED.ToString(),
					User = UserInCall.device
				});
				IsVisibleRemoteVideo = false;
				_agoraService.SetRemoteVideoShown(false);
				DequeueUser(UserInCall.device);
				UserInCall.device = "";
				UserInCall.user = "";
				UserInCall.accepted = false;
				AskEndCall = true;

				// With auto-accept on, the next queued client is called straight away; otherwise
				// the host is asked. The queue is checked again after the prompt because messages
				// may change it while the alert is open.
				if (SettingCorrente.AcceptEnabled && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
				{
					PassaAlProssimo();
					CloseClicked = false;
				}
				else
				{
					if (SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0) {
						bool rispondi = await Prometheus.DisplayAlert("Hai altri Clienti in coda", "Vuoi passare al Cliente successivo?", "Si", "No, chiudi", AlertKind.Success);
						if (rispondi && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
						{
							PassaAlProssimo();
							CloseClicked = false;
						}
					}
				}
				CloseClicked = false;
			}
			else
			{
				CloseClicked = false;
			}
		}

		/// <summary>
		/// Opens the queue page over InAttesa and the current partner, and ViewQueueOpened blocks a
		/// second modal. On save, the page's UserInCall replaces ours: accepted sends START_CALL
		/// and arms the wait timer, otherwise START_CALL_REFUSED is sent. In both cases that device
		/// leaves the waiting lists.
		/// </summary>
		public async void ViewQueue() {
			if (ViewQueueOpened) return;
			var bookPage = new LiveVideoQueuePage(SettingCorrente.InAttesa);
			bookPage.UserInCall = UserInCall;
			bookPage.isModal = true;
			bookPage.OnSave += async (sender, e) => {
				UserInCall = bookPage.UserInCall;

				if (_agoraRtmService != null && UserInCall.accepted)
                {
					WaitTaskExecute = true;
					_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
					{
						MessageType = AgoraRtmMessageType.START_CALL.ToString(),
						User = UserInCall.device
					});
				}
				else if (_agoraRtmService != null && !UserInCall.accepted)
				{
					_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
					{
						MessageType = AgoraRtmMessageType.START_CALL_REFUSED.ToString(),
						User = UserInCall.device
					});
				}
				// Removes the handled device from both UtentiInAttesa and InAttesa, through the
				// rules in DequeueUser.
				DequeueUser(UserInCall.device);

				// Closing happens on the UI thread; the flag is reset first so the queue can be
				// opened again.
				Device.BeginInvokeOnMainThread(()=>{
					ViewQueueOpened = false;
					ControllerPage.ResetCustomControllerPage();
					ControllerPage.CloseModalPage();
				});
			};

			NavigationPage navPage = new NavigationPage(bookPage)
			{
				BarBackgroundColor = Configs.MainColors[0],
				BarTextColor = Configs.TextColors[0],
			};

			navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png",
			delegate {
				Device.BeginInvokeOnMainThread(()=>{
					ViewQueueOpened = false;
					ControllerPage.ResetCustomControllerPage();
					ControllerPage.CloseModalPage();
				});
			}));

			// Set before awaiting the modal, so taps during the opening animation return early.
			ViewQueueOpened = true;
			await ControllerPage.OpenModalPageAsync(navPage);
			ControllerPage.SetCustomControllerPage(navPage);
		}

		/// <summary>
		/// Asks the backend with action send_push to notify everyone, and on success shows a
		/// confirmation alert; the settings page triggers it through OnPush after its modal has
		/// been closed.
		/// </summary>
		private void InviaPush() {
			HttpHelper httpHelper = new HttpHelper();
			httpHelper.OnResult += async (sender, e) =>
			{
				HttpHelperEventArgs<GenericHttpResponse> args = e as HttpHelperEventArgs<GenericHttpResponse>;
				GenericHttpResponse response = args.response;
				Prometheus.AppIsLoading = false;

				if (response.Success == 1) {
					await Prometheus.DisplayAlert("Invio Notifica", "Notifica inviata a tutti", "Chiudi", "", AlertKind.Generic);
				}
				else
				{
					Exception ex = new Exception(response.Error);
					await Prometheus.DisplayError(response.Error, ex);
				}
			};
			httpHelper.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
			};
			httpHelper.Get<GenericHttpResponse>(
				"api_videocall_utils.php",
				new Dictionary<string, string> { 
					{ "action", "send_push" },
				},
				null,
				true
			);
		}

        /// <summary>
        /// The parameter is unboxed to bool, so a null or non-bool command parameter makes the cast
        /// throw.
        /// </summary>
        private void StartRTMP(object param)
		{
			_agoraService.StartRTMP((bool)param);
		}

		/// <summary>
		/// Opens the settings page over SettingCorrente, and SettingsOpened blocks a second one. On
		/// save the page's SettingIniziale becomes SettingCorrente, PartecipaEnabled is mirrored,
		/// and the queue label is shown only when both PartecipaEnabled and PartecipaLive are true.
		/// </summary>
		private async void Settings(object param)
		{
			if (SettingsOpened) return;

			var bookPage = new LiveVideoSettingsPage(SettingCorrente);
			bookPage.isModal = true;
			bookPage.OnSave += async (sender, e) => {
				SettingCorrente = bookPage.SettingIniziale;

				PartecipaEnabled = SettingCorrente.PartecipaEnabled;
				if (PartecipaEnabled && SettingCorrente.PartecipaLive) {
					ViewLabelQueue = true;
				}else{
					ViewLabelQueue = false;
				}

				// For example, RtmpEnabled true with RtmpConfigured true starts RTMP; RtmpEnabled
				// false with RtmpConfigured true stops it; when RTMP is not configured, StartRTMP
				// is not called.
				if (SettingCorrente.RtmpEnabled && SettingCorrente.RtmpConfigured) {
					StartRTMP(true);
				} else if (SettingCorrente.RtmpConfigured) {
					StartRTMP(false);
				}

				Device.BeginInvokeOnMainThread(()=>{
					SettingsOpened = false;
					ControllerPage.ResetCustomControllerPage();
					ControllerPage.CloseModalPage();
				});
			};

			// The modal is closed before the push is sent, so the success or error alert from
			// InviaPush appears over the live page.
			bookPage.OnPush += async (sender, e) => {
				Device.BeginInvokeOnMainThread(()=>{
					SettingsOpened = false;
					ControllerPage.ResetCustomControllerPage();
					ControllerPage.CloseModalPage();
				});
				InviaPush();
			};

			NavigationPage navPage = new NavigationPage(bookPage)
			{
				BarBackgroundColor = Configs.MainColors[0],
				BarTextColor = Configs.TextColors[0],
			};

			navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png",
			delegate {
				Device.BeginInvokeOnMainThread(()=>{
					SettingsOpened = false;
					ControllerPage.ResetCustomControllerPage();
					ControllerPage.CloseModalPage();
				});
			}));

			SettingsOpened = true;
			await ControllerPage.OpenModalPageAsync(navPage);
			ControllerPage.SetCustomControllerPage(navPage);

			// Choosing search closes the settings modal and opens a search page. Both selecting an
			// entry and closing the search page reopen Settings with the same parameter, and a
			// selection first replaces SettingCorrente with the search page's copy.
			bookPage.OnSearch += async (sender2, e2) => {
				Device.BeginInvokeOnMainThread(async ()=>{
					SettingsOpened = false;
					ControllerPage.ResetCustomControllerPage();
					await ControllerPage.CloseModalPage();

					var custListPage = new LiveVideoSearchPage(SettingCorrente);
					custListPage.OnSelect += async (sender3, e3) => {
						SettingCorrente = custListPage.SettingIniziale;
						Device.BeginInvokeOnMainThread(async ()=>{
							ControllerPage.ResetCustomControllerPage();
							await ControllerPage.CloseModalPage();
							Settings(param);
						});
					};
					NavigationPage navPage2 = new NavigationPage(custListPage)
					{
						BarBackgroundColor = Configs.MainColors[0],
						BarTextColor = Configs.TextColors[0],
					};

					navPage2.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png",
						delegate {
							Device.BeginInvokeOnMainThread(async ()=>{
								ControllerPage.ResetCustomControllerPage();
								await ControllerPage.CloseModalPage();
								Settings(param);
							});
						}
					));

					// Opening is not awaited here, so the page is registered while it is still
					// animating in.
					ControllerPage.OpenModalPageAsync(navPage2);
					ControllerPage.SetCustomControllerPage(navPage2);
				});
			};
		}

		/// <summary>
		/// The flag is flipped first and its new value sent to the service, so the flag is what the
		/// view shows.
		/// </summary>
		private void OnSpeaker(object param)
		{
			IsSpeakerEnabled = !IsSpeakerEnabled;
			_agoraService.SetSpeakerEnabled(IsSpeakerEnabled);
		}

		/// <summary>
		/// Same toggle pattern as the speaker: flip the flag, then pass the new value to the
		/// service.
		/// </summary>
		private void OnAudioMute(object param)
		{
			IsAudioMute = !IsAudioMute;
			_agoraService.SetAudioMute(IsAudioMute);
		}

		/// <summary>
		/// Same toggle pattern for the local video: flip the flag, then pass the new value to the
		/// service.
		/// </summary>
		private void OnVideoMute(object param)
		{
			IsVideoMute = !IsVideoMute;
			_agoraService.SetVideoMute(IsVideoMute);
		}

		/// <summary>
		/// The close prompt appears only until a close has been confirmed. A null or true parameter
		/// also closes the modal page, while false leaves it open. Cancelling resets CloseClicked,
		/// and a confirmed close leaves it true.
		/// </summary>
		private async void OnEndSession(object param)
		{
			CloseClicked = true;

			bool ok = true;
			if (!AskedClose)
			{
				ok = await Prometheus.DisplayAlert("Chiudi la Diretta", "Sei sicuro di chiudere la Diretta?", "Confermo", "Annulla", AlertKind.Success);
			}

			if (ok)
			{
				AskedClose = true;
				// The ping loop is cancelled before the _isEnded check, so a repeated confirmation
				// still cancels it while skipping the rest.
				tokenSource2.Cancel();

				if (_isEnded) return;
				_isEnded = true;

				if (_agoraService != null) _agoraService.EndSession();

				// LIVE_CLOSED is broadcast before LeaveChannel and Logout, which end this client's
				// membership of the channel.
				if (_agoraRtmService != null)
				{
					_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
					{
						MessageType = AgoraRtmMessageType.LIVE_CLOSED.ToString(),
					});
					_agoraRtmService.LeaveChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
					_agoraRtmService.Logout();
				}

				if (param == null || (param is bool && (bool)param))
				{
					await ControllerPage.CloseModalPage();
				}
				Deinit();
			}
			else
			{
				CloseClicked = false;
			}
		}


		/// <summary>
		/// Detaches the video handlers and four of the channel handlers, then reports the end to
		/// the backend with stop_live; only a response with Success other than 1 shows an error.
		/// </summary>
		private void Deinit()
		{
			if (_agoraService != null)
			{
				_agoraService.OnDisconnected -= OnDisconnected;
				_agoraService.OnNewStream -= OnNewStream;
				_agoraService.JoinChannelSuccess -= OnJoinChannelSuccess;
			}
			if (_agoraRtmService != null)
			{
				_agoraRtmService.OnLoggedStatus -= _agoraRtmService_OnLoggedStatus;
				_agoraRtmService.OnMessageReceived -= _agoraRtmService_OnMessageReceived;
				_agoraRtmService.OnJoinChannel -= _agoraRtmService_OnJoinChannel;
				_agoraRtmService.OnLeaveChannel -= _agoraRtmService_OnLeaveChannel;
			}

			HttpHelper httpHelper = new HttpHelper();
			httpHelper.OnResult += async (sender, e) =>
			{
				HttpHelperEventArgs<AgoraVariablesHttpResponse> args = e as HttpHelperEventArgs<AgoraVariablesHttpResponse>;
				AgoraVariablesHttpResponse response = args.response;
				Prometheus.AppIsLoading = false;

				if (response.Success != 1)
				{
					Exception ex = new Exception(response.Error);
					await Prometheus.DisplayError(response.Error, ex);
				}
			};
			httpHelper.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
			};
			httpHelper.Get<AgoraVariablesHttpResponse>(
				"api_videocall_utils.php",
				new Dictionary<string, string> { 
					{ "action", "stop_live" },
				},
				null,
				true
			);
		}

		/// <summary>
		/// Resets the session flags and turns the loading indicator on, which the set_stream
		/// response in OnJoinChannelSuccess later turns off. The messaging client is created and
		/// wired only once, on the UI thread. The success callback of Login creates the room's
		/// channel, and joining it raises OnJoinChannel.
		/// </summary>
		public void Init()
		{
			_isEnded = false;
			StartedSession = false;

			PartecipaEnabled = false;
			ViewLabelQueue = false;
			PartecipaLabel = "0 in attesa";
			Prometheus.AppIsLoading = true;

			if (_agoraRtmService == null)
			{
				Device.BeginInvokeOnMainThread(() => {
					// NewInstance gives this model its own messaging client, unlike the global
					// video service.
					_agoraRtmService = DependencyService.Get<IAgoraRtmService>(DependencyFetchTarget.NewInstance);
					_agoraRtmService.Init();
					_agoraRtmService.OnLoggedStatus += _agoraRtmService_OnLoggedStatus;
					_agoraRtmService.OnMessageReceived += _agoraRtmService_OnMessageReceived;
					_agoraRtmService.OnMemberJoined += _agoraRtmService_OnMemberJoined;
					_agoraRtmService.OnMemberLeft += _agoraRtmService_OnMemberLeft;
					_agoraRtmService.OnJoinChannel += _agoraRtmService_OnJoinChannel;
					_agoraRtmService.OnLeaveChannel += _agoraRtmService_OnLeaveChannel;
					_agoraRtmService.OnGetMembers += _agoraRtmService_OnGetMembers;

					_agoraRtmService.Login(AgoraConsts.UserToken.Token, AgoraConsts.UserToken.ChannelName,

						() =>
						{
							Device.BeginInvokeOnMainThread(() => {
								_agoraRtmService.CreateChannel(AgoraConsts.CurrentVideoLive.RtmChannelName);
							});
						},
						() =>
						{
						});

				});
			}
		}

		/// <summary>
		/// Updates the member count and drops the id from the waiting lists. When the leaver is the
		/// current partner, the call state and wait timer are cleared, the host is told, and the
		/// queue moves on automatically or after asking.
		/// </summary>
		private async void _agoraRtmService_OnMemberLeft(string memberId)
		{
			currentMembers.Remove(memberId);
			MembersCount = currentMembers.Count;
			updateUtentiLabel();

			DequeueUser(memberId);

			if (memberId == UserInCall.device) {
				IsVisibleRemoteVideo = false;
				_agoraService.SetRemoteVideoShown(false);
				UserInCall.device = "";
				UserInCall.user = "";
				UserInCall.accepted = false;
				WaitTaskExecute = false;

				await Prometheus.DisplayAlert("Chiamata terminata", LabelRemoteVideo + " ha chiuso la chiamata", "Chiudi", "", AlertKind.Generic);

				if (SettingCorrente.AcceptEnabled && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0) {
					PassaAlProssimo();
				}else{
					if (SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
					{
						bool rispondi = await Prometheus.DisplayAlert("Hai altri Clienti in coda", "Vuoi passare al Cliente successivo?", "Si", "No, chiudi", AlertKind.Success);
						if (rispondi && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
						{
							PassaAlProssimo();
						}
					}
				}
			}
		}

		/// <summary>
		/// Callers must make sure InAttesa is non-null and non-empty. For example, with InAttesa
		/// [A, B], A becomes the accepted partner, START_CALL is sent to A, the wait timer is
		/// armed, and DequeueUser(A) leaves [B].
		/// </summary>
		private void PassaAlProssimo(){

			UserInCall.device = SettingCorrente.InAttesa[0].device;
			UserInCall.user = SettingCorrente.InAttesa[0].user;
			UserInCall.accepted = true;
			WaitTaskExecute = true;

			if (_agoraRtmService != null)
			{
				_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
				{
					MessageType = AgoraRtmMessageType.START_CALL.ToString(),
					User = UserInCall.device
				});
			}
			DequeueUser(UserInCall.device);
		}

		/// <summary>
		/// Joins are counted without a duplicate check, so the label shows the number of join
		/// events net of leaves.
		/// </summary>
		private void _agoraRtmService_OnMemberJoined(string memberId)
		{
			currentMembers.Add(memberId);
			MembersCount = currentMembers.Count;
			updateUtentiLabel();
		}

		private void _agoraRtmService_OnGetMembers(bool success, int userCount)
		{
		}

		private void _agoraRtmService_OnLoggedStatus(bool obj)
		{
		}

		private async void _agoraRtmService_OnMessageReceived(string user, AgoraRtmMessage message)
		{
			// The message type is matched against enum names as strings. PARTECIPA_STARTED means
			// the partner has joined the call, so remote video is shown under the partner's name
			// and the timeout is stopped.
			if (message != null && message.MessageType == AgoraRtmMessageType.PARTECIPA_STARTED.ToString())
			{
				IsVisibleRemoteVideo = true;
				LabelRemoteVideo = UserInCall.user;
				_agoraService.SetRemoteVideoShown(true);
				WaitTaskExecute = false;
			}
			else if (message != null && message.MessageType == AgoraRtmMessageType.PARTECIPA_ENDED.ToString())
			{
				// When the partner ends the call, the same cleanup and queue advance as in EndCall
				// run, without broadcasting PARTECIPA_ENDED back.
				IsVisibleRemoteVideo = false;
				_agoraService.SetRemoteVideoShown(false);
				DequeueUser(UserInCall.device);
				UserInCall.device = "";
				UserInCall.user = "";
				UserInCall.accepted = false;

				await Prometheus.DisplayAlert("Chiamata terminata", LabelRemoteVideo + " ha chiuso la chiamata", "Chiudi", "", AlertKind.Generic);

				if (SettingCorrente.AcceptEnabled && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0) {
					PassaAlProssimo();
				}else{
					if (SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
					{
						bool rispondi = await Prometheus.DisplayAlert("Hai altri Clienti in coda", "Vuoi passare al Cliente successivo?", "Si", "No, chiudi", AlertKind.Success);
						if (rispondi && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
						{
							PassaAlProssimo();
						}
					}
				}
			}
			else if (message.MessageType == AgoraRtmMessageType.MESSAGE_SEND.ToString())
            {
				// The sender id is copied onto the message before it is passed to
				// OnChatMessageReceived subscribers.
				message.User = user;
                OnChatMessageReceived?.Invoke(this, message);
            }
			else if(message.MessageType == AgoraRtmMessageType.ENQUEUE.ToString())
            {
				// Enqueue requests are de-duplicated by sender id: with [A], a repeat from A is
				// ignored, while one from B makes the label "2 in attesa" and registers B with the
				// backend.
				message.User = user;
				bool addToList = false;
				if (UtentiInAttesa == null)
				{
					UtentiInAttesa = new List<string>
					{
						user
					};
					addToList = true;
				}
				else
				{
					if (!UtentiInAttesa.Contains(user))
					{
						UtentiInAttesa.Add(user);
						addToList = true;
					}
				}
				

				if (addToList){
					PartecipaLabel = UtentiInAttesa.Count.ToString() + " in attesa";
					EnqueueUser(message);
				}
			}else if(message.MessageType == AgoraRtmMessageType.DEQUEUE.ToString()){
				// The waiting client withdrew, so it is removed from both lists.
				DequeueUser(user);
			}else if(message.MessageType == AgoraRtmMessageType.START_CALL_REFUSED.ToString()){
				// The invited client refused, so it is dropped, the call state and timer are
				// cleared, and the next client is called automatically or after asking.
				DequeueUser(user);

				UserInCall.device = "";
				UserInCall.user = "";
				UserInCall.accepted = false;
				WaitTaskExecute = false;

				if (SettingCorrente.AcceptEnabled && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0) {
					PassaAlProssimo();
				}else{
					if (SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0) {
						bool rispondi = await Prometheus.DisplayAlert("Chiamata rifiutata", "Vuoi passare al Cliente successivo?", "Si", "No, chiudi", AlertKind.Success);
						if (rispondi && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
						{
							PassaAlProssimo();
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds UtentiInAttesa without the given id, and a list that ends up empty becomes
		/// null, hence the "0 in attesa" branch. For example, [A, B] minus A gives [B], and [A]
		/// minus A gives null. InAttesa is filtered only when the id was in UtentiInAttesa.
		/// </summary>
		private void DequeueUser(string user){
			bool addToList = false;
			if (UtentiInAttesa != null && UtentiInAttesa.Contains(user))
			{
				List<string> tmpUtentiInAttesa = null;
				foreach(string s in UtentiInAttesa){
					if(s != user){
						if(tmpUtentiInAttesa == null){
							tmpUtentiInAttesa = new List<string>();
							tmpUtentiInAttesa.Add(s);
						}else{
							tmpUtentiInAttesa.Add(s);
						}
					}
				}
				UtentiInAttesa = tmpUtentiInAttesa;
				addToList = true;
			}

            if (addToList)
            {
                if (UtentiInAttesa != null){
                    PartecipaLabel = UtentiInAttesa.Count.ToString() + " in attesa";
                }else{
					PartecipaLabel = "0 in attesa";
				}

				// InAttesa is filtered by device in the same way and also becomes null when empty,
				// so every reader checks for both null and Count.
				if (SettingCorrente.InAttesa != null) {
					List<EnqueueUser> tmpInAttesa = null;
					foreach (EnqueueUser e in SettingCorrente.InAttesa)
					{
						if (e.device != user)
						{
							if (tmpInAttesa == null)
							{
								tmpInAttesa = new List<EnqueueUser>();
								tmpInAttesa.Add(e);
							}
							else
							{
								tmpInAttesa.Add(e);
							}
						}
					}
					SettingCorrente.InAttesa = tmpInAttesa;
				}
            }
		}

		/// <summary>
		/// Runs on the UI thread and posts the device with action enqueue. On success, the
		/// backend's record (user, device, image, time) is appended to InAttesa. When no call is
		/// accepted, auto-accept calls the queue head, which is not necessarily the new client;
		/// otherwise the host gets one prompt at a time.
		/// </summary>
		private void EnqueueUser(AgoraRtmMessage message)
		{
			Device.BeginInvokeOnMainThread(() => {
				HttpHelper httpHelper = new HttpHelper();
				httpHelper.OnResult += async (sender2, e) =>
				{
					HttpHelperEventArgs<EnqueueUser> args = e as HttpHelperEventArgs<EnqueueUser>;
					EnqueueUser response = args.response;

					if (response.Success == 1)
					{
						EnqueueUser tmpUtenteResponse = new EnqueueUser
						{
							user = response.user,
							device = response.device,
							immagine = response.immagine,
							time = response.time
						};

						if (SettingCorrente.InAttesa == null)
						{
							SettingCorrente.InAttesa = new List<EnqueueUser>
							{
								tmpUtenteResponse
							};
						}else{
							SettingCorrente.InAttesa.Add(tmpUtenteResponse);
						}

						if (SettingCorrente.AcceptEnabled && !UserInCall.accepted) {
							PassaAlProssimo();
						}else if(!UserInCall.accepted && !PopUpRispondiDisplayed){
							PopUpRispondiDisplayed = true;
							bool rispondi = await Prometheus.DisplayAlert("Hai Clienti in coda", "Vuoi rispondere?", "Si", "No, chiudi", AlertKind.Success);
							if (rispondi && SettingCorrente.InAttesa != null && SettingCorrente.InAttesa.Count > 0)
							{
								PassaAlProssimo();
							}
							PopUpRispondiDisplayed = false;
						}
					}
					else
					{
						Exception ex = new Exception(response.Error);
					}
				};
				httpHelper.OnError += (sender2, e) =>
				{
				};
				httpHelper.Post<EnqueueUser>(
					"api_videocall_utils.php",
					new Dictionary<string, string> {
							{ "action", "enqueue" },
					},
					new Dictionary<string, string> {
							{ "device", message.User },
					}
				);
			});
		}

		/// <summary>
		/// A background loop that polls every 2 seconds while idle. While WaitTaskExecute is true
		/// it counts ticks, and after the ninth, about 18 seconds without PARTECIPA_STARTED, it
		/// clears the flag, turns off the end-call prompt and runs EndCall on the UI thread.
		/// EndCall broadcasts PARTECIPA_ENDED and advances the queue.
		/// </summary>
		private void StartWaitTask()
		{
			Task t = Task.Run(async () =>
			{
				while (true)
				{
					// Cancellation ends the task by throwing from here or from the check inside
					// the inner loop.
					tokenSourcewait.Token.ThrowIfCancellationRequested();
					stayUpCounter2 = 0;
					while (WaitTaskExecute)
					{
						stayUpCounter2++;
						if (tokenSourcewait.IsCancellationRequested)
						{
							tokenSourcewait.Token.ThrowIfCancellationRequested();
						}
						await Task.Delay(2000);
						if (stayUpCounter2 > 8)
						{
							stayUpCounter2 = 0;
							WaitTaskExecute = false;
							AskEndCall = false;
							Device.BeginInvokeOnMainThread(() => EndCall());
						}
					}

					stayUpCounter2 = 0;
					await Task.Delay(2000);
				}
			}, tokenSourcewait.Token);
		}

		/// <summary>
		/// A background loop that, every 2 seconds, broadcasts PING_LIVE with the current button
		/// settings and, on every tenth tick, also sends stay_up to the backend, ignoring the
		/// response. Cancelling tokenSource2 in OnEndSession stops it.
		/// </summary>
		private void StartPingTask()
        {
			Task t = Task.Run(async () =>
            {
				while (true)
                {
					tokenSource2.Token.ThrowIfCancellationRequested();
					stayUpCounter = 9;
					while (true)
                    {
						stayUpCounter++;
						if (tokenSource2.IsCancellationRequested)
						{
						    tokenSource2.Token.ThrowIfCancellationRequested();
						}
						await Task.Delay(2000);

						if (_agoraRtmService != null)
                        {

							// SettingCorrente is read when the work runs on the UI thread, so
							// saved settings reach viewers within one tick.
							Device.BeginInvokeOnMainThread(() =>
							{
								_agoraRtmService.SendToChannel(AgoraConsts.CurrentVideoLive.RtmChannelName, new AgoraRtmMessage()
								{
									MessageType = AgoraRtmMessageType.PING_LIVE.ToString(),
									PartecipaEnabled = SettingCorrente.PartecipaEnabled,
									BtnPartecipa = SettingCorrente.PartecipaDicitura,
									BtnCallToAction = SettingCorrente.CallToActionDicitura,
									CallToActionEnabled = SettingCorrente.CallToActionEnabled,
									CallToActionUrl = SettingCorrente.CallToActionUrl,
									PartecipaLive = SettingCorrente.PartecipaLive,
								});

								HttpHelper httpHelper = new HttpHelper();
								httpHelper.OnResult += async (sender, e) =>
								{
									HttpHelperEventArgs<AgoraVariablesHttpResponse> args = e as HttpHelperEventArgs<AgoraVariablesHttpResponse>;
									AgoraVariablesHttpResponse response = args.response;
								};
								httpHelper.OnError += (sender, e) =>
								{
								};

								if (stayUpCounter >= 10)
                                {
									stayUpCounter = 0;
									httpHelper.Get<AgoraVariablesHttpResponse>(
									"api_videocall_utils.php",
									new Dictionary<string, string> {
										{ "action", "stay_up" },
									},
									null,
									true);
								}
							});
                        }
					}
				}
            }, tokenSource2.Token);
        }

		/// <summary>
		/// Called when the video channel is joined. It sends the returned uid as id_stream,
		/// together with Quality, using action set_stream. Success marks the session started, and
		/// either outcome clears the loading flag set by Init.
		/// </summary>
		private void OnJoinChannelSuccess(uint obj)
		{
			HttpHelper httpHelper = new HttpHelper();
			httpHelper.OnResult += async (sender, e) =>
			{
				HttpHelperEventArgs<AgoraVariablesHttpResponse> args = e as HttpHelperEventArgs<AgoraVariablesHttpResponse>;
				AgoraVariablesHttpResponse response = args.response;
				Prometheus.AppIsLoading = false;

				if (response.Success == 1)
				{
					StartedSession = true;
				}
				else
				{
					Exception ex = new Exception(response.Error);
					await Prometheus.DisplayError(response.Error, ex);
				}
			};
			httpHelper.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
			};
			httpHelper.Get<AgoraVariablesHttpResponse>(
				"api_videocall_utils.php",
				new Dictionary<string, string> { 
					{ "action", "set_stream" },
					{ "id_stream", $"{obj}" },
					{ "quality", Quality },
				},
				null,
				true
			);
		}

		/// <summary>
		/// Both loops start whether or not the join succeeded, and the member list is requested
		/// only on success.
		/// </summary>
		private void _agoraRtmService_OnJoinChannel(bool obj)
		{
			StartPingTask();
			StartWaitTask();

			if (obj) {
				_agoraRtmService.GetMembers(AgoraConsts.CurrentVideoLive.RtmChannelName);
			}
		}

		private void _agoraRtmService_OnLeaveChannel(bool obj) { }

		private void OnNewStream(uint arg1, int arg2, int arg3)
		{
		}

		private void OnDisconnected(uint obj)
		{
		}
	}
}
