// Boots Xamarin.Forms on the headless host: what the Android activity and Forms.Init do on a phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Prometheus.Utils;
using Valsaria.Services;
using Valsaria.Services.Media;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Timer = System.Threading.Timer;
using Xamarin.Forms.Internals;
using Valsaria.Utils;

namespace Host
{
	public static partial class HostApp
	{
		static readonly object gate = new object();
		public static MainLoop Loop { get; private set; }
		public static HostPlatformServices Platform { get; private set; }
		public static string DataFolder { get; private set; }
		public static global::Prometheus.Prometheus App { get; private set; }
		public static readonly HostBadge Badge = new HostBadge();
		static readonly List<object> dialogs = new List<object>();
		static readonly List<string> events = new List<string>();
		static readonly List<(string What, Action<string> Done)> fileWaits = new List<(string, Action<string>)>();
		static List<Page> shown = new List<Page>();
		static Timer syncTimer;

		/// <summary>Sets up the platform once per process; the data folder holds the settings file.</summary>
		public static void Boot(string dataFolder, string language = null)
		{
			lock (gate)
			{
				if (Loop != null) return;
				Directory.CreateDirectory(dataFolder);
				DataFolder = dataFolder;
				Loop = new MainLoop();
				Platform = new HostPlatformServices(Loop);
				Device.PlatformServices = Platform;
				Device.Info = new HostDeviceInfo();
				Device.SetIdiom(TargetIdiom.Phone);
				Xamarin.Essentials.Headless.CacheDirectory = Path.Combine(dataFolder, "cache");
				DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
				DependencyService.RegisterSingleton<ISettings>(new FileSettings(Path.Combine(dataFolder, "settings.json")));
				DependencyService.RegisterSingleton<IDeviceInfo>(new HostDeviceFacts(DeviceId(dataFolder)));
				DependencyService.RegisterSingleton<ILocaleInfo>(new HostLocale(language ?? HostLocale.FromMachine()));
				RegisterPhoneServices();
				MessagingCenter.Subscribe<Page, AlertArguments>(gate, Page.AlertSignalName, (p, a) => { lock (dialogs) dialogs.Add(a); });
				MessagingCenter.Subscribe<Page, ActionSheetArguments>(gate, Page.ActionSheetSignalName, (p, a) => { lock (dialogs) dialogs.Add(a); });
				MessagingCenter.Subscribe<Page, PromptArguments>(gate, Page.PromptSignalName, (p, a) => { lock (dialogs) dialogs.Add(a); });
				DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
			}
		}

		static void RegisterPhoneServices()
		{
			var location = new HostLocation();
			var launcher = new HostAppLauncher();
			var multiPicker = new HostMultiPicker();
			var social = new HostSocial();
			var contacts = new HostContacts();
			DependencyService.RegisterSingleton<global::Prometheus.IPermissionRequester>(new HostPermissions());
			DependencyService.RegisterSingleton<global::Prometheus.IMyLocation>(location);
			DependencyService.RegisterSingleton<global::Prometheus.ILocationProvider>(location);
			DependencyService.RegisterSingleton<IStatusBarHelper>(new HostStatusBar());
			DependencyService.RegisterSingleton<global::Prometheus.ILocalNotificationHelper>(new HostNotifications());
			DependencyService.RegisterSingleton<IPhoneService>(new HostPhone());
			DependencyService.RegisterSingleton<IAppHandler>(launcher);
			DependencyService.RegisterSingleton<IUrlSchemeManager>(launcher);
			DependencyService.RegisterSingleton<IFileService>(launcher);
			DependencyService.RegisterSingleton<IBadgeManager>(Badge);
			DependencyService.RegisterSingleton<IPictureManager>(new HostPictures());
			DependencyService.RegisterSingleton<IMultiMediaPickerInstanceService>(multiPicker);
			DependencyService.RegisterSingleton<IMultiMediaPickerService>(multiPicker);
			DependencyService.Register<IMediaPicker, HostMediaPicker>();
			DependencyService.Register<IMediaPlayer, HostMediaPlayer>();
			DependencyService.RegisterSingleton<global::Prometheus.Videocall.IAgoraService>(new HostAgora());
			DependencyService.Register<global::Prometheus.Rtm.IAgoraRtmService, HostAgoraRtm>();
			DependencyService.Register<global::Prometheus.Core.Social.ILoginService, HostSocial>();
			DependencyService.RegisterSingleton<global::Prometheus.Core.Social.Facebook.IFacebookLoginService>(social);
			DependencyService.RegisterSingleton<global::Prometheus.Core.Social.Facebook.IEventService>(social);
			DependencyService.RegisterSingleton<Valsaria.Services.Social.Facebook.IShareService>(social);
			DependencyService.RegisterSingleton<Valsaria.Services.Social.Facebook.IInviteService>(social);
			DependencyService.RegisterSingleton<Valsaria.Services.Social.Google.IShareService>(social);
			DependencyService.RegisterSingleton<IAddContact>(contacts);
			DependencyService.RegisterSingleton<IKeyboardService>(contacts);
		}

		static string DeviceId(string folder)
		{
			var file = Path.Combine(folder, "device-id");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
			return File.ReadAllText(file).Trim();
		}

		/// <summary>Creates the app as MainActivity does (LoadApplication) and sends start; returns the first screen. A push (JSON) launches it as a tapped notification does on a cold start: SplashActivity sets AppStatusWhenPush Launching, MainActivity hands the extras on.</summary>
		public static string Start(string push = null)
		{
			syncTimer?.Dispose();
			lock (dialogs) dialogs.Clear();
			lock (events) events.Clear();
			lock (fileWaits) fileWaits.Clear();
			sleeping = false;
			Loop.Invoke(() =>
			{
				if (push != null) global::Prometheus.Prometheus.AppStatusWhenPush = global::Prometheus.AppStatus.Launching;
				App = new global::Prometheus.Prometheus();
				App.SendStart();
				if (push != null) Push(push, true);
			});
			syncTimer = new Timer(_ => Loop.Post(Sync), null, 100, 100);
			return Settle();
		}

		/// <summary>Something the app asked of the phone (a notification, an address opened, a call): shown once on the next screen.</summary>
		public static void Record(string line) { lock (events) events.Add(line); }

		/// <summary>A camera, gallery or file chooser waiting for the file the user hands in with "pick FILE" (null = cancelled).</summary>
		public static void WaitForFile(string what, Action<string> done) { lock (fileWaits) fileWaits.Add((what, done)); }

		/// <summary>What the Android views do as pages come and go: pages on screen are platform-enabled and get Appearing, pages that left get Disappearing.</summary>
		static void Sync()
		{
			if (App == null) return;
			var now = new List<Page>();
			Collect(App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage, now);
			foreach (var p in shown.Where(p => !now.Contains(p)).Reverse()) p.SendDisappearing();
			foreach (var p in now)
			{
				Enable(p);
				if (!shown.Contains(p)) try { p.SendAppearing(); } catch (Exception e) { Loop.OnError(e); }
			}
			foreach (var p in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack) Enable(p);
			shown = now;
		}

		static void Collect(Page page, List<Page> into)
		{
			if (page == null) return;
			into.Add(page);
			if (page is FlyoutPage f) { Collect(f.Flyout, into); Collect(f.Detail, into); }
			else if (page is MasterDetailPage m) { Collect(m.Master, into); Collect(m.Detail, into); }
			else if (page is IPageContainer<Page> c) Collect(c.CurrentPage, into);
		}

		static void Enable(Element e)
		{
			if (e is VisualElement v) v.IsPlatformEnabled = true;
			foreach (var child in ((IElementController)e).LogicalChildren) Enable(child);
		}

		/// <summary>Waits until the app is quiet (no request in flight, the screen unchanged for a while: HandleOpenUrl waits 700 ms on Android), then returns the screen.</summary>
		public static string Settle(int quietMs = 1000, int maxMs = 20000)
		{
			var clock = Stopwatch.StartNew();
			string last = null;
			long since = 0;
			while (clock.ElapsedMilliseconds < maxMs)
			{
				var screen = Loop.Invoke(() => { Sync(); return Render(false); });
				if (screen != last || HttpWatch.InFlight > 0) { last = screen; since = clock.ElapsedMilliseconds; }
				else if (clock.ElapsedMilliseconds - since >= quietMs) break;
				Thread.Sleep(50);
			}
			return Loop.Invoke(() => Render(true));
		}

		sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
		{
			public static int InFlight;
			public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
			public void OnNext(KeyValuePair<string, object> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
			}
			public void OnCompleted() { }
			public void OnError(Exception error) { }
		}
	}
}
