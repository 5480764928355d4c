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
		public static global::Prometheus.Prometheus App => Application.Current as global::Prometheus.Prometheus;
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
				RegisterPhoneServices();
				Droid.Boot(dataFolder, language ?? MachineLanguage(), DeviceId(dataFolder));
				MessagingCenter.Subscribe<Page, AlertArguments>(gate, Page.AlertSignalName, (p, a) => { lock (dialogs) dialogs.Add(a); });
				MessagingCenter.Subscribe<Page, ActionSheetArguments>(gate, Page.ActionSheetSignalName, (p, a) => { lock (dialogs) dialogs.Add(a); });
				MessagingCenter.Subscribe<Page, PromptArguments>(gate, Page.PromptSignalName, (p, a) => { lock (dialogs) dialogs.Add(a); });
				DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
			}
		}

		/// <summary>The services the app asks for that no class of the head implements; the head registers its own in MainActivity.</summary>
		static void RegisterPhoneServices()
		{
			var location = new HostLocation();
			var contacts = new HostContacts();
			DependencyService.RegisterSingleton<global::Prometheus.IMyLocation>(location);
			DependencyService.RegisterSingleton<global::Prometheus.ILocationProvider>(location);
			DependencyService.RegisterSingleton<IPhoneService>(new HostPhone());
			DependencyService.RegisterSingleton<IBadgeManager>(Badge);
			DependencyService.Register<IMediaPicker, HostMediaPicker>();
			DependencyService.RegisterSingleton<global::Prometheus.Videocall.IAgoraService>(new HostAgora());
			DependencyService.Register<global::Prometheus.Rtm.IAgoraRtmService, HostAgoraRtm>();
			DependencyService.RegisterSingleton<Valsaria.Services.Social.Google.IShareService>(new HostGoogleShare());
			DependencyService.RegisterSingleton<IAddContact>(contacts);
			DependencyService.RegisterSingleton<IKeyboardService>(contacts);
		}

		static string MachineLanguage()
		{
			var code = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			return string.IsNullOrEmpty(code) || code == "iv" ? "en" : code;
		}

		static string DeviceId(string folder)
		{
			var file = Path.Combine(folder, "device-id");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
			return File.ReadAllText(file).Trim();
		}

		/// <summary>Launches the app as the launcher does (SplashActivity, which starts MainActivity, which loads the app); returns the first screen. A push (JSON) launches it as a tapped notification does: its data are the launch intent's extras.</summary>
		public static string Start(string push = null)
		{
			syncTimer?.Dispose();
			lock (dialogs) dialogs.Clear();
			lock (events) events.Clear();
			lock (fileWaits) fileWaits.Clear();
			sleeping = false;
			IDictionary<string, string> extras = null;
			if (push != null && !ParsePush(push, out extras, out var error)) return error + "\n";
			Loop.Invoke(() => Droid.Launch(extras));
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

		/// <summary>Waits until the app is quiet (no request in flight, no short timer still to tick, the screen unchanged for a while: HandleOpenUrl waits 700 ms on Android), then returns the screen.</summary>
		public static string Settle(int quietMs = 1000, int maxMs = 20000)
		{
			var clock = Stopwatch.StartNew();
			string last = null;
			long since = 0;
			while (clock.ElapsedMilliseconds < maxMs)
			{
				var screen = Loop.Invoke(() => { Sync(); return Render(false); });
				if (screen != last || HttpWatch.InFlight > 0 || Platform.FirstTicksDue > 0) { last = screen; since = clock.ElapsedMilliseconds; }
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
