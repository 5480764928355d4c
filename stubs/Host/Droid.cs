// What Android itself does around the head on this host: it creates the head's application at process start, starts and finishes its activities (launch mode, no history, the [IntentFilter] that takes a link), answers the activities started for a result, hands pushes to the head's Firebase service, and shows on the screen what an intent would open outside the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Firebase.Messaging;
using AUri = Android.Net.Uri;

namespace Host
{
	public static class Droid
	{
		static readonly Assembly head = typeof(Prometheus.Droid.MainActivity).Assembly;
		static readonly List<Activity> stack = new List<Activity>();

		public static Activity Top => stack.LastOrDefault();

		/// <summary>The process starts: the phone's facts, then the head's [Application].</summary>
		public static void Boot(string dataFolder, string language, string deviceId)
		{
			Android.Phone.DataFolder = dataFolder;
			// the app's private files folder (Environment.SpecialFolder.Personal on Android; on Linux it is $HOME/Documents, "" until it exists)
			Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName);
			Directory.CreateDirectory(Path.Combine(dataFolder, "files", "Documents"));
			Android.Phone.Language = language;
			Android.Phone.DeviceId = () => deviceId;
			Android.Phone.Post = (action, ms) =>
			{
				if (ms <= 0) { HostApp.Loop.Post(action); return; }
				Timer timer = null;
				timer = new Timer(_ => { timer.Dispose(); HostApp.Loop.Post(action); }, null, ms, Timeout.Infinite);
			};
			Android.Phone.Show = HostApp.Record;
			Android.Phone.StartActivity = (from, intent) => HostApp.Loop.Post(() => Start(intent));
			Android.Phone.StartActivityForResult = (from, intent, code) => HostApp.Loop.Post(() => StartForResult(from, intent, code));
			Android.Phone.Finish = activity => HostApp.Loop.Post(() => Finish(activity));
			var type = head.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
			((Application)Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)).OnCreate();
		}

		/// <summary>The launcher icon tapped: the main launcher activity, with the extras of a tapped notification when a push launches the app.</summary>
		public static void Launch(IDictionary<string, string> pushExtras = null)
		{
			var intent = new Intent(Intent.ActionMain);
			foreach (var kv in pushExtras ?? new Dictionary<string, string>()) intent.PutExtra(kv.Key, kv.Value);
			Start(intent, head.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
		}

		/// <summary>A link opened from outside the app (a browser, a message): a VIEW intent for the activity whose filter takes it.</summary>
		public static void View(string url) => Start(new Intent(Intent.ActionView, AUri.Parse(url)));

		/// <summary>A push message, as Firebase delivers it to the head's messaging service.</summary>
		public static void Push(IDictionary<string, string> data)
		{
			var type = head.GetTypes().First(t => typeof(FirebaseMessagingService).IsAssignableFrom(t));
			((FirebaseMessagingService)Activator.CreateInstance(type)).OnMessageReceived(new RemoteMessage(data));
		}

		/// <summary>The home key: the app goes to the background.</summary>
		public static void Pause() { Top?.PerformPause(); Top?.PerformStop(); }

		/// <summary>Back to the app: the activity on top comes back, or the launcher starts it again when none is left.</summary>
		public static void Resume()
		{
			if (Top == null) { Launch(); return; }
			Top.PerformStart();
			Top.PerformResume();
		}

		/// <summary>The back key: the top activity decides (Xamarin.Forms passes it to the app's pages first).</summary>
		public static void Back() => Top?.OnBackPressed();

		static void Start(Intent intent, Type type = null)
		{
			type ??= intent.Component ?? Resolve(intent);
			if (type == null) { Outside(intent); return; }
			var attribute = type.GetCustomAttribute<ActivityAttribute>();
			var previous = Top;
			var existing = stack.FirstOrDefault(a => a.GetType() == type && !a.IsFinishing);
			if (existing != null && (attribute?.LaunchMode == LaunchMode.SingleTask || attribute?.LaunchMode == LaunchMode.SingleInstance || (attribute?.LaunchMode == LaunchMode.SingleTop && existing == previous)))
			{
				if (existing != previous) previous.PerformPause();
				while (Top != existing) Remove(Top);
				existing.PerformNewIntent(intent);
				if (existing != previous) existing.PerformResume();
				return;
			}
			previous?.PerformPause();
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			stack.Add(activity);
			activity.PerformCreate(null);
			activity.PerformStart();
			activity.PerformResume();
			if (previous == null) return;
			if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Remove(previous);
			else previous.PerformStop();
		}

		static void Finish(Activity activity)
		{
			if (!stack.Contains(activity)) return;
			var wasTop = activity == Top;
			if (wasTop) activity.PerformPause();
			Remove(activity);
			if (!wasTop) return;
			if (Top == null) Android.Phone.Show("app closed");
			else { Top.PerformStart(); Top.PerformResume(); }
		}

		static void Remove(Activity activity)
		{
			stack.Remove(activity);
			activity.PerformStop();
			activity.PerformDestroy();
		}

		/// <summary>The activity of the head whose [IntentFilter] takes the intent: its action, and its schemes and hosts when the intent carries data.</summary>
		static Type Resolve(Intent intent) => head.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
		{
			if (!f.Actions.Contains(intent.Action)) return false;
			var schemes = (f.DataSchemes ?? new string[0]).Concat(f.DataScheme != null ? new[] { f.DataScheme } : new string[0]).ToList();
			var hosts = (f.DataHosts ?? new string[0]).Concat(f.DataHost != null ? new[] { f.DataHost } : new string[0]).ToList();
			if (intent.Data == null) return schemes.Count == 0;
			return schemes.Contains(intent.Data.Scheme) && (hosts.Count == 0 || hosts.Contains(intent.Data.Host));
		}));

		/// <summary>No activity of the head takes it: the app it would open on a phone, shown on the screen.</summary>
		static void Outside(Intent intent)
		{
			var data = intent.Data?.ToString();
			var app = intent.Data?.Scheme switch { "http" or "https" => "browser", "tel" => "phone", "geo" => "maps", "mailto" => "mail", "sms" or "smsto" => "messages", _ => "viewer" };
			Android.Phone.Show(data != null ? "open " + data + " (" + app + ")" : "no app for " + intent.Action);
		}

		/// <summary>The gallery or file chooser: it waits for the file the user hands in with "pick FILE" and answers the activity that asked.</summary>
		static void StartForResult(Activity from, Intent intent, int requestCode)
		{
			if (intent.Action != Intent.ActionGetContent) { Outside(intent); return; }
			HostApp.WaitForFile("gallery " + (intent.Type?.StartsWith("video") == true ? "videos" : "photos"), path => from.DispatchActivityResult(requestCode,
				path != null ? Result.Ok : Result.Canceled, path != null ? new Intent().SetData(AUri.FromFile(new Java.IO.File(Path.GetFullPath(path)))) : null));
		}
	}
}
