/*
 * Fetches the play data for an instant-win id and opens the slot page with it. OpenSlotPage gives
 * LoadPlayData two callbacks. LoadPlayData sends a GET to api_slot.php, checks the reply and
 * passes a good one to HandleLoadBanners, which has BannerHelper fetch the banner bytes and
 * returns the resulting WheelData. Server-side failures arrive as an exception with message
 * "api_error" that wraps the real message, and OpenSlotPage unwraps it for display. The shared
 * Prometheus.LoadingProgress is set to 0 at the start, to the API response progress when the reply
 * arrives, and to -1 when loading ends.
 */
using System;
using Valsaria.Utils;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;

namespace Prometheus.SlotMachine.Core
{
	public static class SlotHelper
	{
		public static void OpenSlotPage(string instantWinID)
        {
			Action<global::Prometheus.Core.Entities.WheelData> continueWith = (global::Prometheus.Core.Entities.WheelData data) => {
				
				var page = new SlotPage(data);
				global::Prometheus.Navigation.ControllerPage.OpenModalPage(page);
			};

			Action<Exception> onError = (Exception ex) => {
				
				// Only wrapped api_error exceptions show their inner message; any other exception,
				// including null, goes to the generic error display.
				if (ex != null && ex.Message == "api_error" && ex.InnerException != null)
				{
					Prometheus.DisplayError(ex.InnerException.Message);
				}
				else
				{
					Prometheus.DisplayUnknownError(ex);
				}

			};

			LoadPlayData(instantWinID, continueWith, onError);
		}

		public static void LoadPlayData(string instantWinID, Action<global::Prometheus.Core.Entities.WheelData> continueWith, Action<Exception> onError)
        {
			Prometheus.LoadingProgress = 0;
			var httpCall = new global::Prometheus.Core.Utils.HttpHelper();
			httpCall.OnResult += (object sender, EventArgs e) =>
			{
                var args = (e as HttpHelperEventArgs<BannerHttpResponse>);
                var baseResult = args.response;

				Prometheus.LoadingProgress = BannerHelper.ApiResponseProgress;
				if (baseResult.Success == 1
					&& baseResult.wheels != null
					&& baseResult.wheels.Count > 0)
				{
					HandleLoadBanners(baseResult, continueWith, onError);

				}
				else if ((baseResult.wheels == null || baseResult.wheels.Count == 0) && baseResult.Success == 1)
				{
					Prometheus.LoadingProgress = -1;
					onError?.Invoke(new Exception("api_error", new Exception("Nessun banner da mostrare....")));
                }
                else
                {
					Prometheus.LoadingProgress = -1;
					onError?.Invoke(new Exception("api_error", new Exception(baseResult.Error)));
				}
            };
            httpCall.OnError += (object sender, Exception ex) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.LoadingProgress = -1;
                onError?.Invoke(ex);
            };

            Dictionary<string, string> pars = new Dictionary<string, string>
            {
                { "action", "play" },
                { "id_instant_win", instantWinID }
            };

            httpCall.Get<BannerHttpResponse>("api_slot.php", pars, null, true);
        }

		private static void HandleLoadBanners(BannerHttpResponse response, Action<global::Prometheus.Core.Entities.WheelData> continueWith, Action<Exception> onError)
		{
			var bannerHelper = new BannerHelper();
			// continueWith is reached only from here, with the WheelData carried in args.Banners.
			bannerHelper.BannerLoaded += (object sender, BannersEventArgs args) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.LoadingProgress = -1;
				continueWith?.Invoke(args.Banners);
			};

			bannerHelper.BannerLoadedError += (object sender, EventArgs args) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.LoadingProgress = -1;
				onError?.Invoke(new Exception("ERROR LOADING BANNERS!!!"));
			};

			bannerHelper.RequestBytesFromBannerList(response);
		}
	}
}
