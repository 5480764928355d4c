/*
 * Implements the shared local-notification interface on Android by forwarding each call to
 * MainActivity or MainApplication statics. The Show overloads go through the MainApplication
 * instance held in a static field, which MainApplication fills in during its own OnCreate.
 * Schedule builds a plain notification here and hands it to MainActivity.ScheduleNotification.
 * DeleteScheduled passes the device id straight through.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using Xamarin.Forms;

namespace Prometheus.Droid
{
    public class LocalNotificationHelper_Droid : ILocalNotificationHelper
    {
        /// <summary>
        /// Assigned by MainApplication.OnCreate and null before that, so both Show overloads need
        /// the application to have been created first.
        /// </summary>
        public static MainApplication MainApplication;

        public bool DeleteScheduled(string deviceId)
        {
            return MainActivity.DeleteScheduledNotification(deviceId);
        }

        public string Schedule(string title, string body, double inSecs, Dictionary<string, string> userInfo = null)
        {
            Android.App.Notification notification = GetNotification(title, body);
            // The cast truncates the delay to whole seconds, so 2.9 seconds schedules in 2.
            return MainActivity.ScheduleNotification(notification, (int)inSecs, userInfo);
        }

        public void Show(string title, string body)
        {
            MainApplication.ShowLocalNotification(title, body);
        }

        public bool Show(string title, string body, Dictionary<string, string> userInfo, string idNotification)
        {
            return MainApplication.ShowLocalNotification(title, body, userInfo, idNotification);
        }

        private Android.App.Notification GetNotification(String title, String content)
        {
            // Built from MainActivity.Instance, so that activity must exist when scheduling.
            // From API 26 it is posted on the app's default channel.
            MainApplication.CreateDefaultChannel((Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService));
            // The channel id passed on API 26 and later is the one CreateDefaultChannel has just
            // registered. Older releases take the builder without a channel.
            Android.App.Notification.Builder builder = Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O ? new Android.App.Notification.Builder(MainActivity.Instance, MainApplication.channelId) : new Android.App.Notification.Builder(MainActivity.Instance);
            builder.SetContentTitle(title);
            builder.SetContentText(content);
            // Auto-cancel removes the notification once the user taps it.
            builder.SetAutoCancel(true);
            builder.SetSmallIcon(Resource.Drawable.notification);

            return builder.Build();
        }
    }
}
