/*
 * Keeps one shared navigation controller in the static field _controllerPage and routes every
 * static navigation call to it, including pushes, pops, modal open and close, root replacement,
 * popups and alerts. GetThemedPage builds the root FirstTheme.Navigation.ControllerPage from
 * Configs, stores it in _controllerPage, and starts the missing-fields check. After its HTTP
 * reply, that check chains into the popup check. Each Open...Modal helper opens a NavigationPage
 * as a modal and then makes it the current controller with SetCustomControllerPage, so later
 * static calls act inside that modal until its close button calls ResetCustomControllerPage. The
 * two static fields work as a one-level stack: _mainControllerPage holds the saved root only while
 * a custom controller is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.Popups;
using Prometheus.Product;
using Prometheus.User;
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using NewOrderPage = Prometheus.FirstTheme.Product.NewOrderPage;
using OrderDetailPage = Prometheus.FirstTheme.Product.OrderDetailPage;
using NewCartPage = Prometheus.Product.NewCartPage;
using NewBookPage = Prometheus.Product.NewBookPage;

namespace Prometheus.Navigation
{
    /// <summary>
    /// Implements IThemedPage to build the root controller. Its instance members forward to the
    /// shared static controller, so every instance reads and writes the same _controllerPage.
    /// </summary>
    public class ControllerPage : IThemedPage
    {
        /// <summary>
        /// Target of every static navigation helper. It stays null until GetThemedPage or
        /// SetCustomControllerPage assigns it, so helpers that use it without a check, such as
        /// PopBack, RemovePageFromNavStack or the final push in PushNewPage, need one of those to
        /// have run first.
        /// </summary>
        private static INavigationController _controllerPage;
        /// <summary>
        /// Saved outer controller while a custom one is in place. A non-null value means a custom
        /// controller is active, and SetCustomControllerPage and ResetCustomControllerPage use this
        /// to decide whether to act.
        /// </summary>
        private static INavigationController _mainControllerPage;

        /// <summary>
        /// Handlers added here are attached to the built controller by GetThemedPage. The handler
        /// added in the constructor is always among them, because it is registered before
        /// GetThemedPage can run on the instance.
        /// </summary>
        public event EventHandler IsPresentedChanged;

        /// <summary>
        ///     Pagina dal quale si accede ad altre pagine e che tiene come riferimento
        ///     un navigationpage per spostarsi tra esse. Sezione modificabile
        /// </summary>
        public ControllerPage()
        {
            // Reads the static IsPresented, which reflects whatever controller is current. User
            // data is reloaded only when the menu has just become visible, not when it is hidden.
            IsPresentedChanged += (sender, e) =>
            {
                if (IsPresented)
                {
                    //Ricarica del menù quando si rende visibile
                    MenuPage.LoadUserData();
                }
            };

            CheckIfPushIsBroken();
        }

        static void CheckIfPushIsBroken()
        {
        }

        /// <summary>
        ///     Metodo Statico da richiamare in caso fosse necessario cambiare il ControllerPage.
        ///     Usato per impostare il token di gruppi e sessioni, una volta poi usciti da questa pagina
        ///     e tornati in quella madre è importante ricordarsi di resettarlo. Vedi ResetCustomControllerPage()
        /// </summary>
        public static void SetCustomControllerPage(INavigationController page)
        {
            // Only the first call takes effect. While a custom controller is active, a second call
            // is ignored, so the saved root is never overwritten by a modal and Reset restores the
            // root. Example: root R is current, modal A is set (main becomes R, current becomes
            // A), then modal B is set; current stays A and main stays R.
            if (_mainControllerPage == null)
            {
                _mainControllerPage = _controllerPage;
                _controllerPage = page;
            }
        }

        /// <summary>
        ///     Metodo Statico da richiamare in caso fosse stata impostata una ControllerPage custom.
        ///     Vedi SetCustomControllerPage()
        /// </summary>
        public static void ResetCustomControllerPage()
        {
            // When no custom controller is set, state is left unchanged, so an extra call or a
            // call without a prior Set does nothing.
            if (_mainControllerPage != null)
            {
                _controllerPage = _mainControllerPage;
                _mainControllerPage = null;
            }
        }

        public static void RefreshNavBarColor()
        {
            // Controllers that are not IControllerPage, or whose Detail is not a NavigationPage,
            // are left unchanged. Otherwise the bar gets the first entries of the configured
            // colour lists, the same entries every other bar in this class uses.
            if (_controllerPage is IControllerPage)
            {
                var controllerPage = (IControllerPage)_controllerPage;
                if (controllerPage.Detail is NavigationPage)
                {
                    ((NavigationPage)controllerPage.Detail).BarBackgroundColor =
                        Configs.MainColors[0];
                    ((NavigationPage)controllerPage.Detail).BarTextColor =
                        Configs.TextColors[0];
                }
            }
        }

        /// <summary>
        ///     richiama le chiamate ai moduli che devono essere backgroud each page
        /// </summary>
        private static async void _checkForMissingFields()
        {
            //appena dopo il caricamento asinc
            await Task.Delay(1);
            // The flag is checked again inside the reply handler, so a skip that is set while the
            // request is pending still suppresses the missing-fields page.
            if (Prometheus.SkipMissingFields)
            {
                return;
            }

            try
            {
                var httpHelper = new HttpHelper();
                // Sends the check action. The reply is handled only in the OnResult handler
                // attached below, so this method does not wait for the response.
                httpHelper.Get<MissingFieldsHttpResponse>("api_user_fields_v2.php",
                    new Dictionary<string, string> { { "action", "check" } }, null, true);
                httpHelper.OnResult += (sender, e) =>
                    {
                        // The event args are cast to the typed args for MissingFieldsHttpResponse,
                        // matching the type requested from Get above.
                        var response = ((HttpHelperEventArgs<MissingFieldsHttpResponse>)e).response;
                        if (response.Success == 1)
                        {
                            var missingFields = response.MissingFields;
                            // Missing fields take precedence over the QuataRel listing prompt.
                            // Every branch of this handler ends by calling _checkForPopupsToShow,
                            // so once a reply arrives the popup check follows whatever its
                            // outcome.
                            if (missingFields != null && missingFields.Count > 0 && !Prometheus.SkipMissingFields)
                            {
                                // controllo per i campi ask
                                var isRequired = response.IsRequired;
                                // A required set replaces the app's whole current page with a
                                // themed NavigationPage around MissingFieldsPage, with the
                                // previous Prometheus.CurrentPage passed in. An optional set is
                                // instead pushed onto the current navigation stack through
                                // PushNewPage.
                                if (isRequired)
                                {
                                    var page = Instantiator.GetThemedPage<MissingFieldsPage>(
                                        missingFields, Prometheus.CurrentPage,
                                        response.valori_condizionali_campi);
                                    Prometheus.CurrentPage = new Valsaria.UI.Pages.NavigationPage(page)
                                    {
                                        BarBackgroundColor = Configs.MainColors[0],
                                        BarTextColor = Configs.TextColors[0]
                                    };
                                }
                                else
                                {
                                    var popup = Instantiator.GetThemedPage<MissingFieldsPage>(
                                        missingFields, response.valori_condizionali_campi);
                                    PushNewPage(popup);
                                }

                                _checkForPopupsToShow();
                            }
                            else if (response.QuataRel == "1" && !string.IsNullOrEmpty(response.ha_immobili) &&
                                     response.ha_immobili == "0")
                            {
                                // Reached only when no fields are missing, QuataRel is "1" and
                                // ha_immobili is "0". The NuovoImmobile page is pushed onto the
                                // current stack, and popups are checked afterwards.
                                var page = new NuovoImmobile()
                                {
                                    Title = "Inserisci Immobile",
                                };

                                PushNewPage(page);
                                _checkForPopupsToShow();
                            }
                            else
                            {
                                _checkForPopupsToShow();
                            }
                        }
                        else
                        {
                            _checkForPopupsToShow();
                        }
                    };
            }
            catch (Exception exception)
            {
            }
        }


        /// <summary>
        ///     richiama le chiamate ai moduli che devono essere backgroud each page
        /// </summary>
        private static async void _checkForMissingImmobili()
        {
            //appena dopo il caricamento asinc
            await Task.Delay(1);
            try
            {
                var httpHelper = new HttpHelper();
                // Sends the same request as _checkForMissingFields but with the check_quatarel
                // action, and it is not gated by SkipMissingFields. Only the QuataRel listing case
                // is acted on.
                httpHelper.Get<MissingFieldsHttpResponse>("api_user_fields_v2.php",
                    new Dictionary<string, string> { { "action", "check_quatarel" } }, null, true);
                httpHelper.OnResult += (sender, e) =>
                    {
                        var response = ((HttpHelperEventArgs<MissingFieldsHttpResponse>)e).response;
                        if (response.Success == 1)
                        {
                            // Unlike _checkForMissingFields, a successful reply that does not meet
                            // this condition ends here without calling _checkForPopupsToShow. The
                            // popup check runs only after the listing page is pushed, or when the
                            // reply reports failure.
                            if (response.QuataRel == "1" && !string.IsNullOrEmpty(response.ha_immobili) &&
                                response.ha_immobili == "0")
                            {
                                var page = new NuovoImmobile()
                                {
                                    Title = "Inserisci Immobile",
                                };

                                PushNewPage(page);
                                _checkForPopupsToShow();
                            }
                        }
                        else
                        {
                            _checkForPopupsToShow();
                        }
                    };
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Fetches pending popups and, when Configs.ShowPopUp is set, registers the regular popups
        /// and shows the info-version popups directly. It is called at the end of both field
        /// checks, and it is also public.
        /// </summary>
        public static async void _checkForPopupsToShow()
        {
            await Task.Delay(1);
            try
            {
                var httpHelper = new HttpHelper();
                // No query parameters are sent. As in the field checks, the reply is processed
                // only inside the OnResult handler.
                httpHelper.Get<PopupHttpResponse>("api_popup.php", null, null, true);
                httpHelper.OnResult += (sender, e) =>
                    {
                        var response = ((HttpHelperEventArgs<PopupHttpResponse>)e).response;
                        if (response.Success == 1)
                        {
                            // With ShowPopUp off, a successful reply is discarded entirely,
                            // including any info-version popups.
                            if (Configs.ShowPopUp)
                            {
                                var popup = response.Popup;
                                if (popup != null && popup.Count > 0)
                                {
                                    // Regular popups go to the application-level registry through
                                    // RegisterReceivedPopups, whereas the info-version popups
                                    // below are shown at once as a generic popup.
                                    RegisterReceivedPopups(popup);
                                }

                                if (response.InfoVersionPopups != null && response.InfoVersionPopups.Count > 0)
                                {
                                    var listInfoVersionPopup = new Popups.InfoVersionPopUp.InfoVersionPopUp(response.InfoVersionPopups);
                                    Prometheus.ShowGenericPopup(listInfoVersionPopup);
                                }
                            }
                        }
                    };
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        ///     Metodo asincrono di inizializzazione, utilizzato per chiamare
        ///     appena possibile i metodi che lo necessitano
        /// </summary>
        public static async void AsyncInitialization()
        {
            // Starts the check without awaiting it. Because _checkForMissingFields returns void,
            // this returns at once, and the request is sent after that method's one-millisecond
            // delay.
            _checkForMissingFields();
        }


        /// <summary>
        ///     Metodo asincrono di inizializzazione, utilizzato per chiamare
        ///     appena possibile i metodi che lo necessitano
        /// </summary>
        public static async void AsyncQuataRelInitialization()
        {
            // The listing check runs only when the app is configured with QUATAREL "1".
            if (Configs.QUATAREL == "1")
            {
                // Runs only the listing check. Missing fields are not checked on this path.
                _checkForMissingImmobili();
            }
        }

        public async void _asyncInitialization()
        {
            // Instance form used by GetThemedPage. It starts the same missing-fields chain, whose
            // internal delay lets the caller continue before the request is sent.
            _checkForMissingFields();
        }

        #region NavigationController implementation

        /// <summary>
        /// Both bar properties forward to the shared static controller, so they act on whichever
        /// controller is current, including a custom modal one, and they need _controllerPage to be
        /// set.
        /// </summary>
        public Color BarTextColor
        {
            get => _controllerPage.BarTextColor;
            set => _controllerPage.BarTextColor = value;
        }

        public Color BarBackgroundColor
        {
            get => _controllerPage.BarBackgroundColor;
            set => _controllerPage.BarBackgroundColor = value;
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura di ordini, sia nuovi che esistenti.
        /// </summary>
        public static void OpenOrderModal(PrenotazioneNew currentPrenotazione, NewOrderPage fromPage,
            string idOrder = null, bool displaySuccessAlert = false, bool fromSatispay = false)
        {
            // The order page is flagged as modal and becomes the root of a themed NavigationPage
            // that carries a close toolbar item.
            var rootPage = new OrderDetailPage(currentPrenotazione, fromPage, idOrder, displaySuccessAlert, fromSatispay)
            {
                isModal = true
            };
            var page = new Valsaria.UI.Pages.NavigationPage(rootPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            // The close action runs on the main thread. It first restores the saved root
            // controller and then closes the modal through it, so CloseModalPage goes to the
            // controller that opened the modal rather than to the modal itself.
            page.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResetCustomControllerPage();
                    CloseModalPage();
                });
            }));
            // The modal is opened through the current controller before the swap.
            // OpenModalPageAsync is not awaited, so the swap to the new NavigationPage follows at
            // once and later static pushes land inside the modal. If a custom controller is
            // already active, the swap is skipped.
            OpenModalPageAsync(page);
            SetCustomControllerPage(page);
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura del carrello
        /// </summary>
        public static void OpenCartModal()
        {
            // Follows the same open-and-swap pattern as OpenOrderModal, but the modal root is the
            // themed page that NewCartPage builds, not the builder object itself.
            var newCartPageBuilder = new NewCartPage(false)
            {
                isModal = true
            };

            var modalPage = newCartPageBuilder.GetThemedPage();

            var page = new Valsaria.UI.Pages.NavigationPage(modalPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            page.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResetCustomControllerPage();
                    CloseModalPage();
                });
            }));
            OpenModalPageAsync(page);
            SetCustomControllerPage(page);
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura del blocco
        /// </summary>
        public static void OpenBloccoModal(string SelectedActivityId, DateTime FromCalendarDate, Page page)
        {
            var newBloccoPage = new NewBloccoPage(SelectedActivityId, FromCalendarDate)
            {
                isModal = true
            };

            // When the modal closes, the page argument is cast to ReservationListPage and
            // refreshed, so callers must pass a page of that type.
            newBloccoPage.OnModalClosed += (sender1, e1) =>
            {
                ((Admin.Reservation.ReservationListPage)page).Aggiorna();
            };

            var page1 = new Valsaria.UI.Pages.NavigationPage(newBloccoPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };

            page1.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResetCustomControllerPage();
                    CloseModalPage();
                });
            }));

            OpenModalPageAsync(page1);
            SetCustomControllerPage(page1);
        }

        /// <summary>
        ///     Metodo statico di gestione della prenotazione del prodotto passato come parametro
        /// </summary>
        public static void OpenBookModal(string idProdotto, string idVariante, string codPren = null,
            string valori = null, string SelectedActivityId = null, DateTime? FromCalendarDate = null)
        {
            // The optional calendar date and activity id are set as properties on the booking
            // builder, and the themed page it returns becomes the modal root.
            var rootPage = new NewBookPage(idProdotto, idVariante, codPren, valori)
            {
                FromCalendarDate = FromCalendarDate,
                isModal = true,
                SelectedActivityId = SelectedActivityId
            };

            var modalPage = rootPage.GetThemedPage();
            var page = new Valsaria.UI.Pages.NavigationPage(modalPage)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };
            page.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ResetCustomControllerPage();
                    CloseModalPage();
                });
            }));
            OpenModalPageAsync(page);
            SetCustomControllerPage(page);
        }

        /// <summary>
        ///     Metodo statico per tornare alla root page da qualunque pagina in cui si trovi l'utente
        /// </summary>
        public static void ReturnToRootPage(bool pushpage = false, bool fromRegister = false)
        {
            Xamarin.Forms.Page firstPage;
            // The home page is chosen with the same precedence as GetThemedPage: the Appeal search
            // first, then login when the menu is hidden, then the HpIframe web view when HpIframe
            // is positive, and otherwise the dynamic homepage block.
            if (Configs.IsAppeal)
            {
                firstPage = new Appeal.Search.SimpleSearchPage();
            }
            else
            {
                if (Configs.ShowMenu)
                {
                    if (Configs.HpIframe > 0)
                    {
                        firstPage = new UtilityPages.WebViewPage(Configs.HpIframeTitle, Configs.HpIframeUrl, false,
                            true);
                    }
                    else
                    {
                        firstPage = new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage();
                    }
                }
                else
                {
                    firstPage = new global::Prometheus.Activity.LoginPage("").GetThemedPage();
                }
            }

            // With pushpage set, the whole Detail is replaced by a new navigation stack. Otherwise
            // the existing Detail keeps its NavigationPage and only its current page is swapped.
            if (pushpage)
            {
                PushNewRootPage(firstPage);
            }
            else
            {
                if (_controllerPage is IControllerPage)
                {
                    var controllerPage = (IControllerPage)_controllerPage;
                    if (controllerPage.Detail is Valsaria.UI.Pages.NavigationPage)
                    {
                        // The nav-bar visibility is read from the new page before it is installed
                        // and then written back on the installed page, so a homepage configured
                        // without a navbar keeps that setting.
                        var hasNavBar =
                            Xamarin.Forms.NavigationPage.GetHasNavigationBar(firstPage); //Homepage senza navbar
                        ((Valsaria.UI.Pages.NavigationPage)controllerPage.Detail).CurrentPage = (ContentPage)firstPage;
                        Xamarin.Forms.NavigationPage.SetHasNavigationBar(
                            ((Valsaria.UI.Pages.NavigationPage)controllerPage.Detail).CurrentPage, hasNavBar);
                    }
                    else
                    {
                        // When Detail is not a Valsaria NavigationPage, a new one is created
                        // around the home page with the configured bar colours.
                        controllerPage.Detail = new Valsaria.UI.Pages.NavigationPage(firstPage)
                        {
                            BarBackgroundColor = Configs.MainColors[0],
                            BarTextColor = Configs.TextColors[0]
                        };
                    }
                }
            }

            // Every root change here hides admin activities in the menu, as SetRootPage and
            // PushNewRootPage also do.
            MenuPage.ShowAdminActivities = false;
        }

        /// <summary>
        /// Has the same body as PushNewRootPage: Detail is replaced by a fresh navigation stack,
        /// which drops earlier history. Detail is touched only when the current controller is an
        /// IControllerPage.
        /// </summary>
        public static void SetRootPage(Page page)
        {
            if (_controllerPage is IControllerPage)
            {
                var controllerPage = (IControllerPage)_controllerPage;
                controllerPage.Detail = new Valsaria.UI.Pages.NavigationPage(page)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                };
            }

            MenuPage.ShowAdminActivities = false;
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura di una nuova pagina all'interno della stessa navigationpage
        /// </summary>
        public static Task PushNewPage(Page pageToPush, Action CallBack = null)
        {
            CheckIfPushIsBroken();
            // A LoadingPage that requires login is not pushed while the user is logged out.
            // Instead a login popup is shown, and the page is pushed only when that popup is
            // dismissed with non-null event args.
            if ((pageToPush is LoadingPage && ((LoadingPage)pageToPush).LoginRequired) && !Configs.IsUserLogged)
            {
                try
                {
                    var loginPage = new global::Prometheus.Activity.LoginPage("") { IsPopup = true };
                    var loginPageToPush = loginPage.GetThemedPage();
                    ((IPopup)loginPageToPush).OnDismiss += async (sender, e) =>
                    {
                        if (e != null)
                        {
                            // Pushes through whichever controller is current when the popup is
                            // dismissed, not the one that was current when the request was made.
                            await _controllerPage.PushNewPage(pageToPush);
                            CallBack?.Invoke();
                        }
                    };

                    Prometheus._currentInstance.ShowPopup((IPopup)loginPageToPush);
                    // Returns a completed task at once, so a caller's await does not wait for
                    // login or for the deferred push. CallBack runs only after that push.
                    return Task.FromResult(0);
                }
                catch
                {
                    // Any exception while building or showing the login popup is reported as an
                    // error alert, and the page is not pushed.
                    Prometheus.DisplayAlert(Strings.Get("Error"),
                        Strings.Get("LoggedInError"),
                        Strings.Get("Close"),
                        AlertKind.Error);
                    return Task.FromResult(0);
                }
            }

            // The returned task is the continuation, so awaiting it also waits for CallBack.
            // CallBack runs whether the push completed or faulted, on the scheduler ContinueWith
            // picks by default.
            return _controllerPage.PushNewPage(pageToPush).ContinueWith((arg) => { CallBack?.Invoke(); });
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura di una nuova pagina all'interno della stessa navigationpage
        /// </summary>
        public static void PopBack(bool animated = true)
        {
            // Pops from the current controller, which is the modal's own stack while a custom
            // controller is active.
            _controllerPage.PopBack(animated);
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura di una nuova modal page
        /// </summary>
        public static Task OpenModalPage(Page pageToPush)
        {
            // Returns the controller's task directly. OpenModalPageAsync below awaits the same
            // call instead.
            return _controllerPage.OpenModalPage(pageToPush);
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura di una nuova modal page
        /// </summary>
        public static async Task OpenModalPageAsync(Page pageToPush)
        {
            await _controllerPage.OpenModalPage(pageToPush);
        }

        /// <summary>
        ///     Metodo statico di gestione della chiusura di una modal page
        /// </summary>
        public static Task CloseModalPage()
        {
            // Closes through the current controller. The Open...Modal close buttons reset to the
            // root controller before calling this.
            return _controllerPage.CloseModalPage();
        }

        /// <summary>
        ///     Metodo statico di gestione dell'apertura di una nuova pagina all'interno della stessa navigationpage
        /// </summary>
        public static void PushNewRootPage(Page pageToPush)
        {
            // Replaces Detail with a fresh navigation stack rooted at the given page, dropping the
            // previous stack. It does not push onto the existing one.
            if (_controllerPage is IControllerPage)
            {
                var controllerPage = (IControllerPage)_controllerPage;
                controllerPage.Detail = new Valsaria.UI.Pages.NavigationPage(pageToPush)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                };
            }

            MenuPage.ShowAdminActivities = false;
        }

        public static Task ShowPopup(IPopup popupToShow)
        {
            // Tries the current controller first and falls back to the saved main controller. When
            // neither is an IControllerPage it returns null rather than a task, so callers that
            // await the result must handle that case.
            if (_controllerPage is IControllerPage)
            {
                var controllerPage = (IControllerPage)_controllerPage;
                return controllerPage.ShowPopup(popupToShow);
            }

            if (_mainControllerPage is IControllerPage)
            {
                var controllerPage = (IControllerPage)_mainControllerPage;
                return controllerPage.ShowPopup(popupToShow);
            }

            return null;
        }

        public static void RemovePageFromNavStack(Page page)
        {
            // Removes the page from the current controller's stack, which is the modal's stack
            // while a custom controller is active.
            _controllerPage.RemovePageFromNavStack(page);
        }

        public static Page GetCurrentPage()
        {
            // Reads the on-screen page from Prometheus rather than from _controllerPage.
            return Prometheus.GetPageOnScreen();
        }

        public static Task DisplayAlert(string title, string message, string cancel)
        {
            // Forwards to Prometheus without going through the controller, so it works whichever
            // controller is current.
            return Prometheus.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// Accept/cancel alert for pushes received while the app is open. The message is always
        /// shown whole; expandable is taken only because callers pass it.
        /// </summary>
        public static Task<bool> DisplayExpandableAlert(string title, string message, string accept, string cancel, bool expandable = true)
        {
            return Prometheus.DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Reports false, and ignores writes, whenever the current controller is not an
        /// IControllerPage.
        /// </summary>
        public static bool IsPresented
        {
            get
            {
                if (_controllerPage is IControllerPage)
                {
                    var controllerPage = (IControllerPage)_controllerPage;
                    return controllerPage.IsPresented;
                }

                return false;
            }
            set
            {
                if (_controllerPage is IControllerPage)
                {
                    var controllerPage = (IControllerPage)_controllerPage;
                    controllerPage.IsPresented = value;
                }
            }
        }

        #endregion

        public Page GetThemedPage(params object[] args)
        {
            // Starts the missing-fields chain before the controller exists. The chain's
            // one-millisecond await yields, so when called on a UI thread with a synchronization
            // context, the request is sent only after this method has returned and _controllerPage
            // has been assigned.
            _asyncInitialization();
            //Ritorna l'activity con la pagina scelta come detail attiva
            var currentActivityName = Configs.CurrentActivityName;
            FirstTheme.Navigation.ControllerPage cp;
            var currentTheme = Configs.CurrentTheme;

            // segnalazione mancata connessione
            if (!Configs.LoadAtLeasOnce)
            {
                // When nothing has loaded even once, a plain error NavigationPage with fixed
                // colours is returned instead of the configured ones, and _controllerPage is not
                // assigned on this path.
                var missingConnectionPage = new UtilityPages.MissingConnectionPage().GetThemedPage();
                missingConnectionPage.Title = Strings.Get("Error");

                return new Valsaria.UI.Pages.NavigationPage(missingConnectionPage)
                {
                    BarBackgroundColor = Color.FromHex("#3D74C6"),
                    BarTextColor = Color.FromHex("#E4DFDA")
                };
            }
            // FINE segnalazione mancata connessione

            if (Configs.IsAppeal)
            {
                // The four branches differ only in Detail's root page, and each uses the themed
                // MenuPage as Master. The precedence matches ReturnToRootPage, so a later reset
                // shows the same home page.
                cp = new global::Prometheus.FirstTheme.Navigation.ControllerPage
                {
                    Master = Instantiator.GetThemedPage<MenuPage>(),
                    Detail = new Valsaria.UI.Pages.NavigationPage(
                        new global::Prometheus.Appeal.Search.SimpleSearchPage()
                    )
                    {
                        BarBackgroundColor = Configs.MainColors[0],
                        BarTextColor = Configs.TextColors[0]
                    }
                };
            }
            else
            {
                if (Configs.ShowMenu == false)
                {
                    cp = new global::Prometheus.FirstTheme.Navigation.ControllerPage
                    {
                        Master = Instantiator.GetThemedPage<MenuPage>(),
                        Detail = new Valsaria.UI.Pages.NavigationPage(
                            new global::Prometheus.Activity.LoginPage("").GetThemedPage()
                        )
                        {
                            BarBackgroundColor = Configs.MainColors[0],
                            BarTextColor = Configs.TextColors[0]
                        }
                    };
                }
                else
                {
                    if (Configs.HpIframe > 0)
                    {
                        cp = new FirstTheme.Navigation.ControllerPage
                        {
                            Master = Instantiator.GetThemedPage<MenuPage>(),
                            Detail = new Valsaria.UI.Pages.NavigationPage(
                                new UtilityPages.WebViewPage(Configs.HpIframeTitle, Configs.HpIframeUrl, false, true)
                            )
                            {
                                BarBackgroundColor = Configs.MainColors[0],
                                BarTextColor = Configs.TextColors[0]
                            }
                        };
                    }
                    else
                    {
                        //Default STD
                        cp = new FirstTheme.Navigation.ControllerPage
                        {
                            Master = Instantiator.GetThemedPage<MenuPage>(),
                            Detail = new Valsaria.UI.Pages.NavigationPage(
                                new UtilityPages.DynamicBlockPage(null, "homepage", "0").GetThemedPage()
                            )
                            {
                                BarBackgroundColor = Configs.MainColors[0],
                                BarTextColor = Configs.TextColors[0]
                            }
                        };
                    }
                }
            }

            // Adds the current delegate of this instance's event, which is a snapshot, so handlers
            // added to this instance afterwards are not forwarded to cp.
            cp.IsPresentedChanged += IsPresentedChanged;

            // This must be set before any helper runs, because every static navigation call goes
            // through _controllerPage. Building the root again also replaces any custom controller
            // and clears _mainControllerPage.
            _mainControllerPage = null;
            _controllerPage = cp;
            // Going to the showcase swaps the current Detail page for the home page in place,
            // without building a new navigation stack.
            cp.GoToShowcasePage += (sender, e) =>
            {
                // fa crashare senza try catch
                try
                {
                    ReturnToRootPage(false, false);
                }
                catch
                {
                }
            };

            return cp;
        }

        public static void RefreshMenu()
        {
            // Rebuilds the menu on the main thread, so it can be called from background callbacks.
            // The controller is read when the queued action runs, not when RefreshMenu is called.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_controllerPage != null)
                {
                    if (_controllerPage is IControllerPage)
                    {
                        var controllerPage = (IControllerPage)_controllerPage;
                        controllerPage.Master = Instantiator.GetThemedPage<MenuPage>();
                    }
                }
            });
        }

        private void OnTabSelected(object sender, EventArgs eventArgs)
        {
        }


        public async Task UpdateBadge(IBadgedTabbedPage badgedPage)
        {
            await Task.Delay(5000);
            badgedPage.SetBadgeNumber(1, "5");
        }


        /// <summary>
        /// Maps each server popup's Type to a themed popup class. Unknown types are skipped by
        /// continue, so they never reach the registry.
        /// </summary>
        public static void RegisterReceivedPopups(List<Popup> popups)
        {
            foreach (var popup in popups)
            {
                IPopup popupContent;
                switch (popup.Type)
                {
                    case "simple_text":
                        // Only the first image, if there is one, is passed, as its AbsolutePath.
                        // The prod_popup case below uses the first image's BigPreview instead.
                        popupContent = new TextPopup(
                                popup.Priority,
                                popup.Parameters.Title,
                                popup.Parameters.Text,
                                popup.Parameters?.Images?.FirstOrDefault()?.AbsolutePath,
                                popup.Buttons, "")
                            .GetThemedPopup();
                        break;
                    case "rate_activity":
                        popupContent = new RatingPopup(popup.Priority, popup.Buttons, popup.Parameters.ReceivedActivity)
                            .GetThemedPopup();
                        break;
                    case "prod_popup":
                        popupContent = new PopupProd(popup.Priority, popup.Parameters.Title, popup.Parameters.Text,
                            popup.Parameters.Images?.FirstOrDefault()?.BigPreview, popup.Buttons).GetThemedPopup();
                        break;
                    case "prod_rating_popup":
                        popupContent = new ProductRatingPopup(popup.Priority, popup.Buttons, popup.Parameters.ReceivedResProd)
                            .GetThemedPopup();
                        break;
                    default:
                        continue;
                }

                // The blocking flag is copied from the server popup onto the built one before
                // registration. The registry is reached by casting Application.Current to
                // IPopupHelper.
                popupContent.isBlocking = popup.IsBlocking;

                ((IPopupHelper)Application.Current).RegisterPopup(popupContent);
            }
        }
    }
}
