using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Prometheus.Droid.Services;
using Prometheus.Droid.Services.Social.Facebook;
using Prometheus.Utils;
using Valsaria.Droid.Events;
using Valsaria.Droid.Utils;
using Valsaria.Services;
using Valsaria.Utils;
using Xamarin.Facebook;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Prometheus.Droid
{
    /// <summary>
    /// Started by SplashActivity with the link or push data of the launch. It registers the head's
    /// platform services and loads the Prometheus app; later links and pushes reach it through
    /// HandleIntent and HandlePushIntent.
    /// </summary>
    [Activity(Label = "Prometheus", Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance;
        public static Android.App.Activity GetCurrentInstance;
        public static ICallbackManager CallbackManager;

        /// <summary>
        /// Raised for every activity result, after the Facebook callback manager has seen it.
        /// </summary>
        public event ActivityResultEventHandler ActivityResult;

        static readonly Handler handler = new Handler(Looper.MainLooper);
        static readonly Dictionary<string, Action> scheduledNotifications = new Dictionary<string, Action>();
        static int scheduledNotificationId = 1000;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Instance = this;
            GetCurrentInstance = this;

            Forms.Init(this, savedInstanceState);
            CallbackManager = CallbackManagerFactory.Create();
            RegisterServices();

            LoadApplication(new Prometheus());

            // The link or push of the launch is handed on once the app has started.
            var launchIntent = Intent;
            handler.Post(() => HandleLaunchIntent(launchIntent));
        }

        /// <summary>
        /// No service of the head carries [assembly: Dependency], so each one is registered here
        /// before the app asks for it.
        /// </summary>
        public static void RegisterServices()
        {
            DependencyService.Register<IPermissionRequester, PermissionRequester>();
            DependencyService.Register<ILocalNotificationHelper, LocalNotificationHelper_Droid>();
            DependencyService.Register<Core.Entities.IDeviceMethods, DeviceMethods>();
            DependencyService.Register<IFileService, FileService>();
            DependencyService.Register<Valsaria.Services.Media.IMediaPlayer, Services.Media.MediaPlayer>();
            DependencyService.Register<IMultiMediaPickerInstanceService, MultiMediaPickerInstanceService>();
            DependencyService.Register<Valsaria.UI.Widgets.IPictureManager, PictureManager>();
            DependencyService.Register<IStatusBarHelper, StatusBarHelper>();
            DependencyService.Register<IStripeHelper, StripeHelper>();
            DependencyService.Register<IAppHandler, AppHandler>();
            DependencyService.Register<IUrlSchemeManager, UrlSchemeManager>();
            DependencyService.Register<IDeviceInfo, DeviceInfo>();
            DependencyService.Register<ILocaleInfo, LocaleInfo>();
            DependencyService.Register<Core.Social.Facebook.IFacebookLoginService, FacebookLoginService>();
            DependencyService.Register<Core.Social.Facebook.IEventService, EventService>();
            DependencyService.Register<Core.Social.ILoginService, LoginService>();
            DependencyService.Register<Core.Social.Facebook.ILoginService, LoginService>();
            DependencyService.Register<Valsaria.Services.Social.Facebook.IShareService, ShareService>();
            DependencyService.Register<Valsaria.Services.Social.Facebook.IInviteService, InviteService>();
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleLaunchIntent(intent);
        }

        /// <summary>
        /// A link (Data) goes to the app's routing; otherwise the extras of a tapped notification
        /// go to HandleNotification.
        /// </summary>
        void HandleLaunchIntent(Intent intent)
        {
            if (intent == null)
                return;
            if (intent.Data != null)
                HandleIntent(intent);
            else if (intent.Extras != null)
                HandlePushIntent(intent);
        }

        /// <summary>
        /// Web links to the app's host open their path as an app link; the app's own scheme is
        /// handed to HandleUrlScheme with its path segments and query.
        /// </summary>
        public void HandleIntent(Intent intent)
        {
            var data = intent.Data;
            if (data == null)
                return;

            if (data.Scheme == "http" || data.Scheme == "https")
            {
                Prometheus.OpenUrl(data.ToString());
                return;
            }

            var query = new Dictionary<string, string>();
            foreach (var name in data.QueryParameterNames)
                query[name] = data.GetQueryParameter(name);

            ((Prometheus)Xamarin.Forms.Application.Current).HandleUrlScheme(data.Scheme, data.Host, data.PathSegments.ToList(), query);
        }

        public void HandlePushIntent(Intent intent)
        {
            var extras = intent.Extras;
            if (extras == null)
                return;

            var userInfo = new Dictionary<string, string>();
            foreach (var key in extras.KeySet())
                userInfo[key] = extras.GetString(key);

            ((Prometheus)Xamarin.Forms.Application.Current).HandleNotification(userInfo);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            CallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            ActivityResult?.Invoke(requestCode, resultCode, data);
        }

        /// <summary>
        /// Answer to PermissionRequester's request (code 0): location starts once the user has
        /// answered.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == 0)
                Prometheus.StartLocationService();
        }

        /// <summary>
        /// Shows the notification after secs seconds; the id returned cancels it until then.
        /// </summary>
        public static string ScheduleNotification(Notification notification, int secs, Dictionary<string, string> userInfo)
        {
            var id = Guid.NewGuid().ToString();
            var notificationId = scheduledNotificationId++;

            if (userInfo != null && userInfo.Count > 0)
            {
                var intent = new Intent(Instance, typeof(MainActivity));
                foreach (var kv in userInfo)
                    intent.PutExtra(kv.Key, kv.Value);
                notification.ContentIntent = PendingIntent.GetActivity(Instance, notificationId, intent, PendingIntentFlags.OneShot);
            }

            Action show = () =>
            {
                lock (scheduledNotifications)
                    scheduledNotifications.Remove(id);
                var manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
                manager.Notify(notificationId, notification);
            };

            lock (scheduledNotifications)
                scheduledNotifications[id] = show;
            handler.PostDelayed(show, secs * 1000L);
            return id;
        }

        public static bool DeleteScheduledNotification(string id)
        {
            Action show;
            lock (scheduledNotifications)
            {
                if (id == null || !scheduledNotifications.TryGetValue(id, out show))
                    return false;
                scheduledNotifications.Remove(id);
            }
            handler.RemoveCallbacks(show);
            return true;
        }
    }
}
