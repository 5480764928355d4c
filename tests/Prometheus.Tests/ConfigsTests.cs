/*
 * Checks how the configuration statics build addresses and query parameters from the current
 * activity, appeal mode and an explicit server. The base URL, clean business URL and websocket URL
 * follow those three settings. The static parameters depend on what is known, such as coordinates
 * and a saved registration id. All of these are process-wide statics, so each test puts back what
 * it set in finally blocks, and later tests never see a leftover server, appeal mode or position.
 */
using System.Collections.Generic;
using Valsaria.Utils;
using Xunit;
using AppConfigs = Prometheus.Core.Configs;

namespace Prometheus.Tests
{
	public class ConfigsTests
	{
		[Fact]
		public void TheServerAddressFollowsTheStoredBusinessAppealModeAndTheServerSetting()
		{
			Boot.Host();
			// With no current activity, the default addresses apply. Setting an activity then
			// makes its Htaccess the subdomain of CleanBaseUrl.
			AppConfigs.CurrentActivity = null;
			Assert.Equal("https://sampleapp.console.example/version_2", AppConfigs.BaseUrl);
			Assert.Equal("wss://console.example/ws/", AppConfigs.DefaultWssUrl);
			AppConfigs.CurrentActivity = new Core.Entities.Activity { Htaccess = "baraurora" };
			Assert.Equal("https://baraurora.console.example", AppConfigs.CleanBaseUrl);
			// Appeal mode overrides the activity's subdomain with the default one, even though the
			// activity is still set.
			AppConfigs.IsAppeal = true;
			try { Assert.Equal("https://default.console.example", AppConfigs.CleanBaseUrl); }
			finally { AppConfigs.IsAppeal = false; }

			// An explicit plain-http server replaces scheme and host: the activity's Htaccess
			// moves into the path, and the websocket scheme drops from wss to ws.
			AppConfigs.Server = "http://127.0.0.1:5080";
			try
			{
				Assert.Equal("http://127.0.0.1:5080/baraurora/version_2", AppConfigs.BaseUrl);
				Assert.Equal("ws://127.0.0.1:5080/ws/", AppConfigs.DefaultWssUrl);
			}
			finally { AppConfigs.Server = null; AppConfigs.CurrentActivity = null; }
		}

		[Fact]
		public void StaticParamsNameTheAppOrAppealAndSendOnlyWhatIsKnown()
		{
			Boot.Host();
			UserPreferences.Remove("registration_id");
			var q = AppConfigs.AddStaticHttpQueryParams(new Dictionary<string, string> { ["activity_id"] = "7", ["registration_id"] = "old" }, isCacheable: true);
			Assert.Equal("7", q["activity_id"]);
			Assert.Equal("0", q["tipo_cliente"]);
			Assert.False(q.ContainsKey("registration_id"));
			Assert.False(q.ContainsKey("time"));
			Assert.False(q.ContainsKey("lat"));
			Assert.Equal("640", q["device_height"]); // dp: 1920 pixels at density 3

			UserPreferences.Save("registration_id", "push-id");
			AppConfigs.Lat = 45.1; AppConfigs.Lng = 9.2; AppConfigs.IsAppeal = true;
			try
			{
				q = AppConfigs.AddStaticHttpQueryParams();
				Assert.Equal("appeal", q["app"]);
				Assert.False(q.ContainsKey("activity_id"));
				Assert.Equal("push-id", q["registration_id"]);
				Assert.Equal("45.1", q["lat"]);
				Assert.True(q.ContainsKey("time"));
			}
			finally { AppConfigs.IsAppeal = false; AppConfigs.Lat = 360; AppConfigs.Lng = 360; UserPreferences.Remove("registration_id"); }
		}
	}
}
