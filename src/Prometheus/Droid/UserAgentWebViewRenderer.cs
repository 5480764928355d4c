/*
 * Builds an Android WebView with a fixed user agent string, loads the element's Uri, and reloads
 * whenever the element raises UriChanged. MyClient copies each navigated URL back into the
 * element's Source and lets the WebView load the page itself.
 */
using System;
using Android.Content;
using Android.Webkit;
using Prometheus.Activity.ActivityCore;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Prometheus.Droid
{
  public class UserAgentWebViewRenderer : ViewRenderer<UserAgentWebView, Android.Webkit.WebView>
  {
    /// <summary>
    /// Ensures UriChanged is subscribed at most once per renderer.
    /// </summary>
    private bool _loaded { get; set; }
    private Context _thisContext { get; set; }

    public UserAgentWebViewRenderer(Context context)
      : base(context)
    {
      _thisContext = context;
    }


    protected override void OnElementChanged(ElementChangedEventArgs<UserAgentWebView> e)
    {
      base.OnElementChanged(e);
      if (Control == null)
      {
        var webView = new Android.Webkit.WebView(_thisContext);
        // Replaces the whole default user agent with this fixed value.
        webView.Settings.UserAgentString = "Chrome/56.0.0.0 Mobile";
        webView.SetWebViewClient(new MyClient(Element));

        if (!_loaded)
        {
          _loaded = true;

          // The handler captures this webView instance and reloads it with the element's current
          // Uri.
          Element.UriChanged += (sender, ev) => { webView.LoadUrl(Element.Uri); };
        }

        // Loads the initial Uri before the view is handed to the renderer.
        webView.LoadUrl(Element.Uri);
        SetNativeControl(webView);
      }
    }

    protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);
    }
  }

  /// <summary>
  /// Mirrors every navigation into the element's Source without blocking it.
  /// </summary>
  internal class MyClient : WebViewClient
  {
    private UserAgentWebView FromWebView { get; set; }

    public MyClient(UserAgentWebView fromWebView)
    {
      FromWebView = fromWebView;
    }

    /// <summary>
    /// String-based overload, used by Android versions before the request-based overload was added.
    /// </summary>
    [Obsolete]
    public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
    {
      FromWebView.Source = url;
      // Returning false lets the WebView load the URL itself.
      return false;
    }

    public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
    {
      // Same behaviour as the string overload, with the URL taken from the request.
      FromWebView.Source = request.Url.ToString();
      return false;
    }
  }
}
