// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Webkit, only the members the head calls.
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public virtual WebSettings Settings { get; } = new WebSettings();
        public virtual WebViewClient WebViewClient { get; private set; }
        public virtual string Url { get; private set; }
        public virtual int ContentHeight { get; }
        public virtual void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        /// <summary>
        /// Only records the URL in this stub, unlike Android, which loads the page and calls the
        /// WebViewClient callbacks.
        /// </summary>
        public virtual void LoadUrl(string url) => Url = url;
        public virtual void OnPause() { }
        public virtual void ClearView() { }
        public virtual void SetInitialScale(int scaleInPercent) { }
    }

    public class WebSettings : Java.Lang.Object
    {
        public sealed class PluginState : Java.Lang.Object
        {
            PluginState() { }
            public static PluginState On { get; } = new PluginState();
        }

        internal WebSettings() { }
        public virtual string UserAgentString { get; set; }
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual bool BuiltInZoomControls { get; set; }
        public virtual bool DisplayZoomControls { get; set; } = true;
        public virtual bool LoadWithOverviewMode { get; set; }
        public virtual bool UseWideViewPort { get; set; }
        public virtual void SetAppCacheEnabled(bool flag) { }
        public virtual void SetPluginState(PluginState state) { }
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class CookieManager : Java.Lang.Object
    {
        CookieManager() { }
        public static CookieManager Instance { get; } = new CookieManager();
        /// <summary>
        /// Does nothing in this stub, and neither do the other CookieManager methods, so no cookie
        /// is ever stored.
        /// </summary>
        public virtual void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }
        public virtual void RemoveSessionCookie() { }
        public virtual void SetCookie(string url, string value) { }
        public virtual void Flush() { }
    }
}
