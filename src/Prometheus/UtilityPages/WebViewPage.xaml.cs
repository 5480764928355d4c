/*
 * Hosts a web view that loads a given address and shows a loading indicator while pages load.
 * Links starting with tel:, mailto:, sms: or the custom "eltano" prefix are cancelled and handed
 * to the dialer, mail, messaging or system opener instead. Every other navigation updates
 * CurrentUrl and raises CurrentUrlChanged, and Navigated clears the indicator. A back, forward and
 * reload toolbar is visible only while the keyboard service reports the keyboard as shown.
 */
using System;
using System.Collections.Generic;
using Prometheus.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.UtilityPages {
	public partial class WebViewPage : Valsaria.UI.Pages.LoadingPage {
		public global::Prometheus.Navigation.SearchNavigationBar SearchNavBar;

		public string CurrentUrl { get; private set; }

		public EventHandler CurrentUrlChanged { get; set; }

		public EventHandler CurrentUrlChanged2 { get; set; }

		public bool goBack { get; set; }

		public string SourceUrl { get; set; }

		public bool isModal { get; set; }

		public WebViewPage(string title, string source, bool showLoader = true, bool showNavigation = true, bool rootNavigation = false) {
			InitializeComponent();
			if(showNavigation) {
				// Hides the platform navigation bar so the search bar placed in the header
				// replaces it.
				NavigationPage.SetHasNavigationBar(this, false);
				SearchNavBar = new global::Prometheus.Navigation.SearchNavigationBar(rootNavigation, false);
				SearchNavBar.Title = title;
				HeaderContent = SearchNavBar;
				HeaderContentView.HeightRequest = 78;
			}
			SourceUrl = source;
			Title = title;
			webView.Navigating += async delegate(object sender, WebNavigatingEventArgs e) {
				// Each handled scheme cancels the navigation so the page stays put; the prefix is
				// stripped, so "tel:123" dials "123".
				if(e.Url.StartsWith("tel:")) {
					e.Cancel = true;
					PhoneDialer.Open(e.Url.Replace("tel:", ""));
				} else if(e.Url.StartsWith("mailto:")) {
					e.Cancel = true;
					EmailMessage message = new EmailMessage {
						To = new List<string> { e.Url.Replace("mailto:", "") }
					};
					await Email.ComposeAsync(message);
				} else if(e.Url.StartsWith("sms:")) {
					e.Cancel = true;
					SmsMessage message2 = new SmsMessage("", new[] { e.Url.Replace("sms:", "") });
					await Sms.ComposeAsync(message2);
				} else if(e.Url.StartsWith("eltano")) {
					e.Cancel = true;
					Device.OpenUri(new Uri(e.Url));
				} else {
					CurrentUrl = e.Url;
					CurrentUrlChanged?.Invoke(this, new EventArgs());
					// A blank page keeps the indicator off; other addresses show it only when
					// showLoader was true.
					if(e.Url != "about:blank") {
						IsSilentlyLoading = showLoader;
					} else {
						IsSilentlyLoading = false;
					}
				}
			};
			webView.Navigated += delegate {
				IsSilentlyLoading = false;
			};
			webView.Source = SourceUrl;
			IsSilentlyLoading = showLoader;
			toolBar.IsVisible = false;
			// += adds this handler and keeps any already attached.
			webView.CurrentChanged += delegate(object s, EventArgs args) {
				CurrentUrlChanged2?.Invoke(s, new EventArgs());
			};
			IKeyboardService keyboardService = DependencyService.Get<IKeyboardService>();
			// Without a registered keyboard service the toolbar stays hidden for the whole life of
			// the page.
			if(keyboardService != null) {
				keyboardService.KeyboardIsShown += delegate {
					// Visibility changes are posted to the main thread because the keyboard events
					// may not arrive on it.
					Device.BeginInvokeOnMainThread(delegate {
						toolBar.IsVisible = true;
					});
				};
				keyboardService.KeyboardIsHidden += delegate {
					Device.BeginInvokeOnMainThread(delegate {
						toolBar.IsVisible = false;
					});
				};
			}
		}

		public void SetSource(string source) {
			// Only stores the value; the web view is not reloaded.
			SourceUrl = source;
		}

		public void ReloadUrl() {
			IsSilentlyLoading = true;
			// Reassigning the current URL makes the web view load it again, and the Navigated
			// handler then clears the indicator.
			webView.Source = (webView.Source as UrlWebViewSource).Url;
		}

		private void Handle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		}

		public bool TornaIndietro() {
			// Returns true only when a back step was taken, so a caller can handle the back press
			// itself when it is false.
			if(webView.CustomCanGoBack || webView.CanGoBack) {
				webView.GoBack();
				return true;
			}
			return false;
		}

		private void BackPressed(object sender, EventArgs e) {
			if(webView.CustomCanGoBack || webView.CanGoBack) {
				webView.GoBack();
			}
		}

		private void ForwardPressed(object sender, EventArgs e) {
			if(webView.CanGoForward) {
				webView.GoForward();
			}
		}

		private void ReloadPressed(object sender, EventArgs e) {
			IsSilentlyLoading = true;
			webView.Source = (webView.Source as UrlWebViewSource).Url;
		}
	}
}
