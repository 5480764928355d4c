// Plain stand-ins of the remaining phone services the app asks DependencyService for: what this machine can do of each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Prometheus.Core.EventsArgs;
using Prometheus.Rtm;
using Prometheus.Utils;
using Valsaria.Services;
using Valsaria.Services.Media;
using Valsaria.Services.Media.Core;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Xamarin.Forms;
using Timer = System.Threading.Timer;
using App = Prometheus.Prometheus;

namespace Host
{
	/// <summary>This machine has no location: no fix is ever obtained.</summary>
	public sealed class HostLocation : Prometheus.IMyLocation, Prometheus.ILocationProvider
	{
		public event EventHandler<ILocationEventArgs> locationObtained;
		public event Action<bool> OnLocationChanged;
		public void ObtainMyLocation() { }
		public void StartLocatingUser() => HostApp.Loop.Post(() => OnLocationChanged?.Invoke(false));
	}

	public sealed class HostPhone : IPhoneService
	{
		public string CellularProvider => null;
		public bool? IsCellularDataEnabled => false;
		public bool? IsCellularDataRoamingEnabled => false;
		public bool? IsNetworkAvailable => true;
		public string ICC => null;
		public string MCC => null;
		public string MNC => null;
		public bool CanSendSMS => true;
		public void DialNumber(string number) => HostApp.Record("dial " + number);
		public void SendSMS(string to, string body) => HostApp.Record("sms " + to + ": " + body);
	}

	public sealed class HostBadge : IBadgeManager
	{
		public int Count { get; private set; }
		public void SetBadge(int number) => Count = number;
		public int GetBadgeNumber() => Count;
	}

	/// <summary>Camera and file chooser: the chosen file comes back through OnMediaSelected once the user hands it in.</summary>
	public sealed class HostMediaPicker : IMediaPicker
	{
		public bool IsCameraAvailable => true;
		public bool IsPhotosSupported => true;
		public bool IsVideosSupported => true;
		public EventHandler<MediaPickerArgs> OnMediaSelected { get; set; }
		public EventHandler<MediaPickerErrorArgs> OnError { get; set; }
		public void SelectPhotoAsync(CameraMediaStorageOptions options, int filePickerHashCode) => Wait("photo", filePickerHashCode);
		public void TakePhotoAsync(CameraMediaStorageOptions options, int filePickerHashCode) => Wait("camera photo", filePickerHashCode);
		public void SelectVideoAsync(VideoMediaStorageOptions options, int filePickerHashCode) => Wait("video", filePickerHashCode);
		public void TakeVideoAsync(VideoMediaStorageOptions options, int filePickerHashCode) => Wait("camera video", filePickerHashCode);
		public void SelectFileAsync(FilePickerOptions options, int filePickerHashCode) => Wait("file", filePickerHashCode);

		void Wait(string what, int hash) => HostApp.WaitForFile(what, path =>
		{
			if (path != null) OnMediaSelected?.Invoke(this, new MediaPickerArgs(new MediaFile(path, () => File.OpenRead(path)), hash));
		});
	}

	/// <summary>The video call engine: joins at once (uid 1) and records what the app asks of it.</summary>
	public sealed class HostAgora : Prometheus.Videocall.IAgoraService
	{
		public event Action<uint> JoinChannelSuccess;
		public event Action<uint> OnDisconnected;
		public event Action<uint, int, int> OnNewStream;

		public void StartSession(string sessionId, string agoraAppId, string token = null)
		{
			HostApp.Record("call: joined " + sessionId);
			HostApp.Loop.Post(() => JoinChannelSuccess?.Invoke(1));
		}

		public void EndSession() => HostApp.Record("call: left");
		public void ToggleCamera() => HostApp.Record("call: camera switched");
		public void SetSpeakerEnabled(bool enabled) => HostApp.Record("call: speaker " + (enabled ? "on" : "off"));
		public void SetAudioMute(bool muted) => HostApp.Record("call: audio " + (muted ? "muted" : "on"));
		public void SetVideoMute(bool muted) => HostApp.Record("call: video " + (muted ? "muted" : "on"));
		public void SetRemoteVideoShown(bool shown) { }
		public void StartRTMP(bool start) => HostApp.Record("call: broadcast " + (start ? "started" : "stopped"));
		public void Partecipa(bool partecipa) => HostApp.Record("call: partecipa " + partecipa);
	}

	/// <summary>The live-channel messaging engine: logs in and joins at once; messages sent are recorded.</summary>
	public sealed class HostAgoraRtm : IAgoraRtmService
	{
		public event Action<string, AgoraRtmMessage> OnMessageReceived;
		public event Action<string> OnMemberJoined;
		public event Action<string> OnMemberLeft;
		public event Action<bool> OnJoinChannel;
		public event Action<bool> OnLeaveChannel;
		public event Action<bool> OnLoggedStatus;
		public event Action<bool, int> OnGetMembers;

		public void Init() { }
		public void Login(string token, string account, Action onCompletion, Action onError) => HostApp.Loop.Post(() => { OnLoggedStatus?.Invoke(true); onCompletion?.Invoke(); });
		public void Logout() => HostApp.Loop.Post(() => OnLoggedStatus?.Invoke(false));
		public void CreateChannel(string channelName) => HostApp.Loop.Post(() => OnJoinChannel?.Invoke(true));
		public void SendToChannel(string channel, AgoraRtmMessage msg) => HostApp.Record("live message " + msg?.MessageType + ": " + msg?.Message);
		public void LeaveChannel(string channel) => HostApp.Loop.Post(() => OnLeaveChannel?.Invoke(true));
		public void GetMembers(string channel) => HostApp.Loop.Post(() => OnGetMembers?.Invoke(true, 1));
	}

	/// <summary>Google sharing: nothing is shared.</summary>
	public sealed class HostGoogleShare : Valsaria.Services.Social.Google.IShareService
	{
		public void ShareContent(string contentUrl) { }
	}

	/// <summary>The address book: a saved contact is recorded; the keyboard never reports itself.</summary>
	public sealed class HostContacts : IAddContact, IKeyboardService
	{
		public event EventHandler KeyboardIsShown;
		public event EventHandler KeyboardIsHidden;
		public void AddContactData(Prometheus.UtilityPages.CardData card_data) => HostApp.Record("contact saved: " + card_data?.firstName + " " + card_data?.lastName);
	}
}
