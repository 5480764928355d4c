// Boots Xamarin.Forms on the headless host: what the Android activity and Forms.Init do on a phone.
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Valsaria.Utils;

namespace Host
{
	public static class HostApp
	{
		static readonly object gate = new object();
		public static MainLoop Loop { get; private set; }
		public static HostPlatformServices Platform { get; private set; }
		public static string DataFolder { get; private set; }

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
				DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
				DependencyService.RegisterSingleton<ISettings>(new FileSettings(Path.Combine(dataFolder, "settings.json")));
				DependencyService.RegisterSingleton<IDeviceInfo>(new HostDeviceFacts(DeviceId(dataFolder)));
				DependencyService.RegisterSingleton<ILocaleInfo>(new HostLocale(language ?? HostLocale.FromMachine()));
			}
		}

		static string DeviceId(string folder)
		{
			var file = Path.Combine(folder, "device-id");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
			return File.ReadAllText(file).Trim();
		}
	}
}
