/*
 * Opens single content items (forms, communications, showcases, products, surveys, customers) by
 * calling server endpoints and pushing the returned data as themed pages. It also routes
 * URL-scheme actions, handles logout after an invalid token, starts location updates and runs a
 * popup queue. The endpoint loaders share one pattern: find the page on screen, turn its spinner
 * on, start an HttpHelper request, and in the OnResult and OnError handlers turn the spinner off
 * and either push a page or show an error. Product, category, news, section and page loaders only
 * build a "/dynamicpage/..." path and hand it to HandleOpenUrl. Popups go into RegisteredPopups
 * and are shown by a 2-second timer in priority order; banned UUIDs are read from UserPreferences
 * on each check.
 */
using System;

using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core.HttpResponses;
using Prometheus.Activity;
using Prometheus.Product;
using System.IO.Compression;
using System.Linq;

using StringResources = Prometheus.Resources.Strings;
using Prometheus.UtilityPages;
using Prometheus.Admin.Customers;
using Prometheus.User;
using Prometheus.UI;
using Prometheus.UI.Widgets;
using Prometheus.Navigation;

namespace Prometheus
{
    public partial class Prometheus : Xamarin.Forms.Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
    {
        /// <summary>
        /// Requests one form from api_attivita_forms.php with action "get" and opens the first
        /// returned form as a FormDetail page. The page and id arguments travel to FormDetail
        /// unchanged. When overrideRootPage is false the page is pushed onto the stack; when true
        /// it replaces the root. from_id_form_iscritto is always put in the query dictionary and
        /// also copied onto the FormDetail, even when it is null.
        /// </summary>
        public static void LoadSingleForm(string formId, string id_form_iscritto, bool overrideRootPage = false, string pageType = null, string pageIdelemento = null, string from_id_form_iscritto = null)
        {
            // The page is captured once, before the request, so both handlers clear the spinner on
            // that same page even if the user has moved on since.
            var PageOnScreen = GetPageOnScreen();
            if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = true;

            var http = new HttpHelper();
            var dict = new Dictionary<string, string>() {
                { "id_form", formId },
                { "id_form_iscritto", id_form_iscritto },
                { "from_id_form_iscritto", from_id_form_iscritto },
                { "action", "get" }
            };
            http.Get<FormsHttpResponse>("api_attivita_forms.php", dict);
            http.OnResult += (sender, e) =>
            {
                try
                {
                    var response = ((HttpHelperEventArgs<FormsHttpResponse>)e).response;
                    if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                    // A reply counts as usable only if Success is 1 and the Forms list holds at
                    // least one entry. Only the first form is opened, and any other reply shows
                    // the generic error with no exception.
                    if (response.Success == 1 && response.Forms != null && response.Forms.Count > 0)
                    {
                        var form = response.Forms[0];
                        var detail = new FormDetail(form, pageType, pageIdelemento);
                        detail.from_id_form_iscritto = from_id_form_iscritto;
                        // The page title is set from the form's titolo after theming, so it
                        // replaces whatever title the themed page carried.
                        Page newPage = (Page)detail.GetThemedPage();
                        newPage.Title = form.titolo;
                        if (!overrideRootPage)
                            ControllerPage.PushNewPage(newPage);
                        else
                            ControllerPage.PushNewRootPage(newPage);
                    }
                    else
                    {
                        DisplayUnknownError(null);
                    }
                }
                catch
                {
                    // Any exception while handling the reply, such as a failed cast of the event
                    // args, ends up here. The spinner is cleared and no message is shown.
                    if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                }
            };
            http.OnError += (sender, e) => {
                if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Fetches one communication from api_comunicazioni.php and pushes it as a
        /// CommunicationPage, never replacing the root. Each optional token is sent only when it is
        /// not null or whitespace, so the request never carries empty push_token, id_pagamento or
        /// url_scheme_token keys.
        /// </summary>
        public static void LoadSingleCommunication(string communicationId, string pushToken = null, string id_pagamento = null, string urlSchemeToken = null)
        {
            var PageOnScreen = GetPageOnScreen();
            if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = true;

            var http = new HttpHelper();
            var dict = new Dictionary<string, string>() {
                { "id_comunicazione", communicationId }
            };
            if (!string.IsNullOrWhiteSpace(id_pagamento))
            {
                dict["id_pagamento"] = id_pagamento;
            }
            if (!string.IsNullOrWhiteSpace(pushToken))
            {
                dict["push_token"] = pushToken;
            }
            if (!string.IsNullOrWhiteSpace(urlSchemeToken))
            {
                dict["url_scheme_token"] = urlSchemeToken;
            }
            http.Get<CommunicationHttpResponse>("api_comunicazioni.php", dict);
            http.OnResult += (sender, e) =>
            {
                try
                {
                    var response = ((HttpHelperEventArgs<CommunicationHttpResponse>)e).response;
                    if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                    if (response.Success == 1 && response.comunicazioni != null && response.comunicazioni.Count > 0)
                    {
                        Page newPage = (Page)new CommunicationPage(response.comunicazioni[0]).GetThemedPage();
                        ControllerPage.PushNewPage(newPage);
                        // The badge is refreshed only after a communication page has been pushed.
                        // Failed or empty replies leave it as it was.
                        NotificationManager.UpdateBadge();
                    }
                    else
                    {
                        DisplayUnknownError(null);
                    }
                }
                catch
                {
                    if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                }
            };
            http.OnError += (sender, e) => {
                if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Loads an activity profile with the HomePageElementConverter and opens it as a
        /// ShowcasePage. On Android the page replaces the root; on every other platform it is
        /// pushed. Unlike the form and communication loaders, this handler has no try/catch, so an
        /// exception thrown while handling the reply is not caught here.
        /// </summary>
        public static void LoadShowCasePage(string activityId)
        {
            var PageOnScreen = GetPageOnScreen();
            if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = true;

            var http = new HttpHelper();

            http.Get<ActivityHttpResponse>("api_activity_profile.php", new Dictionary<string, string>() { { "activity_id", activityId } }, new global::Prometheus.Core.HttpResponses.Converters.HomePageElementConverter());
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<ActivityHttpResponse>)e).response;
                if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                if (response.Success == 1)
                {
                    if (response.Activity != null)
                    {
                        Page newPage = (Page)new ShowcasePage(response.Activity).GetThemedPage();
                        if (Xamarin.Forms.Device.RuntimePlatform != "Android")
                        {
                            global::Prometheus.Navigation.ControllerPage.PushNewPage(newPage);
                        }
                        else
                        {
                            global::Prometheus.Navigation.ControllerPage.PushNewRootPage(newPage);
                        }
                    }
                    // Configs.Blocchi is overwritten on every successful reply, even when no
                    // Activity came back and no page was opened.
                    Configs.Blocchi = response.blocchi;
                }
                else
                {
                    DisplayUnknownError(null);
                }
            };
            http.OnError += (sender, e) => {
                if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// These five loaders build a route and let HandleOpenUrl resolve it. For example, prodId
        /// "42" gives "/dynamicpage/prodotto/42". Each one relies on Application.Current being a
        /// Prometheus instance.
        /// </summary>
        public static void LoadSingleProduct(string prodId)
        {
            string url = "/dynamicpage/prodotto/" + prodId;
            (Xamarin.Forms.Application.Current as Prometheus).HandleOpenUrl(url);
        }

        public static void LoadSingleCategory(string catId)
        {
            string url = "/dynamicpage/categoria/" + catId;
            (Xamarin.Forms.Application.Current as Prometheus).HandleOpenUrl(url);
        }

        public static void LoadSingleNews(string newsId)
        {
            string url = "/dynamicpage/news_articolo/" + newsId;
            (Xamarin.Forms.Application.Current as Prometheus).HandleOpenUrl(url);
        }

        public static void LoadSingleSection(string sectionId)
        {
            string url = "/dynamicpage/sezione/" + sectionId;
            (Xamarin.Forms.Application.Current as Prometheus).HandleOpenUrl(url);
        }

        public static void LoadSinglePage(string pageId)
        {
            string url = "/dynamicpage/pagina/" + pageId;
            (Xamarin.Forms.Application.Current as Prometheus).HandleOpenUrl(url);
        }

        /// <summary>
        /// Fetches one product from api_products_v2.php and hands the reply to continueWith; no
        /// page is pushed here. The busy state goes through FirstResponderIsLoading rather than a
        /// page spinner. On a success reply it is cleared only after continueWith returns, and a
        /// failed reply shows the server's formatted error message.
        /// </summary>
        public void LoadSingleProductEntity(string prodId, Action<ProductHttpResponse> continueWith = null)
        {
            FirstResponderIsLoading = true;

            var http = new HttpHelper();
            http.Get<ProductHttpResponse>("api_products_v2.php", new Dictionary<string, string> { { "product_id", prodId } }, new global::Prometheus.Core.HttpResponses.Converters.ElementConverter());
            http.OnResult += (s, ev) =>
            {
                var args = (HttpHelperEventArgs<ProductHttpResponse>)ev;
                var response = args.response;

                if (response.Success == 1)
                {
                    continueWith?.Invoke(response);
                }
                else
                {
                    DisplayAlert($"{Valsaria.Resources.Strings.Get("Error", null)}!", response.GetFormattedErrorMessage(), "OK", AlertKind.Error);
                }

                FirstResponderIsLoading = false;
            };
            http.OnError += (sender, e) => {
                FirstResponderIsLoading = false;
                DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Looks up a customer by code. The "get_customer" action travels in the query string and
        /// the code travels in the POST body. AppIsLoading is cleared before continueWith runs, and
        /// a failed reply shows response.Error through DisplayError.
        /// </summary>
        public static void CustomerLoadCustomerByCustomerCode(string customerCode, Action<ClientiHttpResponse> continueWith)
        {
            AppIsLoading = true;

            var http = new HttpHelper();
            var dictGet = new Dictionary<string, string> { { "action", "get_customer" } };
            var dictPost = new Dictionary<string, string> { { "customer_code", customerCode } };
            http.Post<ClientiHttpResponse>("api_user_credit_transfer.php", dictGet, dictPost, null);
            http.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<ClientiHttpResponse>)e).response;

                AppIsLoading = false;

                if (response.Success == 1)
                {
                    continueWith?.Invoke(response);
                }
                else
                {
                    DisplayError(response.Error);
                }
            };
            http.OnError += (sender, e) => {
                AppIsLoading = false;
                DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Opens a dynamic page by id through HandleOpenUrl, passing false as its second argument.
        /// It returns true whatever HandleOpenUrl does, so the result says nothing about whether
        /// the page exists.
        /// </summary>
        public static bool SearchAndPushPage(string idPage, bool overrideRootPage = false)
        {
            string url = "/dynamicpage/pagina/" + idPage;
            (Xamarin.Forms.Application.Current as Prometheus).HandleOpenUrl(url, false, overrideRootPage);
            return true;
        }

        /// <summary>
        /// Returns the text after the last "/". For example, "/a/b/xyz" gives "xyz", and "/a/b/"
        /// gives an empty string because of the trailing slash. Split returns at least one element
        /// for any non-null string, so the null return is reached only through the length check
        /// failing.
        /// </summary>
        private string ExtractToken(string url)
        {
            var parts = url.Split(new string[] { "/" }, StringSplitOptions.None);
            if (parts.Length > 0)
            {
                string token = parts[parts.Length-1];
                return token.Replace("/", "");
            }
            return null;
        }

        /// <summary>
        /// Fetches one survey from api_sondaggi.php and opens the first result as a
        /// SurveyDetailPage, either pushed or as the new root depending on overrideRootPage. The
        /// method is declared async but contains no await. codiceInvio is sent as push_token and
        /// codiceInvioUrlScheme as url_scheme_token, each only when not blank.
        /// </summary>
        public static async void LoadSurvey(string surveyId, string codiceInvio, string codiceInvioUrlScheme = null, bool overrideRootPage = false)
        {
            var PageOnScreen = GetPageOnScreen();
            if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = true;

            var http = new HttpHelper();
            var dict = new Dictionary<string, string>() {
                { "action", "get_survey" },
                { "id_sondaggio", surveyId }
            };
            if (!string.IsNullOrWhiteSpace(codiceInvio))
            {
                dict.Add("push_token", codiceInvio);
            }
            if (!string.IsNullOrWhiteSpace(codiceInvioUrlScheme))
            {
                dict.Add("url_scheme_token", codiceInvioUrlScheme);
            }
            http.Get<SurveyHttpResponse>("api_sondaggi.php", dict);
            http.OnResult += (sender, e) =>
            {
                try
                {
                    // The badge is refreshed before the reply is checked, so it also runs when the
                    // reply is a failure.
                    NotificationManager.UpdateBadge();
                    var response = ((HttpHelperEventArgs<SurveyHttpResponse>)e).response;

                    if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                    if (response.Success == 1 && response.sondaggi != null && response.sondaggi.Count > 0)
                    {
                        var newPage = (Page)(new SurveyDetailPage(response.sondaggi[0]).GetThemedPage());
                        if (!overrideRootPage)
                            ControllerPage.PushNewPage(newPage);
                        else
                            ControllerPage.PushNewRootPage(newPage);
                    }
                    else
                    {
                        DisplayUnknownError(null);
                    }
                }
                catch 
                {
                    if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                }
            };
            http.OnError += (sender, e) => { 
                if (PageOnScreen is LoadingPage) ((LoadingPage)PageOnScreen).IsLoading = false;
                DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Routes an app URL-scheme call using only queryParams; scheme, host and pathSegments are
        /// not read. Without an "action" key the app returns to its root page. A required key that
        /// is missing, such as "id" or "id_prenotazione", throws KeyNotFoundException, and the
        /// catch at the end also returns to root.
        /// </summary>
        public void HandleUrlScheme(string scheme, string host, List<string> pathSegments, Dictionary<string, string> queryParams)
        {
            try
            {
                if (queryParams == null || queryParams.Count == 0 || !queryParams.ContainsKey("action"))
                {
                    ControllerPage.ReturnToRootPage(false, false);
                    return;
                }

                string action = queryParams["action"];

                switch (action)
                {
                    case "payment_completed":
                        {
                            string id_prenotazione = queryParams["id_prenotazione"];

                            // Both the payment and the single-order actions open the order detail
                            // as the new root, so Back does not lead to the page that was showing
                            // before.
                            OrderDetailPage prenotazione_view = new OrderDetailPage(null, id_prenotazione);
                            ControllerPage.PushNewRootPage(prenotazione_view.GetThemedPage());
                        }
                        break;

                    case "get_orders":
                        {
                            NewOrderPage prenotazioni_view = new NewOrderPage(false, false, null);
                            ControllerPage.PushNewRootPage(prenotazioni_view.GetThemedPage());
                        }
                        break;

                    case "get_order":
                        {
                            string id_prenotazione = queryParams["id"];

                            OrderDetailPage prenotazione_view = new OrderDetailPage(null, id_prenotazione);
                            ControllerPage.PushNewRootPage(prenotazione_view.GetThemedPage());
                        }
                        break;

                    default:
                        {
                            // On every platform other than iOS, the new page replaces the root page.
                            bool overrideRootPage = !(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS);
                            // Builds a path from the parameters in a fixed order: action, id, then
                            // type and id_elemento when present. A "qty" key adds the literal
                            // segment "qty" and not its value. For example, action "news", id "7",
                            // type "x" and qty "3" give "/news/7/x/qty".
                            var url = "/" + action + "/" + queryParams["id"];
                            if (queryParams.ContainsKey("type"))
                                url = url + "/" + queryParams["type"];
                            if (queryParams.ContainsKey("id_elemento"))
                                url = url + "/" + queryParams["id_elemento"];
                            if (queryParams.ContainsKey("qty"))
                                url = url + "/qty";
                            HandleOpenUrl(url, false, overrideRootPage);
                        }
                        break;
                }
            }
            catch (Exception)
            {
                ControllerPage.ReturnToRootPage(false, false);
            }
        }

        /// <summary>
        /// Does nothing unless _startLocationService is set on the running app. Otherwise it gets
        /// the platform IMyLocation service and, if one is registered, subscribes a handler that
        /// writes each reported position into Configs.Lat and Configs.Lng. ObtainMyLocation is
        /// called only after that subscription, so the handler is already attached when a fix is
        /// reported.
        /// </summary>
        public static void StartLocationService()
        {
            if (!(Current as Prometheus)._startLocationService)
            {
                return;
            }

            _currentInstance._loc = DependencyService.Get<IMyLocation>();

            if (_currentInstance._loc != null)
            {
                _currentInstance._loc.locationObtained += (object sender, ILocationEventArgs e) =>
                {
                    Configs.Lat = e.lat;
                    Configs.Lng = e.lng;
                };
                _currentInstance._loc.ObtainMyLocation();
            }
        }

        /// <summary>
        /// Finds the page the user is looking at. For a MasterDetailPage it takes the Detail's
        /// NavigationPage top page, for a NavigationPage its top page, and otherwise CurrentPage
        /// itself. If the result is a LoadingPage, its Delegate.Page is returned instead. Any cast
        /// failure, such as a Detail that is not a NavigationPage, returns null, which every
        /// caller's "is" check treats as no page.
        /// </summary>
        public static Page GetPageOnScreen()
        {
            try
            {
                Page pageOnScreen;
                if (CurrentPage is MasterDetailPage)
                {
                    pageOnScreen = ((Xamarin.Forms.NavigationPage)((FlyoutPage)((MasterDetailPage)CurrentPage)).Detail).CurrentPage;
                }
                else if (CurrentPage is Xamarin.Forms.NavigationPage)
                {
                    pageOnScreen = ((Xamarin.Forms.NavigationPage)CurrentPage).CurrentPage;
                }
                else if (CurrentPage != null)
                { 
                    pageOnScreen = CurrentPage;
                }
                else
                {
                    pageOnScreen = null;
                }
                if (pageOnScreen is LoadingPage)
                {
                    return ((LoadingPage)pageOnScreen).Delegate.Page;
                }else
                    return pageOnScreen;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs on the main thread. If a logout is already in progress or no user is logged in, it
        /// logs out straight away with no alert. Otherwise it sets logoutRequested, awaits the
        /// invalid-token alert and then logs out. While the first alert is open, further calls skip
        /// the alert, so repeated invalid-token replies show only one dialog. An exception leaves
        /// logoutRequested set to true.
        /// </summary>
        private void _logout()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(logoutRequested || !Configs.IsUserLogged)
                {
                    await AccountDetailPage.logout();
                    return;
                }

                try
                {
                    logoutRequested = true;
                    await DisplayAlert(StringResources.Get("Attention"),
                                             Valsaria.Resources.Strings.Get("InvalidTokenMessage", null),
                                             "Ok", AlertKind.Generic);
                                             

                    await AccountDetailPage.logout();
                    logoutRequested = false;
                
                }
                catch (Exception)
                {
                }
                


            });
        }

        /// <summary>
        /// Instance entry point for ILogoutManager. The static LogOut below forwards to it on the
        /// current app.
        /// </summary>
        public void Logout()
        {
            _logout();
        }

        public static void LogOut()
        {
            (Current as Prometheus).Logout();
        }

        /// <summary>
        /// Rebuilds the menu first and then reapplies the navigation bar color.
        /// </summary>
        public void RefreshData()
        {
            RefreshMenu();
            ControllerPage.RefreshNavBarColor();
        }

        /// <summary>
        /// Holds the MainPage that was replaced while a blocking popup is shown. The popup's
        /// OnDismiss handler puts it back.
        /// </summary>
        private Xamarin.Forms.Page SavedCurrentPage { get; set; }

        public List<IPopup> RegisteredPopups { get; set; }
        /// <summary>
        /// Holds the UUIDs of queued popups so the same UUID is not queued twice. Popups without a
        /// UUID are in RegisteredPopups only.
        /// </summary>
        public List<string> RegisteredPopupsWhithUUID { get; set; }

        /// <summary>
        /// This is the callback of the popup timer; returning true keeps Xamarin's timer ticking
        /// and false stops it. With an empty queue it sets isTimerRunning to false, so the next
        /// RegisterPopup starts a new timer. If every queued popup was banned,
        /// RemoveHighPriorityPopup returns null and the timer stops. A popup that ShowPopup reports
        /// as not shown is queued again.
        /// </summary>
        private bool HandlePopupShowcCallback()
        {
            if (RegisteredPopups != null && RegisteredPopups.Count > 0)
            {
                isTimerRunning = true;
                var popup = RemoveHighPriorityPopup();
                if (popup == null)
                    return false;
                if (!ShowPopup(popup))
                {
                    RegisterPopup(popup);
                }
            }
            else
            {
                isTimerRunning = false;
            }
            return isTimerRunning;
        }

        /// <summary>
        /// Queues a popup in one of three cases. A popup with a UUID that is not already queued and
        /// not banned goes into both lists. A popup without a UUID is always added, so duplicates
        /// are possible. Anything else is dropped. Both lists are created on first use.
        /// </summary>
        public void RegisterPopup(IPopup popupToRegister)
        {
            if (RegisteredPopups == null)
                RegisteredPopups = new List<IPopup>();

            if (RegisteredPopupsWhithUUID == null)
                RegisteredPopupsWhithUUID = new List<string>();

            if (!String.IsNullOrEmpty(popupToRegister.UUID) && !RegisteredPopupsWhithUUID.Contains(popupToRegister.UUID) && !IsPopupBanned(popupToRegister.UUID))
            {
                RegisteredPopups.Add(popupToRegister);
                RegisteredPopupsWhithUUID.Add(popupToRegister.UUID);
            }else if (String.IsNullOrEmpty(popupToRegister.UUID))
            {
                RegisteredPopups.Add(popupToRegister);
            }else
            {
                //Popup alredy registered don't need to register
                return;
            }

            

            if (!isTimerRunning)
            {
                // Fires every 2 seconds. While a Forms alert is on screen it returns true without
                // showing anything, so popups wait until the alert closes.
                Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 2), () =>
                {
                    if (!IsDisplayingFormsAlert)
                        return HandlePopupShowcCallback();
                    else
                        return true;
                });
                isTimerRunning = true;
            }

        }

        /// <summary>
        /// Picks the highest-priority popup that is not banned and removes it from the queue.
        /// RegisteredPopups must not be null, because foreach over null throws. Banned popups are
        /// collected first and removed after the loop, since changing a List during foreach throws.
        /// The strict "&lt;" keeps the earliest popup on ties: priorities [3, 5, 5] pick the first
        /// 5. Returns null when the queue is empty or every popup was banned.
        /// </summary>
        public IPopup RemoveHighPriorityPopup()
        {
            IPopup curPopup = null;
            var bannedPopups = new List<IPopup>();
            foreach (var p in RegisteredPopups)
            {
                if (IsPopupBanned(p.UUID))
                {
                    bannedPopups.Add(p);
                    continue;
                }
                if (curPopup == null)
                {
                    curPopup = p;
                }
                else
                {
                    if (curPopup.Priority < p.Priority)
                        curPopup = p;
                }
            }

            foreach (var b in bannedPopups)
            {
                RegisteredPopups.Remove(b);
            }

            if(curPopup != null)
            {
                //Popup has been showed remove from register
                if (!String.IsNullOrEmpty(curPopup.UUID) && RegisteredPopupsWhithUUID.Contains(curPopup.UUID))
                    RegisteredPopupsWhithUUID.Remove(curPopup.UUID);

                RegisteredPopups.Remove(curPopup);
                return curPopup;
            }
            
            return null;
        }

        /// <summary>
        /// A non-blocking popup is handed to CurrentPage, which must implement IPopupManager. A
        /// blocking popup saves the current page and replaces MainPage with an empty LoadingPage
        /// inside a NavigationPage styled with the first main and text colors. The popup is shown
        /// from that page's DidAppear, and dismissing it restores the saved page. The method always
        /// clears FirstResponderIsLoading and returns true.
        /// </summary>
        public bool ShowPopup(IPopup popupToShow)
        {

            if (popupToShow.isBlocking == false)
            {
                (CurrentPage as IPopupManager).ShowPopup(popupToShow);
            }
            else
            {
                SavedCurrentPage = CurrentPage;

                popupToShow.OnDismiss += (sender, e) => {
                    this.MainPage = SavedCurrentPage;
                };
                var myPage = new LoadingPage()
                {
                    IsLoading = false
                };
                myPage.DidAppear += (sender, e) =>
                {
                    ((IPopupManager)sender).ShowPopup(popupToShow);
                };
                this.MainPage = new Valsaria.UI.Pages.NavigationPage(myPage)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                };
            }
            FirstResponderIsLoading = false;
            return true;
        }

        /// <summary>
        /// On a background task, checks every 100 ms until the current IPopupManager page is no
        /// longer showing a popup, then shows this one. If CurrentPage is not an IPopupManager,
        /// nothing is shown.
        /// </summary>
        private void AwaitPopup(IPopup popupToShow)
        {
            Task.Run(async () =>
            {
                if (CurrentPage is IPopupManager)
                {
                    while ((CurrentPage as IPopupManager).isShowingPopup)
                        await Task.Delay(100);
                    ShowPopup(popupToShow);
                }
            });
        }

        /// <summary>
        /// Records a UUID as banned in the dictionary stored under "_banned_popup_dictionary",
        /// which IsPopupBanned reads, with the title as its value. Banning the same UUID again only
        /// overwrites the title, and an empty UUID is ignored.
        /// </summary>
        public static void BanPopup(string UnivoqueUUID, string title)
        {
            if(String.IsNullOrEmpty(UnivoqueUUID))
            {
                return;
            }
            
            var banDictio  = UserPreferences.JsonGet<Dictionary<string, string>>("_banned_popup_dictionary", new Dictionary<string, string>());
            banDictio[UnivoqueUUID] = title;
            UserPreferences.JsonSave("_banned_popup_dictionary", banDictio);
            
        }

        /// <summary>
        /// An empty or null UUID is never banned, so popups without a UUID can never be filtered
        /// out. Each call reads the stored dictionary again.
        /// </summary>
        public static bool IsPopupBanned(string UnivoqueUUID)
        {

            if (String.IsNullOrEmpty(UnivoqueUUID))
                return false;

            var banDictio = UserPreferences.JsonGet<Dictionary<string, string>>("_banned_popup_dictionary", new Dictionary<string, string>());

            return banDictio.ContainsKey(UnivoqueUUID);
        }

        /// <summary>
        /// Only a ContentPage on screen is changed: its Content is replaced with the content of a
        /// themed MissingConnectionPage. Other page types, or no page, are left alone.
        /// </summary>
        public void ShowCourtesyPage()
        {
            var PageOnScreen = GetPageOnScreen();
            if (PageOnScreen is ContentPage)
            {
                var courtesy = new MissingConnectionPage().GetThemedPage();
                ((ContentPage)PageOnScreen).Content = ((ContentPage)courtesy).Content;
                return;
            }
        }

        /// <summary>
        /// Builds a centered message view that fills its space, with 30 units of padding above and
        /// below and 30 units of margin on each side of the label. A faded refresh button is added
        /// only when refresh is given, and tapping it calls that action.
        /// </summary>
        public static StackLayout GetCourtesyView(string message, Action refresh = null)
        {
            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 30)
            };
            var content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 13
            };
            var label = new PLabelItalic
            {
                Text = message,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(30,0),
                FontSize = 20,
                TextColor = Color.Silver
            };

            content.Children.Add(label);

            if (refresh != null)
            {
                var button = new Button()
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Image = "refresh.png",
                    Opacity = 0.6,
                    BackgroundColor = Color.Transparent,
                };
                button.Clicked += (sender, e) => refresh();
                content.Children.Add(button);
            }

            layout.Children.Add(content);

            return layout;
        }
    }
}
