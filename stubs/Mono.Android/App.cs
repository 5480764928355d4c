// Stand-in of Mono.Android (the Android platform binding, not served here): Android.App, only the members the head calls; the host (Android.Phone) starts and finishes the activities and shows the notifications.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string DataScheme { get; set; }
		public string[] DataSchemes { get; set; }
		public string DataHost { get; set; }
		public string[] DataHosts { get; set; }
		public string[] Categories { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { public bool Exported { get; set; } }

	public class Application : Context
	{
		public static Context Context { get; private set; }
		public Application() { Context = this; }
		public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Context = this; }
		public virtual void OnCreate() { }
		public virtual void OnTrimMemory([Runtime.GeneratedEnum] TrimMemory level) { }
		public virtual void OnLowMemory() { }
	}

	public class Service : Context
	{
		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		Views.Window window;
		public Intent Intent { get; set; }
		public ScreenOrientation RequestedOrientation { get; set; }
		public Views.Window Window => window ??= new Views.Window(this);
		public bool IsFinishing { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, [Runtime.GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();

		public Permission CheckSelfPermission(string permission) => Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;

		/// <summary>The system's dialog: shown on the phone's screen; the user allows them, and the answer comes back to the activity.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			Phone.Show("permissions asked: " + string.Join(", ", permissions));
			// Every permission asked is granted at once here, unlike Android, where the user may
			// deny each one and grantResults can hold Denied.
			Phone.Grant(permissions);
			Phone.Post(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Permission.Granted)), 0);
		}

		public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivityForResult(this, intent, requestCode);
		public void RunOnUiThread(Action action) => Phone.Post(action, 0);
		public virtual void Finish() { IsFinishing = true; Phone.Finish(this); }

		// What Android's activity thread runs; the host calls them as the activity's life goes.
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		public void PerformStart() => OnStart();
		public void PerformResume() => OnResume();
		public void PerformPause() => OnPause();
		public void PerformStop() => OnStop();
		public void PerformDestroy() => OnDestroy();
		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context context;
		readonly Intent intent;
		PendingIntent(Context context, Intent intent) { this.context = context; this.intent = intent; }
		/// <summary>
		/// The requestCode and flags are ignored in this stub, unlike Android, where they decide
		/// whether a matching pending intent is reused, updated or sent only once.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [Runtime.GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, intent);
		public void Send() => context.StartActivity(intent);
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

	[Flags]
	public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

	public class Notification : Java.Lang.Object
	{
		public const string ExtraTitle = "android.title";
		public const string ExtraText = "android.text";
		public Bundle Extras { get; } = new Bundle();
		public PendingIntent ContentIntent { get; set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();
			public Builder(Context context) { }
			public Builder(Context context, string channelId) { }
			public Builder SetContentTitle(string title) { notification.Extras.PutString(ExtraTitle, title); return this; }
			public Builder SetContentText(string text) { notification.Extras.PutString(ExtraText, text); return this; }
			/// <summary>
			/// Auto-cancel and the small icon are dropped here, unlike Android, where an
			/// auto-cancel notification is removed when tapped and a notification needs a small
			/// icon to be posted.
			/// </summary>
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
			public Notification Build() => notification;
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) { Id = id; }
		public string Id { get; }
		public string Description { get; set; }
	}

	/// <summary>The notification shade: a notification posted under an id shows on the phone's screen and replaces the one with the same id.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager();
		readonly Dictionary<int, Notification> shown = new Dictionary<int, Notification>();
		/// <summary>
		/// Channels are ignored in this stub, so Notify shows a notification whatever its channel,
		/// unlike Android 8 and later, where a notification for a channel never created is not
		/// shown.
		/// </summary>
		public void CreateNotificationChannel(NotificationChannel channel) { }
		public void Notify(int id, Notification notification)
		{
			lock (shown) shown[id] = notification;
			Phone.Show("notification: " + notification.Extras.GetString(Notification.ExtraTitle) + " | " + notification.Extras.GetString(Notification.ExtraText));
		}
		public void Cancel(int id) { lock (shown) shown.Remove(id); }
	}
}
