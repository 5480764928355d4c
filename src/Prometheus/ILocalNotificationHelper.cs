using System.Collections.Generic;

namespace Prometheus
{
    /// <summary>
    /// In this interface I define the function prototype for the app notification
    /// </summary>
    public interface ILocalNotificationHelper
    {

        /// <summary>
        /// Show the notification
        /// </summary>
        /// <param name="title">Title on the notification</param>
        /// <param name="body">Body of the notification</param>
        void Show(string title, string body);

        /// <summary>
        /// This overload adds a userInfo payload and a notification id, and reports success as a
        /// bool.
        /// </summary>
        bool Show(string title, string body, Dictionary<string, string> userInfo, string idNotification);

        /// <summary>
        /// inSecs is the delay in seconds. userInfo is optional and defaults to null.
        /// </summary>
        string Schedule(string title, string body, double inSecs, Dictionary<string, string> userInfo = null);

        bool DeleteScheduled(string deviceId);

    }

}
