using System.Collections.Generic;
using Xamarin.Forms;

namespace Prometheus.Helpers
{
    /// <summary>
    /// Told by the push service when Firebase gives the device a new token. The token is already
    /// saved under "registration_id", which every request sends; a token that changes while the
    /// app runs is announced at once by reloading the app configuration.
    /// </summary>
    public static class PushRemoteHelper
    {
        public static void onTokenRegistered(string token)
        {
            if (Application.Current is Prometheus && Core.Configs.LoadAtLeasOnce)
                Device.BeginInvokeOnMainThread(() => Core.Configs.AsyncInitialize(new Dictionary<string, string>()));
        }
    }
}
