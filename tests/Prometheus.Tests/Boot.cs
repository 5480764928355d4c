using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prometheus.Tests
{
	/// <summary>Boots the host stand-in once per test run, as the Android activity would.</summary>
	static class Boot
	{
		static readonly Lazy<bool> services = new Lazy<bool>(() =>
		{
			global::Prometheus.Droid.MainActivity.RegisterServices();
			global::Prometheus.Droid.MainActivity.GetCurrentInstance = new Android.App.Activity(); // the activity the app is shown in
			return true;
		});

		/// <summary>The process of the app starts, with the head's services registered as MainActivity does.</summary>
		public static void Host()
		{
			global::Host.HostApp.Boot(Path.Combine(Path.GetTempPath(), "prometheus-tests-" + Environment.ProcessId), "it");
			_ = services.Value;
			Valsaria.Configs.Initialize();
		}

		/// <summary>Runs f on the app's main thread.</summary>
		public static T OnMain<T>(Func<T> f) { Host(); return global::Host.HostApp.Loop.Invoke(f); }
		public static void OnMain(Action a) { Host(); global::Host.HostApp.Loop.Invoke(a); }

		public static T Wait<T>(Task<T> t)
		{
			Assert.True(t.Wait(TimeSpan.FromSeconds(20)), "timed out");
			return t.Result;
		}
	}
}
