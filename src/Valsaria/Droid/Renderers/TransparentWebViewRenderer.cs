/*
 * Configures the native WebView for a TransparentWebView so the Forms page behind it shows
 * through. Pages open zoomed out to fit the view width while pinch zoom stays available.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;

[assembly: ExportRenderer(typeof(TransparentWebView), typeof(TransparentWebViewRenderer))]

namespace Valsaria.Droid.Renderers
{
    public class TransparentWebViewRenderer : WebViewRenderer
    {
        public TransparentWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Built-in zoom with DisplayZoomControls off keeps pinch zoom but hides the
                // on-screen zoom buttons.
                Control.Settings.BuiltInZoomControls = true;
                // Overview mode with a wide viewport lays the page out at its declared width and
                // scales it down to fit.
                Control.Settings.LoadWithOverviewMode = true;
                Control.Settings.UseWideViewPort = true;
                Control.Settings.DisplayZoomControls = false;
                Control.SetInitialScale(1);
                // The transparent background lets whatever is behind the view show through areas
                // the page doesn't paint.
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            base.OnElementPropertyChanged(sender, e);
        }
    }
}
