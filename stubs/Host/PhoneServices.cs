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
	/// <summary>Every permission counts as granted already, so no dialog is raised (as on a phone where the user granted them).</summary>
	public sealed class HostPermissions : Prometheus.IPermissionRequester
	{
		public void RequestPermission() { }
	}

	/// <summary>This machine has no location: no fix is ever obtained.</summary>
	public sealed class HostLocation : Prometheus.IMyLocation, Prometheus.ILocationProvider
	{
		public event EventHandler<ILocationEventArgs> locationObtained;
		public event Action<bool> OnLocationChanged;
		public void ObtainMyLocation() { }
		public void StartLocatingUser() => HostApp.Loop.Post(() => OnLocationChanged?.Invoke(false));
	}

	public sealed class HostStatusBar : IStatusBarHelper
	{
		public void Hide(bool hide = true) { }
		public void NetworkActivityIndicatorVisible(bool isVisible) { }
		public void SetStatusBarColor(Color NavBarColor) { }
	}

	/// <summary>The notification shade: shown and scheduled notifications are printed on the screen.</summary>
	public sealed class HostNotifications : Prometheus.ILocalNotificationHelper
	{
		readonly List<string> shown = new List<string>();
		readonly Dictionary<string, Timer> scheduled = new Dictionary<string, Timer>();

		public void Show(string title, string body) => HostApp.Record("notification: " + title + " | " + body);

		// As MainApplication.ShowLocalNotification: shown, and the payload handed to the app at once.
		public bool Show(string title, string body, Dictionary<string, string> userInfo, string idNotification)
		{
			Show(title, body);
			if (App.AppStatusWhenPush != Prometheus.AppStatus.Launching) App.AppStatusWhenPush = App.CurrentApplicationStatus;
			HostApp.App?.HandleNotification(userInfo);
			lock (shown)
			{
				var seen = shown.Contains(idNotification);
				if (App.CurrentApplicationStatus != Prometheus.AppStatus.Sleeping) return true;
				if (!seen) shown.Add(idNotification);
				return !seen;
			}
		}

		public string Schedule(string title, string body, double inSecs, Dictionary<string, string> userInfo = null)
		{
			var id = Guid.NewGuid().ToString();
			lock (scheduled) scheduled[id] = new Timer(_ => { if (DeleteScheduled(id)) Show(title, body); }, null, (int)inSecs * 1000, Timeout.Infinite);
			return id;
		}

		public bool DeleteScheduled(string deviceId)
		{
			lock (scheduled)
			{
				if (!scheduled.Remove(deviceId, out var t)) return false;
				t.Dispose();
				return true;
			}
		}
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

	/// <summary>Addresses go to the phone's "open" (the host's list of opened URIs); there are no other apps to launch by package name.</summary>
	public sealed class HostAppLauncher : IAppHandler, IUrlSchemeManager, IFileService
	{
		public Task<bool> LaunchApp(string uri)
		{
			if (!uri.Contains("://")) return Task.FromResult(false);
			Device.OpenUri(new Uri(uri));
			return Task.FromResult(true);
		}

		public void OpenMapPin(string address) => Device.OpenUri(new Uri("geo:0,0?q=" + address));

		public void OpenMapPin(double lat, double lng, string mapPinLabel)
		{
			var p = FormattableString.Invariant($"{lat},{lng}");
			Device.OpenUri(new Uri("geo:" + p + "?q=" + p + "(" + mapPinLabel + ")"));
		}

		/// <summary>Downloads the file into the data folder and opens it.</summary>
		public async void OpenFile(string url)
		{
			var folder = Directory.CreateDirectory(Path.Combine(HostApp.DataFolder, "downloads")).FullName;
			var file = Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath));
			try
			{
				using var client = new HttpClient();
				File.WriteAllBytes(file, await client.GetByteArrayAsync(url));
				HostApp.Record("open file " + file);
			}
			catch (Exception e) { HostApp.Record("download failed " + url + ": " + e.Message); }
		}
	}

	public sealed class HostBadge : IBadgeManager
	{
		public int Count { get; private set; }
		public void SetBadge(int number) => Count = number;
		public int GetBadgeNumber() => Count;
	}

	public sealed class HostPictures : IPictureManager
	{
		static string PathOf(string name) => Path.Combine(Directory.CreateDirectory(Path.Combine(HostApp.DataFolder, "pictures")).FullName, name);
		public void SavePictureToDisk(string filename, byte[] imageData) => File.WriteAllBytes(PathOf(filename), imageData);
		public byte[] GetPictureFromDisk(string filename) => File.Exists(PathOf(filename)) ? File.ReadAllBytes(PathOf(filename)) : null;
		public void DeletePictureFromDisk(string fileName) => File.Delete(PathOf(fileName));
	}

	/// <summary>The gallery: each pick waits for the file the user hands in with "pick FILE".</summary>
	public sealed class HostMultiPicker : IMultiMediaPickerInstanceService, IMultiMediaPickerService
	{
		IMultiMediaPickerServiceDelegate del;
		public IMultiMediaPickerService GetMultiMediaPickerService() => this;
		public void SetMultiMediaPickerServiceDelegate(IMultiMediaPickerServiceDelegate del) => this.del = del;
		public Task<IList<PickerMediaFile>> PickPhotosAsync() => Pick("photos");
		public Task<IList<PickerMediaFile>> PickVideosAsync() => Pick("videos");
		public void Clean() { }

		Task<IList<PickerMediaFile>> Pick(string what)
		{
			var done = new TaskCompletionSource<IList<PickerMediaFile>>();
			var target = del;
			HostApp.WaitForFile("gallery " + what, path =>
			{
				var files = new List<PickerMediaFile>();
				if (path != null)
				{
					var ext = Path.GetExtension(path).ToLowerInvariant();
					files.Add(new PickerMediaFile { Path = path, Type = ext == ".mp4" || ext == ".mov" || ext == ".3gp" ? PickerMediaFileType.Video : PickerMediaFileType.Image });
					target?.OnMediaPicked(files[0]);
				}
				target?.OnMediaPickedCompleted(files);
				done.SetResult(files);
			});
			return done.Task;
		}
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

	public sealed class HostMediaPlayer : IMediaPlayer
	{
		public bool IsPlaying { get; private set; }
		public bool PlayInBackground { get; set; }
		public string DataSource { get; set; }
		public event EventHandler OnCompletion;
		public void Prepare() { }
		public void Start() { IsPlaying = true; HostApp.Record("play " + DataSource); }
		public void Pause() => IsPlaying = false;
		public void Stop() => IsPlaying = false;
		public void Reset() { IsPlaying = false; DataSource = null; }
		public void Release() => Reset();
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

	/// <summary>Social sign-in and sharing: nobody is signed in, a sign-in ends as cancelled, shares and tracking do nothing.</summary>
	public sealed class HostSocial : Prometheus.Core.Social.ILoginService, Prometheus.Core.Social.Facebook.IFacebookLoginService, Prometheus.Core.Social.Facebook.IEventService,
		Valsaria.Services.Social.Facebook.IShareService, Valsaria.Services.Social.Facebook.IInviteService, Valsaria.Services.Social.Google.IShareService
	{
		public bool IsLogged => false;
		public bool LoggedInAttacched { get; set; }
		public EventHandler<LogInEventArgs> LoggedIn { get; set; }
		public bool LoggedOutAttacched { get; set; }
		public EventHandler LoggedOut { get; set; }
		public bool CancelledAttacched { get; set; }
		public EventHandler Cancelled { get; set; }
		public bool FailedAttacched { get; set; }
		public EventHandler<Prometheus.Core.EventsArgs.ErrorEventArgs> Failed { get; set; }
		public void LogIn() => HostApp.Loop.Post(() => Cancelled?.Invoke(this, EventArgs.Empty));
		public void LogOut() { }
		public void Logout() { }
		public void TrackEvent(Prometheus.Core.Social.Facebook.FBAppEventName eventToTrack, Dictionary<string, object> trackInfo) { }
		public void TrackCustomEvent(string eventToTrack, Dictionary<string, object> trackInfo) { }
		public void ShareContent(string contentUrl, string Title = "", string Description = "") { }
		public void ShareContent(string contentUrl) { }
		public void SendInvite(string appLinkUrl, string previewImageUrl) { }
	}

	/// <summary>The address book: a saved contact is recorded; the keyboard never reports itself.</summary>
	public sealed class HostContacts : IAddContact, IKeyboardService
	{
		public event EventHandler KeyboardIsShown;
		public event EventHandler KeyboardIsHidden;
		public void AddContactData(Prometheus.UtilityPages.CardData card_data) => HostApp.Record("contact saved: " + card_data?.firstName + " " + card_data?.lastName);
	}
}
