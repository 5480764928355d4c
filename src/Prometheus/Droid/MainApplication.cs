/*
 * Android Application subclass that registers itself with LocalNotificationHelper_Droid on
 * creation and drops the image memory cache and forces a full GC under memory pressure. It also
 * posts local notifications in two ways. The two-argument overload opens SplashActivity with title
 * and message extras and uses a rising notification id, so every call adds a new notification. The
 * four-argument overload opens MainActivity with the userInfo pairs as extras and uses an id
 * derived from idNotification, so repeats replace each other. It then hands userInfo to the Forms
 * app and reports whether the notification is new. Both overloads call CreateDefaultChannel before
 * posting, which API 26 and later require.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using AndroidX.Core.App;
using FFImageLoading;
using FFImageLoading.Forms.Platform;
using Xamarin.Forms;
using Valsaria.UI.Widgets;
using Xamarin.Forms.Platform.Android;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Prometheus.Droid
{
    [Application]
    public class MainApplication : Android.App.Application
    {
        /// <summary>
        /// Refreshed from Prometheus._currentInstance on every OnTrimMemory.
        /// </summary>
        public static Prometheus app;
        public const string TitleKey = "title";
        public const string MessageKey = "message";

        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
          

        public override void OnCreate()
        {
            base.OnCreate();

            // Publishes this instance so LocalNotificationHelper_Droid's Show calls can reach it.
            LocalNotificationHelper_Droid.MainApplication = this;
        }
                
        public override void OnTrimMemory([Android.Runtime.GeneratedEnum] TrimMemory level)
        {
            app = Prometheus._currentInstance;
            ImageService.Instance.InvalidateMemoryCache();
            // A forced full collection runs right after the FFImageLoading cache is cleared, so
            // the bitmaps it released can be reclaimed now.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }

        public override void OnLowMemory()
        {
            ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnLowMemory();
        }

        /// <summary>
        /// Shared by both overloads and incremented per PendingIntent, so each notification gets
        /// its own request code and a newer intent doesn't overwrite the extras of an older one.
        /// </summary>
        private int pendingIntentId = 0;

        internal const string channelId = "default";
        const string channelName = "Default";
        NotificationManager manager;
        const string channelDescription = "The default channel for local notifications.";
        /// <summary>
        /// Incremented per call of the two-argument overload, so each of those notifications posts
        /// under a fresh id instead of replacing the last.
        /// </summary>
        int messageId = 0;

        public void ShowLocalNotification(string title, string body)
        {
            Intent intent = new Intent(Android.App.Application.Context, typeof(SplashActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, body);

            // UpdateCurrent would only refresh extras of an existing PendingIntent with the same
            // request code, which the rising counter avoids.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(Android.App.Application.Context, channelId)
            .SetContentIntent(pendingIntent)
            .SetContentTitle(title)
            .SetContentText(body)
            .SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.notification))
            .SetSmallIcon(Resource.Drawable.notification)
            .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);

            Android.App.Notification notification = builder.Build();

            manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

            CreateDefaultChannel(manager);

            Android.Util.Log.Debug("notification", "Notify MainApplication ShowLocalNotification(2)");
            manager.Notify(messageId++, notification);
        }

        /// <summary>
        /// Channels exist only from API 26, so on older releases this does nothing. Re-creating a
        /// channel with the same id is allowed, so calling this before every post is harmless.
        /// </summary>
        internal static void CreateDefaultChannel(NotificationManager manager)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Java.Lang.String name = new Java.Lang.String(channelName);

                NotificationChannel channel = new NotificationChannel(channelId,
                                                                        name,
                                                                        NotificationImportance.Default)
                {
                    Description = channelDescription
                };

                manager.CreateNotificationChannel(channel);
            }
        }

        /// <summary>
        /// Holds idNotification values already reported while the app was sleeping. Nothing in this
        /// class removes entries.
        /// </summary>
        List<string> shownLocalNotifications = new List<string>();

        internal bool ShowLocalNotification(string title, string body, Dictionary<string, string> userInfo, string idNotification)
        {
            Intent resultIntent = new Intent(this, typeof(MainActivity));

            // userInfo must not be null. Each pair becomes a string extra on the MainActivity
            // intent.
            foreach (var kv in userInfo)
            {
                resultIntent.PutExtra(kv.Key, kv.Value);
            }

            // OneShot lets the PendingIntent fire only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, pendingIntentId++, resultIntent, PendingIntentFlags.OneShot);

            Android.App.Notification.Builder builder = (Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Android.App.Notification.Builder(this, channelId) : new Android.App.Notification.Builder(this))
                        .SetAutoCancel(true)
                        .SetContentIntent(pendingIntent)
                        .SetContentTitle(title)
                        .SetContentText(body)
                        .SetSmallIcon(Resource.Drawable.notification);

            Android.App.Notification notification = builder.Build();

            NotificationManager manager = GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;
            CreateDefaultChannel(manager);

            MD5 md5 = MD5.Create();
            byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(idNotification));
            // The first four MD5 bytes become an int, and % 900 keeps the id within -899..899
            // because the int can be negative. For example, 1805 maps to 5 and -1805 to -5. The
            // same idNotification always yields the same id, so it replaces its earlier
            // notification, and different ids can also land on the same value.
            int hashCode = BitConverter.ToInt32(hashBytes, 0) % 900;
            int ntoId = hashCode;

            Android.Util.Log.Debug("notification", "Notify MainApplication ShowLocalNotification(4)");
            manager.Notify(ntoId, notification);

            bool alreadyExistsInList = shownLocalNotifications.Contains(idNotification);

            // Launching is set by SplashActivity on a cold start from a push and is kept.
            // Otherwise the status at the time of the push is recorded.
            if (Prometheus.AppStatusWhenPush != AppStatus.Launching)
            {
                Prometheus.AppStatusWhenPush = Prometheus.CurrentApplicationStatus;
            }

            // The Forms app only gets userInfo here once Forms is initialized. Before that, the
            // data reaches it only through the intent extras.
            if (Xamarin.Forms.Forms.IsInitialized)
            {
                ((Prometheus)Xamarin.Forms.Application.Current).HandleNotification(userInfo);
            }

            // While sleeping, this returns true only the first time an idNotification is seen. In
            // any other status it always returns true and the list is left unchanged.
            if (Prometheus.CurrentApplicationStatus == AppStatus.Sleeping)
            {
                if (!alreadyExistsInList)
                {
                    shownLocalNotifications.Add(idNotification);
                }
                return !alreadyExistsInList;
            }
            else {
                return true;
            }
        }
    }
}
