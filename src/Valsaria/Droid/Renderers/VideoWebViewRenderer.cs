/*
 * Lets a VideoWebView pause its native WebView through an event. On each element change the
 * renderer subscribes to the element's PauseHandler and answers it by calling OnPause on the
 * native view.
 */
using System;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;

[assembly: ExportRenderer(typeof(VideoWebView), typeof(VideoWebViewRenderer))]

namespace Valsaria.Droid.Renderers
{
    public class VideoWebViewRenderer : WebViewRenderer
    {

        private Android.Webkit.WebView _webView;
        /// <summary>
        /// Static, so it is shared by every instance and holds the element from the most recent
        /// element change in any renderer.
        /// </summary>
        static VideoWebView _xwebView;
        public VideoWebViewRenderer(Context context) : base(context)
        {

        }


        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            _xwebView = e.NewElement as VideoWebView;

            _webView = Control;
            // Subscribes only when NewElement is a VideoWebView.
            if (_xwebView != null)
            _xwebView.PauseHandler += (sender, ev) =>
            {
                // Uses the native view captured when this handler was added.
                _webView.OnPause();
            };
        }

        /// <summary>
        /// Raises the renderer's own PauseHandler, which is separate from the element's.
        /// </summary>
        public void Pause()
        {
            if (PauseHandler != null)
            {
                PauseHandler(this, new EventArgs());
            }
        }

        public EventHandler PauseHandler { get; set; }
    }
}
