// Plain stand-ins of the remaining phone services the app asks DependencyService for: what this machine can do of each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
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
	/// <summary>This machine has no location: no fix is obtained until the user gives one (`locate LAT,LNG`); each fix reaches the app's listeners.</summary>
	public sealed class HostLocation : Prometheus.IMyLocation, Prometheus.ILocationProvider
	{
		public event EventHandler<ILocationEventArgs> locationObtained;
		public event Action<bool> OnLocationChanged;
		(double lat, double lng)? fix;
		public void ObtainMyLocation() { if (fix is { } f) locationObtained?.Invoke(this, new Prometheus.Droid.LocationEventArgs { lat = f.lat, lng = f.lng }); }
		public void Locate(double lat, double lng) { fix = (lat, lng); ObtainMyLocation(); }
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

	/// <summary>The video call engine: joins the channel a second later, as a join over the network does (uid 1), and records what the app asks of it; it draws no video.</summary>
	public sealed class HostAgora : Prometheus.Videocall.IAgoraService
	{
		public event Action<uint> JoinChannelSuccess;
		public event Action<uint> OnDisconnected;
		public event Action<uint, int, int> OnNewStream;

		public void StartSession(string sessionId, string agoraAppId, string token = null)
		{
			HostApp.Record("call: joined " + sessionId);
			Task.Delay(1000).ContinueWith(_ => HostApp.Loop.Post(() => JoinChannelSuccess?.Invoke(1)));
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

	/// <summary>
	/// The live-channel messaging engine (the video service's RTM): logs in to the backend stand-in's messaging socket (/rtm) with the
	/// account and the token the backend issued, joins channels and relays the messages between the apps connected to that backend;
	/// it reports the members of a channel with the app among them. What the app sends is recorded (a live's pings aside).
	/// </summary>
	public sealed class HostAgoraRtm : IAgoraRtmService
	{
		public event Action<string, AgoraRtmMessage> OnMessageReceived;
		public event Action<string> OnMemberJoined;
		public event Action<string> OnMemberLeft;
		public event Action<bool> OnJoinChannel;
		public event Action<bool> OnLeaveChannel;
		public event Action<bool> OnLoggedStatus;
		public event Action<bool, int> OnGetMembers;

		ClientWebSocket socket;
		Action loggedIn, loginFailed;
		readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

		public void Init() { }

		public void Login(string token, string account, Action onCompletion, Action onError)
		{
			loggedIn = onCompletion;
			loginFailed = onError;
			var server = Prometheus.Core.Configs.Server;
			Task.Run(async () =>
			{
				try
				{
					socket = new ClientWebSocket();
					await socket.ConnectAsync(new Uri("ws" + server.Substring(4) + "/rtm"), CancellationToken.None);
					_ = Task.Run(Receive);
					await Send(new JsonObject { ["op"] = "login", ["account"] = account, ["token"] = token });
				}
				catch (Exception) { HostApp.Loop.Post(() => { OnLoggedStatus?.Invoke(false); onError?.Invoke(); }); }
			});
		}

		public void Logout()
		{
			var s = socket;
			socket = null;
			if (s != null) _ = s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ContinueWith(_ => s.Dispose());
			HostApp.Loop.Post(() => OnLoggedStatus?.Invoke(false));
		}

		public void CreateChannel(string channelName)
		{
			if (socket == null) HostApp.Loop.Post(() => OnJoinChannel?.Invoke(false));
			else _ = Send(new JsonObject { ["op"] = "join", ["channel"] = channelName });
		}

		public void SendToChannel(string channel, AgoraRtmMessage msg)
		{
			if (msg?.MessageType != nameof(AgoraRtmMessageType.PING_LIVE))
				HostApp.Record("live message " + msg?.MessageType + ": " + msg?.Message);
			_ = Send(new JsonObject { ["op"] = "send", ["channel"] = channel, ["message"] = JsonSerializer.SerializeToNode(msg) });
		}

		public void LeaveChannel(string channel) => _ = Send(new JsonObject { ["op"] = "leave", ["channel"] = channel });

		public void GetMembers(string channel)
		{
			if (socket == null) HostApp.Loop.Post(() => OnGetMembers?.Invoke(false, 0));
			else _ = Send(new JsonObject { ["op"] = "members", ["channel"] = channel });
		}

		async Task Send(JsonObject frame)
		{
			var s = socket;
			if (s == null) return;
			await sending.WaitAsync();
			try { await s.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None); }
			catch (Exception) { }
			finally { sending.Release(); }
		}

		/// <summary>The service's answers and the other members' doings, handed to the app on its main thread.</summary>
		async Task Receive()
		{
			var s = socket;
			var buffer = new byte[16384];
			try
			{
				while (s.State == WebSocketState.Open)
				{
					var ms = new MemoryStream();
					WebSocketReceiveResult r;
					do
					{
						r = await s.ReceiveAsync(buffer, CancellationToken.None);
						ms.Write(buffer, 0, r.Count);
					} while (!r.EndOfMessage);
					if (r.MessageType == WebSocketMessageType.Close) break;
					var o = JsonNode.Parse(Encoding.UTF8.GetString(ms.ToArray())) as JsonObject;
					string account = (string)o?["account"];
					switch ((string)o?["op"])
					{
						case "login" when (bool?)o["ok"] == true:
							HostApp.Loop.Post(() => { OnLoggedStatus?.Invoke(true); loggedIn?.Invoke(); });
							break;
						case "login":
							HostApp.Loop.Post(() => { OnLoggedStatus?.Invoke(false); loginFailed?.Invoke(); });
							break;
						case "joined": HostApp.Loop.Post(() => OnJoinChannel?.Invoke(true)); break;
						case "left": HostApp.Loop.Post(() => OnLeaveChannel?.Invoke(true)); break;
						case "members":
							bool ok = (bool?)o["ok"] == true;
							int count = (int?)o["count"] ?? 0;
							HostApp.Loop.Post(() => OnGetMembers?.Invoke(ok, count));
							break;
						case "member_joined": HostApp.Loop.Post(() => OnMemberJoined?.Invoke(account)); break;
						case "member_left": HostApp.Loop.Post(() => OnMemberLeft?.Invoke(account)); break;
						case "message":
							string from = (string)o["from"];
							var msg = o["message"]?.Deserialize<AgoraRtmMessage>();
							HostApp.Loop.Post(() => OnMessageReceived?.Invoke(from, msg));
							break;
					}
				}
			}
			catch (Exception) { }
		}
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
