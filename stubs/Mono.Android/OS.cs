// Stand-in of Mono.Android (the Android platform binding, not served here): Android.OS, Android.Runtime, Android.Util, Android.Manifest and Android.Resource, only the members the head calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string Camera = "android.permission.CAMERA";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
		}
	}

	public static class Resource
	{
		public static class Color { public const int Transparent = 0x0106000d; }
	}
}

namespace Android.OS
{
	public interface IParcelable { }

	public class BaseBundle : Java.Lang.Object
	{
		protected readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public ICollection<string> KeySet() => values.Keys.ToList();
		/// <summary>
		/// A stored value that is not a string comes back through ToString in this stub, unlike
		/// Android, which returns null for it.
		/// </summary>
		public string GetString(string key) => values.TryGetValue(key, out var v) ? v?.ToString() : null;
		public void PutString(string key, string value) => values[key] = value;
		public void PutInt(string key, int value) => values[key] = value;
		public void PutDouble(string key, double value) => values[key] = value;
		public bool IsEmpty => values.Count == 0;
	}

	public sealed class Bundle : BaseBundle, IParcelable
	{
		public Bundle() { }
		public Bundle(Bundle other) { if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value; }
		public void PutBundle(string key, Bundle value) => values[key] = value;
		public void PutFloat(string key, float value) => values[key] = value;
		public void PutParcelableArrayList(string key, IList<IParcelable> value) => values[key] = value;
		public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }
	}

	public sealed class PersistableBundle : BaseBundle { }

	public enum BuildVersionCodes { Kitkat = 19, M = 23, O = 26, P = 28 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always reports API level 28 (P) in this stub, and Release is always "9", unlike
			/// Android, where both come from the device.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
			public static string Release => "9";
		}
		public static class VERSION_CODES { public const BuildVersionCodes Kitkat = BuildVersionCodes.Kitkat; }
	}

	public static class Process
	{
		public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;
		/// <summary>
		/// Ignores pid and ends the whole host process with exit code 0 in this stub, unlike
		/// Android, which kills the process with the given id.
		/// </summary>
		public static void KillProcess(int pid) => System.Environment.Exit(0);
	}

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Phone.DataFolder, "storage"));
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
	}

	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
	}

	/// <summary>Runs posted actions on the phone's main thread; a removed action that has not run yet does not run.</summary>
	public class Handler : Java.Lang.Object
	{
		readonly HashSet<Action> removed = new HashSet<Action>();
		/// <summary>
		/// The looper is ignored in this stub, and every action goes to Phone.Post instead of to
		/// that looper's queue.
		/// </summary>
		public Handler(Looper looper) { }
		public bool Post(Action action) => PostDelayed(action, 0);
		public bool PostDelayed(Action action, long delayMillis)
		{
			lock (removed) removed.Remove(action);
			Phone.Post(() => { lock (removed) if (removed.Remove(action)) return; action(); }, (int)delayMillis);
			return true;
		}
		/// <summary>
		/// A removal skips only the next pending run of the action, and a later post of the same
		/// action clears it, unlike Android, which drops every pending post at once.
		/// </summary>
		public void RemoveCallbacks(Action action) { lock (removed) removed.Add(action); }
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public static class Extensions
	{
		public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => instance as T;
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = Phone.WidthPixels;
		public int HeightPixels { get; set; } = Phone.HeightPixels;
		public float Density { get; set; } = Phone.Density;
	}
}
