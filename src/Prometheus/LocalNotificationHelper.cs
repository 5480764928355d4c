/*
 * Static entry point for local notifications: each method looks up the platform
 * ILocalNotificationHelper through DependencyService on every call and passes its arguments
 * through, returning the platform's result.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prometheus
{
    public static class LocalNotificationHelper
    {
        public static void Show(string title, string body)
        {
            DependencyService.Get<ILocalNotificationHelper>().Show(title, body);
        }

        public static bool Show(string title,string body, Dictionary<string, string> userInfo, string idNotification) {
            return DependencyService.Get<ILocalNotificationHelper>().Show(title, body, userInfo, idNotification);
        }

        /// <summary>
        /// inSecs is the delay handed to the platform, and userInfo may be left null.
        /// </summary>
        public static string Schedule (string title, string body, double inSecs, Dictionary<string, string> userInfo = null) {
            return DependencyService.Get<ILocalNotificationHelper>().Schedule(title, body, inSecs, userInfo);
        }
    }
}
