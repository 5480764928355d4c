/*
 * Shows a web page for social login inside a modal page and takes a login token from the URL the
 * web view navigates to. The constructor picks a plain or user-agent web view, adds the static
 * query parameters to the source URL and stores it, and OnAppearing loads that URL. When the
 * Source changes to a URL containing "login_token=", the handler closes the modal and passes the
 * token to loginPage.CompleteSocialLogin along with lgPage. loginPage and lgPage must be set
 * before use, because the close button and the handler both dereference them.
 */
using System;
using System.Text.RegularExpressions;
using Prometheus.Activity.ActivityCore;
using Prometheus.Core;
using Prometheus.Navigation;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
namespace Prometheus.Activity
{
	public partial class LoginWebView : ContentPage
	{
		public LoginPage loginPage { get; set; }
		public global::Valsaria.UI.Pages.BaseContentPage lgPage { get; set; }
		WebView webView { get; set; }
		string uri { get; set; }
		public LoginWebView (string source, bool fakeUserAgent = false)
		{


			InitializeComponent ();

			if (fakeUserAgent) {
				this.webView = new UserAgentWebView ();
			} else {
				this.webView = new WebView ();
			}

			webView.PropertyChanged += Handle_PropertyChanged;

			this.Content = this.webView;

			var queryParams = Configs.AddStaticHttpQueryParams (null);
			source = Valsaria.Utils.HttpHelper.ComposeQueryUrl (source, queryParams);
			uri = source;

			this.ToolbarItems.Add (new ToolbarItem (Valsaria.Resources.Strings.Get("Close", null), null, () => {lgPage.IsLoading = false;ControllerPage.CloseModalPage(); }));
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// The source is set on every appearance, so the page reloads the starting URL each
			// time it reappears.
			this.webView.Source = uri;
			if (this.webView is UserAgentWebView) {
				(this.webView as UserAgentWebView).Uri = uri;
			}
		}

		private async void Handle_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Source") {

				if (((UrlWebViewSource)webView.Source).Url.Contains ("login_token=")) {
					await ControllerPage.CloseModalPage ();

					// If parsing throws, the token stays empty and is still passed to
					// CompleteSocialLogin.
					string token = "";
					try {
						string url = ((UrlWebViewSource)webView.Source).Url;
						// The token runs up to the next '#' or '&'. For example,
						// "…/cb?login_token=abc12&x=1" gives "abc12".
						var m = new Regex (".+login_token=([^#&]+)").Match(url);
						token = m.Groups[1].ToString();

					} catch (Exception) {
					}


					loginPage.CompleteSocialLogin (token, lgPage);

				}
			}
		}
	}
}
