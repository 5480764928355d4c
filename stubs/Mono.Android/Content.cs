// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Content (+Res, PM), Android.Net, Android.Provider and Android.Database, only the members the head calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string WindowService = "window";
		static readonly Res.Resources resources = new Res.Resources();
		public Context() { }
		public Context(IntPtr handle, Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		public Res.Resources Resources => resources;
		public Res.AssetManager Assets { get; } = new Res.AssetManager();
		public Context ApplicationContext => App.Application.Context;
		public ContentResolver ContentResolver { get; } = new ContentResolver();
		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
		/// <summary>
		/// PackageName is a fixed string here, while on Android it is the running app's own package
		/// name.
		/// </summary>
		public string PackageName => "com.sampleapp.console";
		/// <summary>
		/// Only the notification service is known here; any other name, window included, gives
		/// null, while Android returns the matching system service.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? App.NotificationManager.Instance : null;
		public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent);
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException { public ActivityNotFoundException(string message = null) : base(message) { } }

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000 }

	public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		Bundle extras;
		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }
		public string Action { get; set; }
		public Type Component { get; }
		public Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Bundle Extras => extras == null ? null : new Bundle(extras);
		public Intent PutExtra(string name, string value) { (extras ??= new Bundle()).PutString(name, value); return this; }
		/// <summary>
		/// The flag is kept as the string "true" or "false", while Android keeps a boolean extra;
		/// reading it back therefore needs a string lookup here.
		/// </summary>
		public Intent PutExtra(string name, bool value) { (extras ??= new Bundle()).PutString(name, value ? "true" : "false"); return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent PutExtras(Bundle bundle) { (extras ??= new Bundle()).PutAll(bundle); return this; }
		public Intent SetData(Net.Uri data) { Data = data; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
	}

	public static class ContentUris
	{
		public static Net.Uri WithAppendedId(Net.Uri contentUri, long id) => Net.Uri.Parse(contentUri + "/" + id);
	}

	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>This phone's media store is empty: every query finds nothing.</summary>
		public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
	}

	public class AssetManager : Java.Lang.Object
	{
		/// <summary>
		/// Assets are read from the assets folder under Phone.DataFolder, while Android reads them
		/// from the app's package; a name that is missing there throws the System.IO exception for
		/// a missing file.
		/// </summary>
		public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(Phone.DataFolder, "assets", fileName));
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The color is ignored and every state list is blank, while Android builds a list holding
		/// that one color.
		/// </summary>
		public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList();
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, UiMode = 0x200, ScreenLayout = 0x100, SmallestScreenSize = 0x800 }

	public class PackageInfo : Java.Lang.Object { public string VersionName { get; set; } }

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>No other app is installed on this phone.</summary>
		public Intent GetLaunchIntentForPackage(string packageName) => null;
		/// <summary>
		/// The package name and flags are ignored, so any name gives info with Phone.VersionName,
		/// while Android throws NameNotFoundException for a package that isn't installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Phone.VersionName };
	}
}

namespace Android.Net
{
	/// <summary>scheme:[//authority]path[?query][#fragment]</summary>
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text)
		{
			this.text = text;
			var rest = text;
			var colon = rest.IndexOf(':');
			if (colon > 0 && rest.Substring(0, colon).All(c => char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.')) { Scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
			var hash = rest.IndexOf('#');
			if (hash >= 0) rest = rest.Substring(0, hash);
			var q = rest.IndexOf('?');
			if (q >= 0) { Query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
			if (rest.StartsWith("//"))
			{
				var end = rest.IndexOf('/', 2);
				Authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
				rest = end < 0 ? "" : rest.Substring(end);
			}
			// Path keeps its percent escapes here, while Android's getPath returns the decoded
			// path; only PathSegments are decoded.
			Path = rest;
		}
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		public string Scheme { get; }
		public string Authority { get; }
		public string Host => Authority?.Split('@').Last().Split(':')[0];
		public string Path { get; }
		public string Query { get; }
		public IList<string> PathSegments => (Path ?? "").Split('/').Where(s => s.Length > 0).Select(System.Uri.UnescapeDataString).ToList();
		public string LastPathSegment => PathSegments.LastOrDefault();
		public ICollection<string> QueryParameterNames => Pairs().Select(p => p.Key).Distinct().ToList();
		public string GetQueryParameter(string key) => Pairs().Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();
		IEnumerable<KeyValuePair<string, string>> Pairs() => (Query ?? "").Split('&').Where(s => s.Length > 0).Select(s => s.Split(new[] { '=' }, 2))
			.Select(p => new KeyValuePair<string, string>(System.Uri.UnescapeDataString(p[0]), p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : ""));
		public override string ToString() => text;
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";
			public static string GetString(Content.ContentResolver resolver, string name) => name == AndroidId ? Phone.DeviceId() : null;
		}
	}

	public static class DocumentsContract
	{
		/// <summary>
		/// Only the scheme and a ".documents" ending on the authority are checked, while Android
		/// also looks at the path and at which provider holds the authority.
		/// </summary>
		public static bool IsDocumentUri(Content.Context context, Net.Uri uri) => uri?.Scheme == "content" && uri.Authority?.EndsWith(".documents") == true;
		public static string GetDocumentId(Net.Uri documentUri) => documentUri.LastPathSegment;
	}

	public static class MediaStore
	{
		public static class Images { public static class Media { public static Net.Uri ExternalContentUri => Net.Uri.Parse("content://media/external/images/media"); } }
		public static class Video { public static class Media { public static Net.Uri ExternalContentUri => Net.Uri.Parse("content://media/external/video/media"); } }
		public static class Audio { public static class Media { public static Net.Uri ExternalContentUri => Net.Uri.Parse("content://media/external/audio/media"); } }
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToFirst();
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
		void Close();
	}
}
