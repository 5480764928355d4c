/*
 * Renders Valsaria WebView elements with a custom client that hides each page while it loads.
 * After loading, the client sets the element's HeightRequest to the page's content height and
 * raises ContentSizeChanged. Link navigations are handed to Device.OpenUri instead of loading in
 * place. The element's ReloadSizeHandler reruns the sizing, and PauseHandler pauses the native
 * view. A static flag lets only one sizing run at a time across all renderers.
 */
using System;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.UI.Widgets;
using System.Threading.Tasks;
using Android.Graphics;

namespace Prometheus.Droid
{
	public class ValsariaWebViewRenderer : WebViewRenderer
	{
		private Valsaria.UI.Widgets.WebView _xwebView;
		private Android.Webkit.WebView _webView;
		/// <summary>
		/// Static, so it is shared by every renderer instance, not per view.
		/// </summary>
		private static bool _calculatingSize = false;

		protected override void OnElementChanged (Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			base.OnElementChanged (e);

			_xwebView = e.NewElement as Valsaria.UI.Widgets.WebView;
			// Elements that are not Valsaria WebViews keep the base renderer's behavior.
			if (_xwebView == null)
				return;
			_webView = Control;
			ValsariaWebViewClient viewClient = new ValsariaWebViewClient (this);
			_webView.SetWebViewClient (viewClient);
			_webView.SetBackgroundColor (Android.Graphics.Color.Transparent);

			_xwebView.ReloadSizeHandler += delegate {
				viewClient.LoadSize (_webView);
			};

			_xwebView.PauseHandler += delegate {
				_webView.OnPause ();
			};
		}

		private class ValsariaWebViewClient : WebViewClient
		{
			private ValsariaWebViewRenderer _renderer { get; set; }

			public ValsariaWebViewClient (ValsariaWebViewRenderer renderer)
			{
				_renderer = renderer;
			}

			public override void OnPageStarted (Android.Webkit.WebView view, string url, Bitmap favicon)
			{
				// The view stays hidden until LoadSize makes it visible again after the page
				// finishes.
				view.ClearView ();
				view.Visibility = ViewStates.Gone;
				base.OnPageStarted (view, url, favicon);
			}

			public override void OnPageFinished (Android.Webkit.WebView view, string url)
			{				
				LoadSize (view);
				base.OnPageFinished (view, url);
			}

			public async void LoadSize (Android.Webkit.WebView view)
			{
				try {
					if (_renderer != null && _renderer._xwebView != null && view != null) {

						// Polls every 100 ms until a sizing in progress elsewhere clears the flag.
						while (ValsariaWebViewRenderer._calculatingSize) {
							await Task.Delay (100);
						}

						ValsariaWebViewRenderer._calculatingSize = true;
						try {
						int attempts = 10;
						view.Visibility = ViewStates.Visible;
						// Allows up to 10 waits of 100 ms, about one second. If ContentHeight is
						// still 0 after that, HeightRequest is set to 0.
						while (view.ContentHeight == 0 && attempts-- > 0) {
							await Task.Delay (100);
						}

						_renderer._xwebView.HeightRequest = view.ContentHeight;

						if (_renderer._xwebView.ContentSizeChanged != null)
							_renderer._xwebView.ContentSizeChanged (_renderer._xwebView, new EventArgs ());
						} finally {
							// Clearing the flag in finally matters: if the handler threw and the
							// flag stayed set, every later LoadSize would wait forever.
							ValsariaWebViewRenderer._calculatingSize = false;
						}
					}
				} catch {
				}
			}

			/// <summary>
			/// Returning true keeps the WebView from loading the URL itself. If the Uri can't be
			/// built or opened, false lets the WebView load it.
			/// </summary>
			public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
    		{
				try {
					Xamarin.Forms.Device.OpenUri (new Uri (url));
					return true;
				} catch {
					return false;
				}
			}
		}


	}
}
