// Stand-in of the phone under Mono.Android: what Android itself does around the head (its main thread, the activities it starts, what it shows outside the app, the granted permissions, the data folder) is handed in by the host that runs the head.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android
{
	public static class Phone
	{
		public static string DataFolder = ".";
		public static string Language = "it";
		public static string VersionName = "1.0";
		public static int WidthPixels = 1080, HeightPixels = 1920;
		public static float Density = 3;
		public static int PlaySeconds = 2;
		public static Func<string> DeviceId = () => "0";
		/// <summary>Runs an action on the main thread after a delay in milliseconds.</summary>
		public static Action<Action, int> Post = (a, ms) => a();
		/// <summary>Something the phone shows outside the app (a notification, the app a link opens, a dialog).</summary>
		public static Action<string> Show = s => { };
		public static Action<Content.Context, Content.Intent> StartActivity = (c, i) => throw new Content.ActivityNotFoundException();
		public static Action<App.Activity, Content.Intent, int> StartActivityForResult = (a, i, code) => throw new Content.ActivityNotFoundException();
		public static Action<App.Activity> Finish = a => { };

		static HashSet<string> granted;
		static string PermissionsFile => Path.Combine(DataFolder, "permissions");

		public static bool IsGranted(string permission)
		{
			if (granted == null) granted = new HashSet<string>(File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile) : new string[0]);
			return granted.Contains(permission);
		}

		/// <summary>The system's permission dialog: the user allows each permission asked.</summary>
		public static void Grant(IEnumerable<string> permissions)
		{
			foreach (var p in permissions) if (!IsGranted(p)) granted.Add(p);
			File.WriteAllLines(PermissionsFile, granted);
		}
	}
}
