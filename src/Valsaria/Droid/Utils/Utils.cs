/*
 * Android implementations of shared service interfaces: Stripe key setup, status bar control,
 * launching other apps, opening map pins, device and locale details, fetching images for HTML
 * text, and a cookie-aware web view renderer. The status bar helper and the DeviceInfo screen
 * sizes go through MainActivity.GetCurrentInstance, while app launching and the other device
 * details use the application context. The classes share no state with one another.
 */
using System;
using Android.OS;
using Android.Runtime;
using Java.IO;
using Stripe;
using Xamarin.Essentials;
using Xamarin.Forms;
using Valsaria.Utils;
using Valsaria.Services;
using Prometheus.Droid;
using System.Threading.Tasks;

namespace Valsaria.Droid.Utils {
    public class StripeHelper : IStripeHelper {

        public void SetDefaultPublishableKey(string key) {
            // This is a static, process-wide setting, so it applies to every Stripe client created
            // afterwards.
            Stripe.StripeClient.DefaultPublishableKey = key;
        }
    }

    public class StatusBarHelper : IStatusBarHelper {
        public void Hide(bool hide) {
            var activity = MainActivity.GetCurrentInstance;

            // Each branch sets one of Fullscreen and ForceNotFullscreen and clears the other, so
            // the window never holds both.
            if (hide) {
                activity.Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);
                activity.Window.ClearFlags(Android.Views.WindowManagerFlags.ForceNotFullscreen);
            }
            else {
                activity.Window.AddFlags(Android.Views.WindowManagerFlags.ForceNotFullscreen);
                activity.Window.ClearFlags(Android.Views.WindowManagerFlags.Fullscreen);
            }
        }

        /// <summary>
        /// This and SetStatusBarColor do nothing on Android.
        /// </summary>
        public void NetworkActivityIndicatorVisible(bool isVisible) {
        }

        public void SetStatusBarColor(Xamarin.Forms.Color NavBarColor) {
        }
    }

    public class AppHandler : IAppHandler {
        public Task<bool> LaunchApp(string uri) {

            bool response = false;
            if (uri.Contains("://")) {
                response = LaunchAppByUrlScheme(uri);
            }
            else {
                response = LaunchAppByPackageName(uri);
            }

            return Task.FromResult<bool>(response);
        }

        public bool LaunchAppByUrlScheme(string uri) {
            try {
                var url = Android.Net.Uri.Parse(uri.ToString());
                var sendIntent = new Android.Content.Intent("android.intent.action.VIEW", url);
                // NewTask is required because the activity is started from the application context
                // rather than from an activity.
                sendIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(sendIntent);
                return true;
            }
            catch(Android.Content.ActivityNotFoundException) {
                return false;
            }
        }

        public bool LaunchAppByPackageName(string pkgName) {
            try {

                var packageManager = Android.App.Application.Context.PackageManager;
                Android.Content.Intent pkg = packageManager.GetLaunchIntentForPackage(pkgName);
                // A null intent means the package is not installed or has no launchable activity.
                if (pkg != null) {
                    pkg.SetFlags(Android.Content.ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(pkg);
                    return true;
                }

                return false;
            }
            catch {
                return false;
            }
        }
    }

    public class UrlSchemeManager : IUrlSchemeManager {
        public void OpenMapPin(string address) {

            // The address is appended unencoded as the query, with coordinates 0,0.
            var uri = "geo:0,0?q=" + address;

            Device.OpenUri(new Uri(uri));
        }

        public void OpenMapPin(double lat, double lng, string mapPinLabel) {

            // Formatting uses the current culture, which can write 52.5 as "52,5"; that comma
            // would clash with the one separating latitude and longitude in the geo URI, so it is
            // replaced by a dot.
            var dblLatitude = string.Format("{0}", lat);
            var dblLongitude = string.Format("{0}", lng);

            dblLatitude = dblLatitude.Replace(',', '.');
            dblLongitude = dblLongitude.Replace(',', '.');

            // With 52.5, 13.4 and label Home this gives "geo:52.5,13.4?q=52.5,13.4(Home)".
            var uri = "geo:" + dblLatitude + "," + dblLongitude + "?q=" + dblLatitude + "," + dblLongitude + "(" + mapPinLabel + ")";
      
            Device.OpenUri(new Uri(uri));
        }
    }

    public class DeviceInfo : IDeviceInfo {
        public string SystemVersion { get; }

        public string DeviceOs { get { return "android"; } }

        public string DeviceUuid { get; }

        public string ApplicationVersion { get; }

        public string OSVersion { get; }

        /// <summary>
        /// Pixels divided by density give density-independent units, truncated: 1080 pixels at
        /// density 2.625 gives 411.
        /// </summary>
        public int ScreenWidth { get { return (int)(MainActivity.GetCurrentInstance.Resources.DisplayMetrics.WidthPixels / MainActivity.GetCurrentInstance.Resources.DisplayMetrics.Density); } }

        public int ScreenHeight { get { return (int)(MainActivity.GetCurrentInstance.Resources.DisplayMetrics.HeightPixels / MainActivity.GetCurrentInstance.Resources.DisplayMetrics.Density); } }


        /// <summary>
        /// All values are read once here; the SDK level is stored as its number in text, and the
        /// app version comes from the package's version name.
        /// </summary>
        public DeviceInfo() {
            this.SystemVersion = string.Format("{0}", (int)Android.OS.Build.VERSION.SdkInt);
            this.DeviceUuid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            var context = Android.App.Application.Context;
            string packageName = context.PackageName;
            var info = context.PackageManager.GetPackageInfo(packageName, 0);
            this.ApplicationVersion = info.VersionName;
            this.OSVersion = Android.OS.Build.VERSION.Release;
        }

    }


    public class HttpImageGetter : Java.Lang.Object, Android.Text.Html.IImageGetter {

        private Android.Content.Context _currentContext { get; set; }

        public HttpImageGetter(Android.Content.Context context) {
            _currentContext = context;
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(string source) {
            // The download runs on a thread-pool task, but .Result blocks the caller until it
            // finishes; any failure, including one wrapped by the task, makes the method return
            // null.
            try {
                return Task.Run<Android.Graphics.Drawables.BitmapDrawable>(() => {
                    var url = new Java.Net.URL(source);
                    var connection = (Java.Net.HttpURLConnection)url.OpenConnection();
                    connection.DoInput = true;
                    connection.Connect();
                    var iStream = connection.InputStream;
                    var drawable = new Android.Graphics.Drawables.BitmapDrawable(Android.Graphics.BitmapFactory.DecodeStream(iStream));
                    // Get the CurrentWindow instance of the Display. 
                    // You will use this to get the height of the CurrentWindow.     
                    var wm = _currentContext.GetSystemService("window").JavaCast<Android.Views.IWindowManager>();
                    var display = wm.DefaultDisplay;
                    Android.Graphics.Point size = new Android.Graphics.Point();
                    display.GetSize(size);
                    // Define the new size of the image …. Width and height.     
                    int width = size.X;
                    int height = size.Y;

                    // The image is scaled to the full display width with its aspect ratio kept: a
                    // 400 by 300 image on a 1080-pixel-wide display gets bounds of 1080 by 810.
                    drawable.SetBounds(0, 0, width, width * drawable.IntrinsicHeight / drawable.IntrinsicWidth);
                    return drawable;
                }).Result;
            }
            catch (Exception e) {
                return null;
            }
        }
    }

    public class HybridWebViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<HybridWebView, Android.Webkit.WebView> {

        private Android.Content.Context _thisContext { get; set; }

        public HybridWebViewRenderer(Android.Content.Context context) : base(context) {
            _thisContext = context;
        }

        /// <summary>
        /// The web view is built only when no native control exists yet, so cookies and settings
        /// are applied once per renderer.
        /// </summary>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<HybridWebView> e) {
            base.OnElementChanged(e);

            if (Control == null) {
                Android.Webkit.WebView webView = new Android.Webkit.WebView(_thisContext);
                Android.Webkit.CookieManager cookieManager = Android.Webkit.CookieManager.Instance;
                cookieManager.SetAcceptThirdPartyCookies(webView, true);
                // The cookie manager is shared by all web views in the process; session cookies
                // are cleared before the element's cookies are added, each written as
                // "name=value;" for its URL and flushed right away.
                cookieManager.RemoveSessionCookie();
                if (Element.Cookies != null) {
                    foreach (HybridWebViewCookie cookie in Element.Cookies) {
                        cookieManager.SetCookie(cookie.url, cookie.name + "=" + cookie.value + ";");
                        cookieManager.Flush();
                    }
                }
                
                Android.Webkit.WebSettings settings = webView.Settings;
                settings.JavaScriptEnabled = true;
                settings.SetAppCacheEnabled(true);
                settings.BuiltInZoomControls = true;
                settings.SetPluginState(Android.Webkit.WebSettings.PluginState.On);

                // A plain WebViewClient keeps link navigation inside this web view instead of
                // handing it to another app.
                webView.SetWebViewClient(new Android.Webkit.WebViewClient());

                webView.LoadUrl(Element.Uri);
                SetNativeControl(webView);
            }
        }
    }

    public class LocaleInfo : ILocaleInfo
    {
        public string LanguageCode { get; }
        public LocaleInfo(){
            var androidLocal = Java.Util.Locale.Default.Language;//this will return the 2-letter ISO 639-1 code
            // The language is read once when the object is built, so later locale changes are not
            // seen.
            var languageCode = androidLocal.ToLower();
            LanguageCode = languageCode;
        }
    }
}
