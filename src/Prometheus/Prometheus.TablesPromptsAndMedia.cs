/*
 * Static helpers on the application class that send requests to server endpoints through
 * HttpHelper and then update the app's state or UI: table check-in and check-out, kitchen order
 * printing, QR code lookup, and opening galleries and videos by id. Each request method builds
 * query and form dictionaries, starts the call, and handles the outcome in OnResult and OnError
 * handlers. Table methods share the global AppIsLoading flag and the Configs.IsTableCustomer and
 * Configs.CustomerOfTable fields. Media and QR methods instead toggle IsLoading on the page that
 * was on screen when they were called. Prompt wrappers around the Acr.UserDialogs Dialogs property
 * return what the user typed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Prometheus.Activity;
using Prometheus.Admin;
using Prometheus.Admin.Tables;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme;
using Prometheus.FirstTheme.Product;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Resources;
using Prometheus.UI.Widgets;
using Prometheus.UtilityPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Services;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Application = Xamarin.Forms.Application;
using Task = System.Threading.Tasks.Task;
using WebView = Xamarin.Forms.WebView;

namespace Prometheus
{
	public partial class Prometheus : global::Xamarin.Forms.Application,
		ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
	{
		/// <summary>
		/// Posts action=table_checkin to api_user_tavolo.php with the password, id_table and nome
		/// form fields. The empty-string defaults mean all three fields are always sent, even when
		/// blank. On Success == 1 the user becomes a table customer and the returned table is
		/// stored; on any other value the server's Error text is shown.
		/// </summary>
		public static void MakeTableCheckIn (string id_table, string password = "", string nome = "")
		{

			// AppIsLoading is cleared in both the result handler and the error handler, so any
			// completed request, successful or not, ends the global loading state.
			AppIsLoading = true;
			var http = new HttpHelper();
			var queryParams = new Dictionary<string, string>()
			{
				{"action", "table_checkin"}
			};

			var postParams = new Dictionary<string, string>()
			{
				{"password", password},
				{"id_table", id_table},
				{"nome", nome}
			};


			http.Post<UserTavoliHttpResponse>("api_user_tavolo.php", queryParams, postParams);
			http.OnResult += async (sender, e) =>
			{
				AppIsLoading = false;

				var args = (HttpHelperEventArgs<UserTavoliHttpResponse>)e;
				var response = args.response;

				// Only the exact value 1 counts as success; 0 or any other code goes to the else
				// branch, which shows response.Error.
				if (response.Success == 1)
				{
					// prendo la sessione
					Configs.IsTableCustomer = true;
					// MakeTableCheckOut clears this table object and IsTableCustomer, so check-in
					// and check-out together keep the two fields consistent.
					Configs.CustomerOfTable = response.tavolo;

					await DisplayAlert(
							   Valsaria.Resources.Strings.Get("Great"), $"Adesso puoi ordinare al tavolo!", "Ok",
							   AlertKind.Success
					);




				}
				else
				{
					await DisplayAlert(
							   Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok",
							   AlertKind.Error
					);
				}
			};

			// Transport-level failures are shown with the generic unknown-error dialog, built from
			// the error args, not from a server message.
			http.OnError += (sender, args) =>
			{
				AppIsLoading = false;

				DisplayUnknownError(args);
			};
		}

		/// <summary>
		/// Posts action=table_checkout with an empty form body. On Success == 1 it clears the table
		/// state, awaits the thank-you alert, runs continueWith, then refreshes the current page.
		/// For any other Success value the handler only clears AppIsLoading.
		/// </summary>
		public static void MakeTableCheckOut (Action continueWith = null)
		{
			AppIsLoading = true;
			var http = new HttpHelper();
			var queryParams = new Dictionary<string, string>()
			{
				{"action", "table_checkout"}
			};

			var postParams = new Dictionary<string, string>()
			{

			};


			http.Post<UserTavoliHttpResponse>("api_user_tavolo.php", queryParams, postParams);
			http.OnResult += async (sender, e) =>
			{
				AppIsLoading = false;

				var args = (HttpHelperEventArgs<UserTavoliHttpResponse>)e;
				var response = args.response;

				if (response.Success == 1)
				{
					Configs.IsTableCustomer = false;
					Configs.CustomerOfTable = null;
					await DisplayAlert(
							   Valsaria.Resources.Strings.Get("Great"), $"Grazie, Torna presto!", "Ok",
							   AlertKind.Success
					);
					// Runs after the alert is dismissed, because the alert is awaited, and before
					// the page refresh below; a null callback is skipped.
					continueWith?.Invoke();

					// The page is read after continueWith has run. If the callback navigated, the
					// page now shown is the one refreshed.
					var page = GetPageOnScreen();
					if (page is TableViewBlockPage)
					{
						((TableViewBlockPage)page).Refresh();
					}

					// This check is independent of the TableViewBlockPage check above. A page that
					// is both types receives both Refresh calls.
					if (page is IRefreshablePage)
						((IRefreshablePage)page).Refresh();


				}
			};

			http.OnError += (sender, args) =>
			{
				AppIsLoading = false;

				DisplayUnknownError(args);
			};
		}

		/// <summary>
		/// Posts action=print_comanda with the table session id and does nothing with the outcome.
		/// AppIsLoading is untouched, the result handler only waits 200 ms, and errors are
		/// swallowed by the empty handler, so callers get no feedback.
		/// </summary>
		public static void PrintComanda (string sessione_tavolo)
		{
			var http = new HttpHelper();
			var queryParams = new Dictionary<string, string>()
			{
				{"action", "print_comanda"}
			};

			var postParams = new Dictionary<string, string>()
			{
				{"sessione_tavolo", sessione_tavolo}
			};


			http.Post<UserTavoliHttpResponse>("api_user_tavolo.php", queryParams, postParams);
			http.OnResult += async (sender, e) =>
			{
				var args = (HttpHelperEventArgs<UserTavoliHttpResponse>)e;
				var response = args.response;
				await Task.Delay(200);
			};

			http.OnError += (sender, args) =>
			{

			};
		}

		/// <summary>
		/// Get-only dialog service used by the three prompt methods below; they call PromptAsync on
		/// it directly.
		/// </summary>
		protected Acr.UserDialogs.IUserDialogs Dialogs { get; }

		/// <summary>
		/// Shows a cancellable prompt with title, message and placeholder and returns only the
		/// entered text. Callers that must tell a cancel from a confirmed entry should use
		/// DislayInputTextAlert2.
		/// </summary>
		public async System.Threading.Tasks.Task<string> DislayInputTextAlert(string Title, string text, string Placeholder)
		{
			var result = await Dialogs.PromptAsync(new PromptConfig()
				.SetTitle(Title)
				.SetMessage(text)
				.SetPlaceholder(Placeholder)
				.SetCancellable(true));

			return result.Text;
		}

		/// <summary>
		/// Same prompt as DislayInputTextAlert, but returns the whole PromptResult, so the caller
		/// can check its Ok flag as well as its Text.
		/// </summary>
		public async System.Threading.Tasks.Task<Acr.UserDialogs.PromptResult> DislayInputTextAlert2(string Title, string text, string Placeholder)
		{
			var result = await Dialogs.PromptAsync(new PromptConfig()
				.SetTitle(Title)
				.SetMessage(text)
				.SetPlaceholder(Placeholder)
				.SetCancellable(true));

			return result;
		}

		/// <summary>
		/// Numeric prompt with the DecimalNumber keyboard. It has no message and is not
		/// cancellable, so the user must confirm. The value is returned as a string that the caller
		/// must still parse.
		/// </summary>
		public async System.Threading.Tasks.Task<string> DislayInputNumericAlert(string Title, string Placeholder)
		{

			var prompt = new Acr.UserDialogs.PromptConfig();
			// InputType is set on the config before the fluent setters are chained onto the same
			// object.
			prompt.InputType = Acr.UserDialogs.InputType.DecimalNumber;

			var result = await Dialogs.PromptAsync(prompt.SetTitle(Title)
			   .SetPlaceholder(Placeholder)
			   .SetCancellable(false));

			return result.Text;
		}

		/// <summary>
		/// Dials the current activity's phone number through the platform IPhoneService. If no
		/// service is registered, nothing happens. A blank number shows a "no phone number" alert,
		/// and a missing activity or activity data shows the unknown-error dialog.
		/// </summary>
		public static void HandlePhoneClicked ()
		{
			var phoneService = DependencyService.Get<IPhoneService>();
			if (phoneService != null)
			{
				if (Configs.CurrentActivity != null &&
					Configs.CurrentActivity.ActivityData != null)
				{
					if (!string.IsNullOrWhiteSpace(Configs.CurrentActivity.ActivityData.telefono))
					{
						phoneService.DialNumber(Configs.CurrentActivity.ActivityData.telefono);
					}
					else
					{
						// The alert is not awaited, so the method returns while the dialog is
						// still open.
						DisplayAlert(
							Strings.Get("Attention"), Strings.Get("NoPhoneNumber"),
							Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic
						);
					}
				}
				else
				{
					DisplayUnknownError(null);
				}
			}
		}

		/// <summary>
		/// Opens the booking page for a product. With a selected activity whose Id is not blank, a
		/// NewBookPage is built with all booking arguments and pushed onto the stack. Otherwise
		/// OpenBookModal receives only productId, variableId and codPren; valori, FromCalendarDate
		/// and action are not used in that branch.
		/// </summary>
		public static void AddToCart (
			string productId,
			String variableId = null,
			string codPren = null,
			string valori = null,
			Core.Entities.Activity selectedActivity = null,
			DateTime? FromCalendarDate = null,
			System.EventHandler action = null
		)
		{
			// Controllo se è stato passato un id di attività per cui
			// è possibile prenotare un prodotto
			// se non lo è, lo cerco
			if (selectedActivity != null && !string.IsNullOrWhiteSpace(selectedActivity.Id))
			{

				// Controllo se c'è un'attività 
				var modal = new global::Prometheus.Product.NewBookPage(productId, variableId, codPren, valori);
				modal.FromCalendarDate = FromCalendarDate;
				modal.isModal = true;
				modal.SelectedActivityId = selectedActivity.Id;
				// Properties are set on the NewBookPage before GetThemedPage is called, so the
				// themed page is built from the configured instance.
				var themed = modal.GetThemedPage();

				// The close callback is attached only when action is given. The cast holds only
				// when GetThemedPage returns the FirstTheme NewBookPage.
				if (action != null)
				{
					((global::Prometheus.FirstTheme.Product.NewBookPage)themed).OnModalClosed = action;
				}

				ControllerPage.PushNewPage(themed);
			}
			else
			{
				ControllerPage.OpenBookModal(productId, variableId, codPren);
			}
		}

		/// <summary>
		/// Sends the scanned code to api_new_qrcode.php with action=check_qrcode. On success it
		/// turns the returned element type and id into an app URL and passes it to HandleOpenUrl;
		/// otherwise it shows the server's error.
		/// </summary>
		public static void GetQRCodeData (string code)
		{
			// The page is captured once, and every handler closes over it. The loading flag is
			// therefore cleared on the same page that set it, even if navigation has happened in
			// between.
			var PageOnScreen = Prometheus.GetPageOnScreen();
			if (PageOnScreen is LoadingPage)
			{
				((LoadingPage)PageOnScreen).IsLoading = true;
			}

			var http = new HttpHelper();

			var queryParams = new Dictionary<string, string>()
			{
				{ "action", "check_qrcode" },
				{ "code", code },


			};



			http.Get<QrCodeHttpResponse>("api_new_qrcode.php", queryParams, null, true);
			http.OnResult += (sender, e) =>
			{

				// Any exception while handling the result, such as a failed cast or a null
				// response, is caught. The catch only stops the loading indicator and shows no
				// message.
				try
				{
					var args = (HttpHelperEventArgs<QrCodeHttpResponse>)e;
					var response = args.response;

					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
					if (response.Success == 1 && response.code != null)
					{
						// For example, tipo "a" and id_elemento "42" give "{BaseUrl}/a/42", which
						// HandleOpenUrl then routes with both flags false.
						var url = $"{Configs.BaseUrl}/{response.code.tipo}/{response.code.id_elemento}";
						((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl(url, false, false);
					}
					else
					{
						DisplayAlert(
							Valsaria.Resources.Strings.Get("Error"), response.Error,
							Valsaria.Resources.Strings.Get("Close"), AlertKind.Error
						);
					}
				}
				catch
				{
					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}

				}
			};

			http.OnError += (sender, e) =>
			{
				if (PageOnScreen is LoadingPage)
				{
					((LoadingPage)PageOnScreen).IsLoading = false;
				}
				// Network failures stop the indicator first, then show the generic error built
				// from the event args.
				DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Funziona come un link ad un elemento di tipo galleria, e quindi permette di visualizzare un oggetto
		/// al di fuori del normale flusso applicativo, ad esempio da notifica push, oppure da un link esterno (uri scheme)
		/// </summary>
		/// <param name="galleryId"></param>
		public static void LoadSingleGallery (string galleryId, string pushToken = null, string urlSchemeToken = null, bool overrideRootPage = false)
		{
			// Sets IsLoading on the captured page and sends a GET request to api_gallery.php with
			// gallery_id and any tokens; the indicator is cleared on every outcome.
			var PageOnScreen = Prometheus.GetPageOnScreen();
			if (PageOnScreen is LoadingPage)
			{
				((LoadingPage)PageOnScreen).IsLoading = true;
			}

			var http = new HttpHelper();

			var queryParams = new Dictionary<string, string>()
			{
				{ "gallery_id", galleryId }
			};

			// The push and URL-scheme tokens are added to the query only when they are not blank;
			// otherwise the keys are left out entirely.
			if (!string.IsNullOrWhiteSpace(pushToken))
			{
				queryParams["push_token"] = pushToken;
			}

			if (!string.IsNullOrWhiteSpace(urlSchemeToken))
			{
				queryParams["url_scheme_token"] = urlSchemeToken;
			}

			http.Get<GalleryHttpResponse>("api_gallery.php", queryParams, null, true);
			http.OnResult += (sender, e) =>
			{

				try
				{
					var args = (HttpHelperEventArgs<GalleryHttpResponse>)e;
					var response = args.response;

					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
					// The call counts as a success only with Success == 1 and a non-empty gallerie
					// list. Only the first gallery is shown, and any further entries are ignored.
					if (response.Success == 1 && response.gallerie != null && response.gallerie.Count > 0)
					{
						var gallery = response.gallerie[0];

						var PagePhoto = new global::Prometheus.Activity.GalleryDetailPage(gallery, null,
							FirstTheme.Activity.GalleryPageType.Photo).GetThemedPage();
						// overrideRootPage makes the gallery page replace the navigation root
						// instead of being stacked on the current page.
						if (!overrideRootPage)
							ControllerPage.PushNewPage(PagePhoto);
						else
							ControllerPage.PushNewRootPage(PagePhoto);
					}
					else
					{
						// A failed or empty response shows the generic error with null args, so
						// the server's Error text is not displayed.
						DisplayUnknownError(null);
					}
				}
				catch
				{
					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}

				}
			};

			http.OnError += (sender, e) =>
			{
				if (PageOnScreen is LoadingPage)
				{
					((LoadingPage)PageOnScreen).IsLoading = false;
				}
				DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Same flow as LoadSingleGallery, but it queries api_video_gallery.php with
		/// video_gallery_id. It opens the first entry of gallerie_video in a GalleryDetailPage of
		/// Video type, with the photo gallery argument null.
		/// </summary>
		public static void LoadSingleVideoGallery (string galleryId, string pushToken = null, string urlSchemeToken = null, bool overrideRootPage = false)
		{
			var PageOnScreen = Prometheus.GetPageOnScreen();
			if (PageOnScreen is LoadingPage)
			{
				((LoadingPage)PageOnScreen).IsLoading = true;
			}

			var http = new HttpHelper();

			var queryParams = new Dictionary<string, string>()
			{
				{ "video_gallery_id", galleryId }
			};

			if (!string.IsNullOrWhiteSpace(pushToken))
			{
				queryParams["push_token"] = pushToken;
			}

			if (!string.IsNullOrWhiteSpace(urlSchemeToken))
			{
				queryParams["url_scheme_token"] = urlSchemeToken;
			}

			http.Get<VideoGalleryHttpResponse>("api_video_gallery.php", queryParams, null, true);
			http.OnResult += (sender, e) =>
			{

				try
				{
					var args = (HttpHelperEventArgs<VideoGalleryHttpResponse>)e;
					var response = args.response;

					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
					if (response.Success == 1 && response.gallerie_video != null && response.gallerie_video.Count > 0)
					{
						var gallery = response.gallerie_video[0];

						var PagePhoto = new global::Prometheus.Activity.GalleryDetailPage(null, gallery,
							FirstTheme.Activity.GalleryPageType.Video).GetThemedPage();
						if (!overrideRootPage)
							ControllerPage.PushNewPage(PagePhoto);
						else
							ControllerPage.PushNewRootPage(PagePhoto);
					}
					else
					{
						DisplayUnknownError(null);
					}
				}
				catch
				{
					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
				}
			};

			http.OnError += (sender, e) =>
			{
				if (PageOnScreen is LoadingPage)
				{
					((LoadingPage)PageOnScreen).IsLoading = false;
				}
				DisplayUnknownError(e);
			};
		}


		/// <summary>
		/// Sends video_gallery_id to api_video_gallery_2.php and, unlike LoadSingleVideoGallery,
		/// passes the whole gallerie_video list to an AppGalleryPage. The page's intro text and
		/// title come from response.testo and response.titolo.
		/// </summary>
		public static void LoadSingleVideoCategory (string categoryId, string pushToken = null, string urlSchemeToken = null, bool overrideRootPage = false)
		{

			var PageOnScreen = Prometheus.GetPageOnScreen();
			if (PageOnScreen is LoadingPage)
			{
				((LoadingPage)PageOnScreen).IsLoading = true;
			}

			var http = new HttpHelper();

			var queryParams = new Dictionary<string, string>()
			{
				{ "video_gallery_id", categoryId }
			};

			if (!string.IsNullOrWhiteSpace(pushToken))
			{
				queryParams["push_token"] = pushToken;
			}

			if (!string.IsNullOrWhiteSpace(urlSchemeToken))
			{
				queryParams["url_scheme_token"] = urlSchemeToken;
			}

			http.Get<VideoGalleryHttpResponse>("api_video_gallery_2.php", queryParams, null, true);
			http.OnResult += (sender, e) =>
			{

				try
				{
					var args = (HttpHelperEventArgs<VideoGalleryHttpResponse>)e;
					var response = args.response;

					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
					if (response.Success == 1 && response.gallerie_video != null && response.gallerie_video.Count > 0)
					{
						var gallery = response.gallerie_video;

						// Casting null to List<AppGallery> fixes the static type of the first
						// argument, which chooses the constructor overload; the photo list is
						// empty and only the video list is shown.
						var PagePhoto = new global::Prometheus.Activity.AppGalleryPage((List<AppGallery>)null, gallery, response.testo).GetThemedPage();
						PagePhoto.Title = response.titolo;
						if (!overrideRootPage)
							ControllerPage.PushNewPage(PagePhoto);
						else
							ControllerPage.PushNewRootPage(PagePhoto);
					}
					else
					{
						DisplayUnknownError(null);
					}
				}
				catch
				{
					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
				}
			};

			http.OnError += (sender, e) =>
			{
				if (PageOnScreen is LoadingPage)
				{
					((LoadingPage)PageOnScreen).IsLoading = false;
				}
				DisplayUnknownError(e);
			};
		}


		/// <summary>
		/// Sends video_id to api_video_live.php and plays the returned video in a VideoWebView,
		/// hosted in a BaseContentPage that is pushed onto the navigation stack. The loading flag
		/// is cleared only after the push is awaited, or at once on failure.
		/// </summary>
		public static void LoadLiveVideo (string idVideo, string pushToken = null, string urlSchemeToken = null, bool overrideRootPage = false)
		{
			var PageOnScreen = Prometheus.GetPageOnScreen();
			if (PageOnScreen is LoadingPage)
			{
				((LoadingPage)PageOnScreen).IsLoading = true;
			}

			var http = new HttpHelper();

			var queryParams = new Dictionary<string, string>()
			{
				{ "video_id", idVideo }
			};

			if (!string.IsNullOrWhiteSpace(pushToken))
			{
				queryParams["push_token"] = pushToken;
			}

			if (!string.IsNullOrWhiteSpace(urlSchemeToken))
			{
				queryParams["url_scheme_token"] = urlSchemeToken;
			}

			http.Get<VideoHttpResponse>("api_video_live.php", queryParams, null, true);
			http.OnResult += async (sender, e) =>
			{
				try
				{
					var args = (HttpHelperEventArgs<VideoHttpResponse>)e;
					var response = args.response;

					if (response.Success == 1 && response.video != null)
					{
						var video = response.video;
						if (video != null)
						{
							WebViewSource source;

							// Embed HTML in iframe takes precedence and is rendered as an
							// HtmlWebViewSource. Otherwise the full_path string converts
							// implicitly to a URL source.
							if (!string.IsNullOrWhiteSpace(video.iframe))
							{
								source = new HtmlWebViewSource { Html = video.iframe };
							}
							else
							{
								source = video.full_path;
							}

							var wv = new VideoWebView
							{
								Source = source
							};
							var VideoModal = new BaseContentPage
							{
								InnerContent = wv,
								IsLoading = false,

								Title = video.titolo
							};
							// When the player page disappears, the web view is paused so playback
							// stops off screen. The status bar is hidden through the platform
							// helper, if one is registered.
							VideoModal.DidDisappear += (s, ev) =>
							{
								wv.Pause();
								var statusBarInterface = DependencyService.Get<IStatusBarHelper>();
								if (statusBarInterface != null)
								{
									statusBarInterface.Hide();
								}
							};

							await ControllerPage.PushNewPage(VideoModal);
						}



						if (PageOnScreen is LoadingPage)
						{
							((LoadingPage)PageOnScreen).IsLoading = false;
						}
					}
					else
					{
						if (PageOnScreen is LoadingPage)
						{
							((LoadingPage)PageOnScreen).IsLoading = false;
						}

						DisplayUnknownError(null);
					}
				}
				catch
				{
					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
				}

			};

			http.OnError += (sender, e) =>
			{
				if (PageOnScreen is LoadingPage)
				{
					((LoadingPage)PageOnScreen).IsLoading = false;
				}
				DisplayUnknownError(e);
			};
		}


		/// <summary>
		/// Sends video_id to api_video_gallery.php. If the video has a url, it opens that url in a
		/// WebViewPage with an empty title. Otherwise it builds the same iframe-or-path player page
		/// as LoadLiveVideo.
		/// </summary>
		public static void LoadSingleVideo (string idVideo, string pushToken = null, string urlSchemeToken = null, bool overrideRootPage = false)
		{
			var PageOnScreen = Prometheus.GetPageOnScreen();
			if (PageOnScreen is LoadingPage)
			{
				((LoadingPage)PageOnScreen).IsLoading = true;
			}

			var http = new HttpHelper();

			var queryParams = new Dictionary<string, string>()
			{
				{ "video_id", idVideo }
			};

			if (!string.IsNullOrWhiteSpace(pushToken))
			{
				queryParams["push_token"] = pushToken;
			}

			if (!string.IsNullOrWhiteSpace(urlSchemeToken))
			{
				queryParams["url_scheme_token"] = urlSchemeToken;
			}

			http.Get<VideoHttpResponse>("api_video_gallery.php", queryParams, null, true);
			http.OnResult += async (sender, e) =>
			{
				try
				{
					var args = (HttpHelperEventArgs<VideoHttpResponse>)e;
					var response = args.response;

					if (response.Success == 1 && response.video != null)
					{
						var video = response.video;
						if (video != null)
						{
							// url is checked before iframe and full_path, so a video with a url
							// never uses the embedded player.
							if (!String.IsNullOrEmpty(video.url)) //PER VIDEO YOUTUBE
							{
								var PageWeb = new WebViewPage("", video.url, false, false, false);
								PageWeb.Title = "";
								await ControllerPage.PushNewPage(PageWeb);

								// Loading stops only after the web page push completes, in both
								// the url branch and the player branch.
								if (PageOnScreen is LoadingPage)
								{
									((LoadingPage)PageOnScreen).IsLoading = false;
								}
							}
							else
							{

								WebViewSource source;

								if (!string.IsNullOrWhiteSpace(video.iframe))
								{
									source = new HtmlWebViewSource { Html = video.iframe };
								}
								else
								{
									source = video.full_path;
								}

								var wv = new VideoWebView
								{
									Source = source
								};
								var VideoModal = new BaseContentPage
								{
									InnerContent = wv,
									IsLoading = false,

									Title = video.titolo
								};
								VideoModal.DidDisappear += (s, ev) =>
								{
									wv.Pause();
									var statusBarInterface = DependencyService.Get<IStatusBarHelper>();
									if (statusBarInterface != null)
									{
										statusBarInterface.Hide();
									}
								};



								await ControllerPage.PushNewPage(VideoModal);


								if (PageOnScreen is LoadingPage)
								{
									((LoadingPage)PageOnScreen).IsLoading = false;
								}


							}
						}
					}
					else
					{
						// A failed response or a null video first stops the indicator, then shows
						// the generic error without the server's message.
						if (PageOnScreen is LoadingPage)
						{
							((LoadingPage)PageOnScreen).IsLoading = false;
						}

						DisplayUnknownError(null);
					}
				}
				catch
				{
					// Exceptions while building or pushing the page are swallowed here, after the
					// loading flag is cleared.
					if (PageOnScreen is LoadingPage)
					{
						((LoadingPage)PageOnScreen).IsLoading = false;
					}
				}

			};

			http.OnError += (sender, e) =>
			{
				if (PageOnScreen is LoadingPage)
				{
					((LoadingPage)PageOnScreen).IsLoading = false;
				}
				DisplayUnknownError(e);
			};
		}
	}





}
