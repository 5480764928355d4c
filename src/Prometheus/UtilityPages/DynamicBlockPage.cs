/*
 * Loads a page of content blocks from api_dynamic_page.php one section at a time and shows them in
 * a TableViewBlockPage, caching every section's response in UserPreferences. GetThemedPage creates
 * the page and wires its appear and load-more events to LoadPage. LoadPage either reuses a fresh
 * cached section or sends the request, and both routes end in HandleResponse. HandleResponse
 * appends blocks and advances the section, or branches to a redirect, a reserved-access QR scan, a
 * questionnaire or an error message. Three flags queue loads and refreshes that arrive while a
 * request is in flight, and GetThemedPage must run first because every loading path uses page.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Valsaria.Resources;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.ViewModels;
using Prometheus.Core.Social.Facebook;
using Prometheus.FirstTheme.UtilityPages.Core.Classes;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.Product;

namespace Prometheus.UtilityPages {
    public class DynamicBlockPage : IThemedPage, IRefreshablePage {

        public List<DynamicBlock> Blocks { get; set; }

        public string Page { get; set; }

        public string ElementId { get; set; }

        public bool IsRootPage { get; set; }
		public bool IsModalPage { get; set; }

		public EventHandler OnClosed { get; set; }
		public string CodInvio { get; set; }
		/// <summary>
		/// Created in GetThemedPage; LoadPage, HandleResponse and Refresh all dereference it.
		/// </summary>
		TableViewBlockPage page { get; set; }

		public EventHandler OnModalClosed { get; set; }

		/// <summary>
		/// Sent as id_profilo on every request and filled from responses or SetProfilo; while it is
		/// null, a response whose id_questionario is not "0" opens the questionnaire instead of
		/// showing blocks.
		/// </summary>
		public string idProfilo { get; set; }

		/// <summary>
		/// Makes only the first DidAppear start a load; Refresh also sets it so a later appearance
		/// does not load again.
		/// </summary>
		bool _loaded;
		/// <summary>
		/// Index of the next section to request and also the index into the cached list; it is
		/// incremented per block response and reset to 0 by Refresh, by errors and by an empty
		/// first section.
		/// </summary>
		int _section;
		int _errorCount;

		/// <summary>
		/// Set while a request is pending; data_loading_requested and refresh_requested record
		/// calls that arrived meanwhile so they can be replayed when it finishes.
		/// </summary>
		bool waiting_for_resonse;
		bool refresh_requested;
		bool data_loading_requested;

		/// <summary>
		/// Counts automatic refreshes after non-network errors, capped at 3, and is reset by any
		/// successful HTTP result.
		/// </summary>
		int how_many_retry;
        bool logged_event;

        /// <summary>
        /// Set after a QR code is accepted, so reserved pages are not gated again by this instance.
        /// </summary>
        bool authorized;

        /// <summary>
        /// One stored response per section, in load order, under a key such as
        /// "dynamicpage-news-12-cacheddatasource-5" for Page "news", ElementId "12" and app id 5;
        /// every access goes through UserPreferences.
        /// </summary>
        private IList<DynamicPageHttpResponce> _cachedDatasource
        {
            get
            {
				var key = string.Format("dynamicpage-{0}-{1}-cacheddatasource-{2}", Page, ElementId, global::Prometheus.Core.Configs.CurrentAppId);

				return UserPreferences.JsonGet<List<DynamicPageHttpResponce>>(key);
			}
            set
            {
				var key = string.Format("dynamicpage-{0}-{1}-cacheddatasource-{2}", Page, ElementId, global::Prometheus.Core.Configs.CurrentAppId);

				UserPreferences.JsonSave(key, value);
			}
        }

        public string OldPageUUID { get; set; }

        /// <summary>
        /// Persisted under a key without the app id; the setter copies the previously stored value
        /// into OldPageUUID before overwriting, so requests carry both the current and the previous
        /// UUID.
        /// </summary>
        public string PageUUID
        {
            get
            {

				var key = string.Format("dynamicpage-{0}-{1}", Page, ElementId);

				var oldPageUUID = UserPreferences.Get<string>(key);

				return oldPageUUID;
			}
            set
            {

				var key = string.Format("dynamicpage-{0}-{1}", Page, ElementId);

				var oldPageUUID = UserPreferences.Get<string>(key);

				this.OldPageUUID = oldPageUUID;

				UserPreferences.Save(key, value);

              
            }
        }

        /// <summary>
        /// Built with zero days, hours and minutes, so Configs.CacheValidity is read as seconds.
        /// </summary>
        public TimeSpan CacheValidity { get; set; } = new TimeSpan(0, 0, 0, global::Prometheus.Core.Configs.CacheValidity);

        public DynamicBlockPage(List<DynamicBlock> blocks, string page, string elementId, string codInvio="", bool isRootPage = true, bool isModalPage = false)
        {
            this.Blocks = blocks;
            this.Page = page;
            this.ElementId = elementId;
            this.IsRootPage = isRootPage;
            this.IsModalPage = isModalPage;
            this.CodInvio = codInvio;
            // Goes through the setter, so the UUID stored by an earlier instance for the same Page
            // and ElementId becomes OldPageUUID.
            this.PageUUID = Guid.NewGuid().ToString();
        }

        public Xamarin.Forms.Page GetThemedPage(params object[] args)
        {
            var theme = global::Prometheus.Core.Configs.CurrentTheme;

			page = new TableViewBlockPage(this, IsRootPage, IsModalPage, OnClosed);

            page.IsLoading = false;

            page.DidAppear += async (sender, e) =>
            {
                // The first appearance loads after a 100 ms delay; if a request is already
                // pending, the load is queued instead.
                if (!_loaded)
                {
                   
                    _loaded = true;

					await Task.Delay(100);

					if (!waiting_for_resonse)
						LoadPage();
                    else
                    {
                        data_loading_requested = true;
                    }
				}
                
            };

            // Load-more asks for the next section under the same queuing rule.
            page.LoadItems += (sender, e) =>
            {
				if (!waiting_for_resonse)
					LoadPage();
                else
                {
					data_loading_requested = true;
				}
			};

            return page;
        }

        

        void LoadPage()
        {
            Prometheus.AppIsLoading = true;
            page.HideConnectionErrorMessage();

            var cachedResponse = GetCachedResponse(_section);

			// Uses the cached section only if it is newer than CacheValidity, e.g. saved 200 s ago
			// with 300 s validity, and it either needs no login or the user is logged in.
			if (cachedResponse != null && (cachedResponse.ResponceDate + this.CacheValidity > DateTime.Now))
			{
                if (!cachedResponse.LoginRequired || global::Prometheus.Core.Configs.IsUserLogged)
                {
                    this.HandleResponse(cachedResponse, true);

                    return;
                }
			}
			var httpHelper = new HttpHelper();

			var getparams = new Dictionary<string, string>()
				{
					{"type", this.Page},
					{"id_elemento", this.ElementId},
					{"section", _section.ToString()},
					{"pageuuid", this.PageUUID},
                    {"oldpageuuid", this.OldPageUUID }
            };

            if (string.IsNullOrWhiteSpace(this.CodInvio) == false) {
                getparams["codice_invio"] = this.CodInvio;
			}
             // Both are always added, so id_profilo is sent even when idProfilo is null.
             getparams["id_vetrina"] = global::Prometheus.Core.Configs.IdVetrina.ToString();
             getparams["id_profilo"] = this.idProfilo;

		

			// Set before sending so that appear, load-more and Refresh calls made meanwhile are
			// queued.
			this.waiting_for_resonse = true;

			httpHelper.Get<DynamicPageHttpResponce>("api_dynamic_page.php", getparams, null, true);

			httpHelper.OnResult += (sender, e) =>
			{
				var result = e as HttpHelperEventArgs<DynamicPageHttpResponce>;

				var response = result.response;
                // A successful transport result ends any retry series.
                how_many_retry = 0;
				this.HandleResponse(response, false);
			};

			httpHelper.OnError += async (sender, e) =>
			{
                Prometheus.AppIsLoading = false;

                // On network failure, every cached section is shown whatever its age, with the
                // connection banner; the title and background come from the last cached entry.
                if (e is HttpRequestException || e is WebException)
                {
                    var cachedDatasource = this._cachedDatasource;

                    if (cachedDatasource != null && cachedDatasource.Count > 0)
                    {
						page.ResetCells();

                        foreach (var data in cachedDatasource)
                        {
	                        data.ResetCommands();
							page.AddCells(data.blocks);

							page.Title = data.pageTitle;
							page.SetBackgroundColor(data.PageBackgroundColor);
                        }

                        page.ShowConnectionErrorMessage();
					}
                    else
                    {
						_section = 0;
						page.Title = Strings.Get("Ops");
						page.ShowCourtesyMessage(Strings.Get("ConnectionError"), "image_404.png", true);
                    }
                }
                else
                {
					_section = 0;
					page.Title = Strings.Get("Ops");
					page.ShowCourtesyMessage(string.Format("{0}. {1}.", Strings.Get("UnknownError"), Strings.Get("TryLater")), "image_404.png", true);

                    // Other failures schedule up to 3 automatic refreshes through
                    // refresh_requested below.
                    if (how_many_retry < 3) {
                        how_many_retry += 1;
                        refresh_requested = true;
                    }

				}

                page.CanLoadMore = false;

				waiting_for_resonse = false;

				// Replays whichever load or refresh was queued while the request was pending.
				if (data_loading_requested)
				{
					data_loading_requested = false;

					this.LoadPage();
				}

                if (refresh_requested)
				{
					refresh_requested = false;

					this.Refresh();
				}
			};
		}

        /// <summary>
        /// Both accepted and refused codes reach continueWith, which decides what to do; a
        /// transport error only shows the unknown-error message and never calls continueWith.
        /// </summary>
        public static void LoadAccessoQrCode(string customerCode, Action<HttpResponse> continueWith) {

			Prometheus.AppIsLoading = true;

			var httpHelper = new HttpHelper();

			var getparams = new Dictionary<string, string>()
				{
					{"code", customerCode},
				};

			httpHelper.Get<HttpResponse>("api_qrcode_accesso.php", getparams, null, true);

			httpHelper.OnResult += (sender, e) =>
			{
				var result = e as HttpHelperEventArgs<HttpResponse>;

				var response = result.response;

				Prometheus.AppIsLoading = false;

				// A refused code also goes to continueWith, which shows the error and scans again.
				if (response.Success == 1)
				{
					continueWith?.Invoke(response);
				}
				else
				{
					continueWith?.Invoke(response);
				}
			};

			httpHelper.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Opens a modal QR scanner. An accepted code closes it, sets authorized and handles the
		/// same response again so it passes the reserved check. A refused code shows the server
		/// error and resumes scanning. The close button leaves the page, going back to root or
		/// popping depending on IsRootPage.
		/// </summary>
		public async void AccessoRiservato(DynamicPageHttpResponce response, bool fromCache)
		{
			var overlay = new QrCodeOverlay("Inquadra il QR Code che ti è stato fornito");
			var scanPage = new QRScannerPage(overlay)
			{
				BackgroundColor = Color.Black
			};

			scanPage.OnScanResult += (result) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					LoadAccessoQrCode(result.Text, async (obj) =>
					{
						if (obj.Success == 1)
						{
							// Scanning stops before the modal closes so no second code is sent.
							scanPage.IsScanning = false;

							Device.BeginInvokeOnMainThread(() =>
							{
								ControllerPage.ResetCustomControllerPage();
								ControllerPage.CloseModalPage();
							});

							authorized = true;

							HandleResponse(response, fromCache); 
						}
						else
						{
							await Prometheus.DisplayError(obj.Error);

							scanPage.IsScanning = true;
						}
					});
				});
			};

			scanPage.IsScanning = true;

			// Stops the overlay's progression once the scanner is no longer visible.
			scanPage.Disappearing += (object sender, EventArgs e) =>
			{
				overlay.AbortProgression = true;
			};

			scanPage.Title = "Accesso Riservato";

			scanPage.isModal = true;
			scanPage.OnModalClosed += (object sender1, EventArgs e1) =>
			{
			};

			var navPage = new Valsaria.UI.Pages.NavigationPage(scanPage)
			{
				BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0],
				BarTextColor = global::Prometheus.Core.Configs.TextColors[0]
			};

			navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ControllerPage.ResetCustomControllerPage();
						ControllerPage.CloseModalPage();

						if (IsRootPage)
						{
							ControllerPage.ReturnToRootPage(false, false);
						}
						else
						{
							ControllerPage.PopBack(true);
						}
					});
				}, ToolbarItemOrder.Default, 0));


			await ControllerPage.OpenModalPageAsync(navPage);

			// Registered after opening; both close paths reset it before closing the modal.
			ControllerPage.SetCustomControllerPage(navPage);
		}
        /// <summary>
        /// The parameter hides the IsRootPage property and decides where the close button returns.
        /// The first form of a successful response is shown modally, and any exception inside the
        /// result handler is swallowed.
        /// </summary>
        public void LoadQuestionario(string formId, bool IsRootPage = false)
        {
			var httpHelper = new HttpHelper();

			var getparams = new Dictionary<string, string>()
				{
					{"id_questionario", formId},
					{"action", "get"},
				};

			httpHelper.Get<FormsHttpResponse>("api_attivita_questionario.php", getparams, null, true);

			httpHelper.OnResult += (sender, e) =>
			{
                try
                {
					var result = e as HttpHelperEventArgs<FormsHttpResponse>;

					var response = result.response;

					if (response.Success == 1 && response.Forms != null && response.Forms.Count > 0)
					{
						var form = response.Forms[0];

						var formDetail = new QuestionarioDetail(form, this, IsRootPage);

						var formPage = formDetail.GetThemedPage();

                        formPage.Title = form.titolo;

                        var navPage = new Valsaria.UI.Pages.NavigationPage(formPage)
						{
							BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0],
							BarTextColor = global::Prometheus.Core.Configs.TextColors[0]
						};

						navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								ControllerPage.ResetCustomControllerPage();
								ControllerPage.CloseModalPage();

								if (IsRootPage)
								{
									ControllerPage.ReturnToRootPage(false, false);
								}
								else
								{
									ControllerPage.PopBack(true);
								}
							});
						}, ToolbarItemOrder.Default, 0));


						ControllerPage.OpenModalPageAsync(navPage);

						ControllerPage.SetCustomControllerPage(navPage);
					}
					else
					{
						Prometheus.DisplayUnknownError();
					}
				}
                catch { }
			};

			httpHelper.OnError += (sender, e) =>
			{
				Prometheus.DisplayUnknownError(e);
			};
		}

        /// <summary>
        /// Branches are checked in order: redirect, reserved and not yet authorized, questionnaire,
        /// then blocks. Only the blocks branch advances _section and fills blocks, so the others
        /// neither change nor cache anything.
        /// </summary>
        public async void HandleResponse(DynamicPageHttpResponce response, bool fromCache)
        {
			List<DynamicPageViewModel> blocks=null;

			if (response.Success == 1)
			{
                if (string.IsNullOrWhiteSpace(response.id_profilo) == false) {
                    this.idProfilo = response.id_profilo;
                }

                if (string.IsNullOrWhiteSpace(response.redirect_url) == false)
                {
                    ((Prometheus)Xamarin.Forms.Application.Current).HandleOpenUrl(response.redirect_url, false, false);
				}
				else if(response.riservata == "1" && !authorized)
					AccessoRiservato(response, fromCache);
				
                else if (response.id_questionario != "0" && this.idProfilo == null) {
                    this.LoadQuestionario(response.id_questionario, this.IsRootPage);
                }
                else
                {

					// Incremented before caching, so the first section of a load leaves _section
					// at 1, which the cache step below relies on.
					this._section++;

					// LoadingOver from the server stops further load-more requests.
					this.page.CanLoadMore = !response.LoadingOver;

					blocks = response.blocks;

                    if (!logged_event)
                    {
                        logged_event = true;
						Prometheus.TrackEvent(Page + " Titolo: \"" + response.pageTitle + "\"");
						Prometheus.FacebookTrackEvent(FBAppEventName.ViewedContent, new System.Collections.Generic.Dictionary<string, object> {
							{ "content_name", response.pageTitle },
							{ "content_id", ElementId },
							{ "content_type", Page },
						});
					}
					

					this.page.SetTitle(response.pageTitle);

					this.page.HideCourtesyMessage();

					this.page.SetBackgroundColor(response.PageBackgroundColor);
				}
				
			}
			else
			{
				// An invalid token triggers an alert, a logout and a reload from section 0.
				if (response.Error == "invalid_token" && _errorCount < 3)
				{
					Prometheus.DisplayAlert(Strings.Get("Warning"), Strings.Get("InvalidTokenMessage"), "Ok", AlertKind.Generic);

					Prometheus.LogOut();

					this.Refresh();

					return;
				}
				else if (response.ErrorCode == "403")
				{
					this.page.SetTitle(response.pageTitle);

					// A 403 prompts for login; logging in reloads the page, while cancelling
					// leaves it.
					GenericHelpers.CheckLogin(() =>
					{
						Refresh();

					}, true, () =>
					{
                        if (IsRootPage)
						{
							ControllerPage.ReturnToRootPage(false, false);
						}
						else
						{
							ControllerPage.PopBack(true);
						}
					}, "Per visualizzare questa pagina devi essere registrato");


					
				}
				else if (response.ErrorCode == "404")
				{
					this.page.SetTitle(response.pageTitle);
				}
				else
				{
					this.page.SetTitle(Strings.Get("Ops") + "...");
				}

				// Every error except 404 forces the toolbar to stay visible.
				var forceShowToolbar = response.ErrorCode != "404";

				this.page.ShowCourtesyMessage(response.Error, "image_404.png", forceShowToolbar);
			}

            Prometheus.AppIsLoading = false;

			if (blocks != null && blocks.Count > 0)
            {
                this.page.AddCells(blocks);

                // Cached responses are not saved again. A fresh section 1 starts a new list so
                // older sections are dropped, and later sections are appended, e.g. sections 1 and
                // 2 give a two-entry list.
                if (!fromCache)
                {
                    var cachedDatasource = this._cachedDatasource ?? new List<DynamicPageHttpResponce>();

                    if (_section == 1)
                    {
                        cachedDatasource = new List<DynamicPageHttpResponce>();
                    }

                    cachedDatasource.Add(response);

                    this._cachedDatasource = cachedDatasource;
                }
			}
			else
				if (_section == 1)
			{
                _section = 0;
				this.page.ShowCourtesyMessage();
			}

           

			// Releases the request flag and then replays a refresh queued during the request.
			waiting_for_resonse = false;

			if (refresh_requested)
			{
				refresh_requested = false;

				this.Refresh();
			}
		}

		/// <summary>
		/// Returns null when nothing is cached or the index lies past the stored sections; commands
		/// are reset before the stored response is reused.
		/// </summary>
		public DynamicPageHttpResponce GetCachedResponse(int section)
        {
            if (_cachedDatasource == null || section >= _cachedDatasource.Count)
                return null;

            var obj =  _cachedDatasource[section];

            obj.ResetCommands();

            return obj;
		}

        public void SetProfilo(string id_profilo)
        {
            this.idProfilo = id_profilo;
        }

        /// <summary>
        /// Clears the cells and restarts from section 0 with load-more enabled, or queues the
        /// refresh if a request is pending.
        /// </summary>
        public void Refresh()
        {
            _loaded = true;

            if (!waiting_for_resonse)
            {

                page.ResetCells();

                _section = 0;
                this.page.CanLoadMore = true;

                LoadPage();
            }
            else
            {
                refresh_requested = true;
            }
        }
    }
}
