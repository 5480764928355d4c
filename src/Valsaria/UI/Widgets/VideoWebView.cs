/*
 * A WebView that keeps only embedded pages inside itself. Any navigation to a URL starting with
 * "http" and lacking "is_embed=1" is cancelled and opened by the device instead.
 */
using System;

using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
	public class VideoWebView : WebView
	{

        public VideoWebView()
		{
			Navigating += (s,ev) => {
                
				// A URL with "is_embed=1" stays in the view, and so does a URL not starting with
				// "http".
				if (ev.Url.StartsWith("http") && !ev.Url.Contains("is_embed=1")){
					Device.OpenUri(new Uri(ev.Url));
                    ev.Cancel = true;
				}
			};
        }

		public VideoWebView(string htmlSource) : this()
		{
			var htmlWebViewSource = new HtmlWebViewSource
			{
				Html = htmlSource
			};

			Source = htmlWebViewSource;
		}
    }
}
