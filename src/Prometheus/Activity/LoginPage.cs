/*
 * Builds the themed login screen and runs the ways of signing in it offers: email and password,
 * social accounts, and registration through a shop QR code. GetThemedPage creates the theme page
 * and wires its events to SendLogin, SocialLoginWithSKD, the registration or reset-password pages,
 * or the QR scan flow. The login methods post to the server through HttpHelper. On success they
 * store the token and user, reinitialise Configs and refresh the menu. They then either dismiss
 * the popup or route to the admin panel, the community intro or the root page. A second request
 * then checks for profile fields the user still has to fill in.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prometheus.Admin;
using Prometheus.Admin.Customers;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Activity;
using Prometheus.Navigation;
using Prometheus.Popups;
using Prometheus.Product;
using Prometheus.Resources;
using Prometheus.User;
using Valsaria;
using Valsaria.Entities;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Xamarin.Forms;
using Strings = Valsaria.Resources.Strings;



namespace Prometheus.Activity
{
    /// <summary>
    /// Creates the login theme page and keeps the state its login flows share: the page it built,
    /// the popup flag, the in-flight guard and the social service whose events are hooked in the
    /// constructor.
    /// </summary>
    public class LoginPage : Valsaria.UI.Themes.IThemedPage
    {
        
        /// <summary>
        /// When true the login page is shown as a popup. Registration and reset-password pop it
        /// before pushing their page, and a successful login invokes its OnDismiss instead of
        /// navigating. The constructor leaves it false, so callers set it.
        /// </summary>
        public bool IsPopup = false;
        /// <summary>
        /// Set by GetThemedPage and read later by the social callbacks, the popup dismissal and the
        /// casts to BaseContentPage, so those paths expect GetThemedPage to have run first.
        /// </summary>
        public Page loginPage { get; set; }
        /// <summary>
        /// Resolved by InstantiateLoginServices; stays null when DependencyService returns no
        /// implementation, and then no SDK events are hooked.
        /// </summary>
        ILoginService _facebookLoginService;

        /// <summary>
        /// Passed to the theme page constructor; empty unless the caller gives one.
        /// </summary>
        string _customTitle { get; set; }

        /// <summary>
        /// Services are hooked before any page exists. That works because the LoggedIn handler
        /// reads loginPage only when it fires, after GetThemedPage has set it.
        /// </summary>
        public LoginPage(string customTitle = "")
        {
            InstantiateLoginServices();
            _customTitle = customTitle;
        }

        /// <summary>
        /// The args are not read. Each call builds a new theme page and overwrites loginPage, and
        /// every handler below reads the field when it fires, so they act on the newest page.
        /// </summary>
        public Page GetThemedPage(params object[] args)
        {

            var themeIndex = Configs.CurrentTheme;

            // The concrete theme type is fixed here; every handler casts loginPage back to it to
            // read credentials and subscribe to its events.
            loginPage = new FirstTheme.Activity.LoginPage(_customTitle);

            ((FirstTheme.Activity.LoginPage)loginPage).LoginButtonPressed += (sender, eventArgs) =>
            {
                // Username and Password are read when the button is pressed, not when the handler
                // is attached, so the values typed at that moment are sent. The same page goes in
                // as the BaseContentPage whose loading flag SendLogin drives.
                SendLogin(((FirstTheme.Activity.LoginPage)loginPage).Username, ((FirstTheme.Activity.LoginPage)loginPage).Password,
                          (FirstTheme.Activity.LoginPage)loginPage);
            };

            ((FirstTheme.Activity.LoginPage)loginPage).RegistrationButtonPressed += async (sender, eventArgs) =>
            {
                Page nextPage;

                // With the Vetrina feature on, registration starts from a shop QR scan and the
                // popup is not popped here; without it the plain registration form is used.
                if (Configs.IsVetrineEnabled)
                {
                    HandleScanVetrinaCode();
                }
                else
                {

                    // Plain registration: when shown as a popup, the login popup is popped first
                    // and only then is the new page pushed.
                    nextPage = new RegistrationPage().GetThemedPage();


                    if (IsPopup)
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }

                    await ControllerPage.PushNewPage(nextPage);
                }
            };

            ((FirstTheme.Activity.LoginPage)loginPage).LogInFacebook += (object sender, global::Prometheus.Core.EventsArgs.LogInEventArgs eventArgs) =>
            {
                // Facebook, Google and Apple callbacks from the theme page all go through
                // SocialLoginWithSKD with their LoginKind and the social user carried by the event
                // args.
                SocialLoginWithSKD(LoginKind.Facebook, eventArgs.User, (BaseContentPage)this.loginPage);

            };

            ((FirstTheme.Activity.LoginPage)loginPage).LogInGoogle += (object sender, global::Prometheus.Core.EventsArgs.LogInEventArgs eventArgs) =>
            {

                SocialLoginWithSKD(LoginKind.Google, eventArgs.User, (BaseContentPage)this.loginPage);
            };

            ((FirstTheme.Activity.LoginPage)loginPage).LogInApple += (object sender, global::Prometheus.Core.EventsArgs.LogInEventArgs eventArgs) =>
            {
                SocialLoginWithSKD(LoginKind.Apple, eventArgs.User, (BaseContentPage)this.loginPage);
            };

            ((FirstTheme.Activity.LoginPage)loginPage).ResetPswPressed += async (object sender, EventArgs e) =>
            {
                // Same order as registration: pop the popup if there is one, then push the
                // reset-password page.
                if (IsPopup)
                {
                    await PopupNavigation.Instance.PopAsync();
                }

                var resetPage = new ResetPasswordPage();
                await ControllerPage.PushNewPage(resetPage.GetThemedPage());
            };

            return this.loginPage;
        }

        /// <summary>
        /// Overload for callers without a picker; a null picker means a confirmed shop opens the
        /// registration page.
        /// </summary>
        public static void HandleScanVetrinaCode()
        {
            HandleScanVetrinaCode(null);
        }

        /// <summary>
        /// Pushes a QR scanner page. On a result it pops the scanner and looks the code up through
        /// LoadVetrinaByCustomerCode. When at least one client returns, it asks the user to confirm
        /// the first one. With a null picker, confirming opens RegistrationPage with the client id
        /// and shop title; when a picker is given, this method takes no step after confirmation.
        /// </summary>
        public static void HandleScanVetrinaCode(TaggedCustomerPicker picker)
        {
            var overlay = new QrCodeOverlay("Inquadra il QR-Code del Negozio");
            var scanPage = new QRScannerPage(overlay)
            {
                BackgroundColor = Color.Black
            };

            scanPage.OnScanResult += (result) =>
            {
                // Popping the scanner, showing alerts and pushing pages are UI work, so they are
                // queued on the main thread with BeginInvokeOnMainThread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.PopBack(true);

                    var resultString = result.Text;

                    LoadVetrinaByCustomerCode(resultString, async (obj) =>
                    {
                        // Only the first client is used; a null or empty clienti list shows the
                        // not-found error instead.
                        if (obj.clienti != null && obj.clienti.Count > 0)
                        {
                            var cli = obj.clienti[0];
                            var title = cli.vetrina;
                            // A blank vetrina name is replaced by a placeholder, so the
                            // confirmation alert never has an empty title.
                            if (string.IsNullOrWhiteSpace(title))
                            {
                                title = "Negozio senza nome...";
                            }
                            var ok = await Prometheus.DisplayAlert(title,
                                                          "Ho trovato questo Negozio, continuare?",
                                                          "Continua", "Annulla");

                            // ok carries the alert's answer; a false answer ends the flow with
                            // nothing pushed.
                            if (ok)
                            {
                                if (picker == null)
                                {
                                    // RegistrationPage receives the client id first and the title
                                    // second, in this order.
                                    object[] args = { cli.id, title };
                                    var page = new RegistrationPage().GetThemedPage(args);
                                    await ControllerPage.PushNewPage(page);
                                }
                            }
                        }
                        else
                        {
                            await Prometheus.DisplayError("Cliente non trovato...");
                        }
                    });
                });

                // Set synchronously in the scan callback while the UI work is still queued, so
                // scanning stops right after the first result.
                scanPage.IsScanning = false;

            };

            scanPage.Disappearing += (sender, e) =>
            {
                // Runs whenever the scanner page disappears, after a scan or on back navigation,
                // and stops the overlay's progression.
                overlay.AbortProgression = true;
            };


            // Not awaited, so the method returns before the scanner is shown.
            ControllerPage.PushNewPage(scanPage);
        }

        /// <summary>
        /// Queries api_vetrine.php with the customer code. Only a response with Success equal to 1
        /// reaches continueWith; otherwise the server's Error text is shown. The global loading
        /// flag goes up before the request and comes down on both the result and error paths.
        /// </summary>
        public static void LoadVetrinaByCustomerCode(string customerCode, Action<ClientiHttpResponse> continueWith)
        {
            Prometheus.AppIsLoading = true;

            var http = new HttpHelper();

            http.Get<ClientiHttpResponse>("api_vetrine.php", new Dictionary<string, string>()
            {
                {"customer_code", customerCode }
            });


            http.OnResult += (sender, e) =>
            {
                var helperResponse = (HttpHelperEventArgs<ClientiHttpResponse>)e;
                var response = helperResponse.response;
                Prometheus.AppIsLoading = false;

                if (response.Success == 1)
                {
                    // continueWith may be null; a successful lookup then only clears the loading
                    // flag.
                    continueWith?.Invoke(response);
                }
                else
                {
                    // Failure reported by the server: its Error field is displayed and
                    // continueWith is not called.
                    Prometheus.DisplayError(response.Error);
                }
            };

            http.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                // Transport or parsing errors get the generic unknown-error alert, with the
                // exception passed along.
                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Stores the given token in Configs and then posts to api_user_login.php. The body holds
        /// only the optional codes, so the token set just before is the only credential this method
        /// supplies. On success it applies the returned session and routes like SendLogin, then
        /// runs the missing-fields check. The loading flag of lgPage is set at the start and
        /// cleared on each ending path.
        /// </summary>
        public void CompleteSocialLogin(string Token, BaseContentPage lgPage)
        {
            Dictionary<string, string> jsonDictionary = new Dictionary<string, string>();
            Configs.Token = Token;

            lgPage.IsLoading = true;

            // Each optional code is added only when it is not blank, so with none set the body is
            // empty. Example: only FromCodiceAgente set gives a body with the single key
            // codice_agente.
            if (!string.IsNullOrWhiteSpace(Configs.FromCodiceAmico))
            {
                jsonDictionary["code_amico"] = Configs.FromCodiceAmico;
            }

            if (!string.IsNullOrWhiteSpace(Configs.FromCodiceAgente))
            {
                jsonDictionary["codice_agente"] = Configs.FromCodiceAgente;
            }

            if (!string.IsNullOrWhiteSpace(Configs.FromInviteAgente))
            {
                jsonDictionary["invite_agente"] = Configs.FromInviteAgente;
            }

            if (!string.IsNullOrWhiteSpace(Configs.ParamCodiceAmico))
            {
                jsonDictionary["param_amico"] = Configs.ParamCodiceAmico;
            }


            var httpH = new HttpHelper();
            httpH.JsonPost<LoginHttpResponse>("api_user_login.php", jsonDictionary, jsonDictionary);
            httpH.OnResult += async (sender, e) =>
            {
                var helperResponse = (HttpHelperEventArgs<LoginHttpResponse>) e;
                var response = helperResponse.response;
                if (response.Success == 1)
                {
                    // The returned token, user and shop id are stored before Configs.Initialize,
                    // the menu refresh and the popup check are called, so those steps run after
                    // the new session is in place.
                    UserPreferences.Save("logged", true);
                    Configs.Token = response.token;
                    Configs.SaveCurrentUser(response.user);
                    Configs.IdVetrina = response.user.id_vetrina;
                    Configs.Initialize();

                    ControllerPage.RefreshMenu();
                    ControllerPage._checkForPopupsToShow();


                    // In popup mode the popup's OnDismiss handler decides what comes next; no
                    // admin or community prompt is shown.
                    if (IsPopup)
                    {
                        ((IPopup)this.loginPage).OnDismiss.Invoke(this.loginPage, new EventArgs());
                    }
                    else
                    {
                        bool ok = false;

                        // The admin prompt needs all three flags: admin, retailer and ViewPanel.
                        // Otherwise ok stays false and the flow falls through to the community
                        // check.
                        if (Configs.IsAdmin && Configs.IsRetailer && Configs.ViewPanel)
                        {
                            lgPage.IsLoading = false;
                            // IsDisplayingFormsAlert is true only for the duration of the awaited
                            // alert. The loading flag is cleared first so the spinner does not sit
                            // behind the dialog.
                            Prometheus.IsDisplayingFormsAlert = true;
                            ok = await Prometheus.DisplayAlert(Resources.Strings.Get("benvenuto_amministratore") + " " +
                                                  Configs.GetCurrentUser().nome_utente,
                                                  Resources.Strings.Get("enter_pannello"),
                                                  Resources.Strings.Get("vai_pannello"),
                                                  Resources.Strings.Get("continua_navigazione"),
                                                  AlertKind.Success);
                            Prometheus.IsDisplayingFormsAlert = false;
                        }

                        // True when the alert's accept answer was chosen. The admin page then
                        // replaces the navigation root.
                        if (ok)
                        {
                            var admin = new AdminPage();
                            ControllerPage.PushNewRootPage(admin);
                            // Set after the push, which clears it.
                            MenuPage.ShowAdminActivities = true;

                        }
                        else
                        {
                            // Reset so the community prompt starts from false; this branch is also
                            // reached after the admin prompt was declined.
                            ok = false;

                            // The community invitation is offered only when the app has a
                            // community and the logged user is not in it yet but has
                            // community_avvisa set.
                            if (Configs.HasCommunity &&
                                Configs.IsUserLogged &&
                                !Configs.GetCurrentUser().Community &&
                                    Configs.GetCurrentUser().community_avvisa)
                            {
                                lgPage.IsLoading = false;
                                Prometheus.IsDisplayingFormsAlert = true;
                                ok = await Prometheus.DisplayAlert(Resources.Strings.Get("entra_community"),
                                                      Configs.CommunityPopUpText,
                                                      Resources.Strings.Get("vai_community"),
                                                      Resources.Strings.Get("continua_navigazione"),
                                                      AlertKind.Success);
                                Prometheus.IsDisplayingFormsAlert = false;
                            }

                            if (ok)
                            {
                                var page = new Community.CommunityIntroPage().GetThemedPage();
                                // Accepting makes the community intro the new root page.
                                ControllerPage.PushNewRootPage(page);
                            }
                            else
                            {
                                // No prompt shown or every prompt declined: the app returns to its
                                // root page.
                                ControllerPage.ReturnToRootPage();
                            }
                        }

                    }


                    //check for social signup missing fields
                    HttpHelper helper2 = new HttpHelper();
                    // Waits 100 ms after routing before the missing-fields request. Unless a
                    // prompt cleared it, the loading flag stays on until that request answers.
                    await Task.Delay(100);
                    helper2.Get<MissingFieldsHttpResponse>("api_user_fields_v2.php", new Dictionary<string, string> { { "action", "check" } });
                    helper2.OnResult += (s, ev) =>
                    {

                        var responseArgs = (HttpHelperEventArgs<MissingFieldsHttpResponse>)ev;
                        var responseMG = responseArgs.response;

                        // In this path the check only ends the loading state on success; a failure
                        // shows the formatted error message.
                        if (responseMG.Success == 1)
                        {
                            lgPage.IsLoading = false;
                        }
                        else
                        {
                            lgPage.IsLoading = false;
                            Prometheus.DisplayAlert($"{Valsaria.Resources.Strings.Get("Error")}!",
                                   responseMG.GetFormattedErrorMessage(),
                                "OK", AlertKind.Error);
                        }


                    };

                    helper2.OnError += (s, ev) =>
                    {
                        lgPage.IsLoading = false;
                        Prometheus.DisplayUnknownError();
                    };
                }
                else
                {
                    lgPage.IsLoading = false;
                    // Login refused by the server: the spinner is cleared and the server's Error
                    // text is shown.
                    await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, "OK", AlertKind.Error);
                }
            };

            httpH.OnError += (sender, e) =>
            {

                // An HttpResponseException's own message is shown; any other error gets the
                // generic unknown-error alert.
                if (e is HttpResponseException)
                {
                    lgPage.IsLoading = false;
                    Prometheus.DisplayAlert(Strings.Get("Error"), e.Message, "OK", AlertKind.Error);
                }
                else
                {
                    lgPage.IsLoading = false;
                    Prometheus.DisplayUnknownError();
                }

            };
        }

        /// <summary>
        /// In-flight guard for SendLogin. It is set when a request starts and cleared on the
        /// failure and error paths and after the missing-fields result, so presses made while a
        /// request is pending are ignored.
        /// </summary>
        bool _performingLogin { get; set; }

        /// <summary>
        /// Posts the credentials to api_user_login.php. On success, a response asking for
        /// validation shows a blocking ConfirmRegPopup; otherwise the session is stored and the
        /// user is routed like in the social paths. The missing-fields check then opens
        /// MissingFieldsPage when fields come back.
        /// </summary>
        public async void SendLogin(string Username, string Password, BaseContentPage lgPage)
        {
            // Example: a second tap while the first request is still pending returns here without
            // sending anything.
            if (_performingLogin)
            {
                return;
            }
            _performingLogin = true;

            Dictionary<string, string> jsonDictionary = new Dictionary<string, string>();
            // Username is sent under the email key.
            jsonDictionary["email"] = Username;
            jsonDictionary["password"] = Password;

            lgPage.IsLoading = true;

            var http = new HttpHelper();
            http.JsonPost<LoginHttpResponse>("api_user_login.php", jsonDictionary, jsonDictionary);
            http.OnResult += async (sender, e) =>
            {
                

                var helperResponse = (HttpHelperEventArgs<LoginHttpResponse>)e;
                var response = helperResponse.response;
                if (response.Success == 1)
                {
                    // validate means the account still needs confirmation. Nothing is stored in
                    // Configs here; the refresh happens when the confirmation popup is dismissed.
                    if (response.validate)
                    {


                        IPopup validatePage = new ConfirmRegPopup(Username).GetThemedPopup();
                        // isBlocking is set before the popup is registered with the application,
                        // which is cast to IPopupHelper.
                        validatePage.isBlocking = true;

                        ((IPopupHelper)Xamarin.Forms.Application.Current).RegisterPopup(validatePage);

                        // On dismissal: reinitialise Configs, refresh the menu and clear
                        // SkipMissingFields. Then dismiss the login popup or return to the root
                        // page, and finally call ControllerPage.AsyncInitialization.
                        validatePage.OnDismiss += (object s, EventArgs a) =>
                        {
                            Configs.Initialize();
                            ControllerPage.RefreshMenu();

                            Prometheus.SkipMissingFields = false;

                            if (IsPopup)
                            {
                                ((IPopup)this.loginPage).OnDismiss.Invoke(this.loginPage, new EventArgs());
                            }
                            else
                            {
                                ControllerPage.ReturnToRootPage();
                            }
                            ControllerPage.AsyncInitialization();
                        };
                    }
                    else
                    {
                        UserPreferences.Save("logged", true);
                        Configs.Token = response.token;
                        Configs.SaveCurrentUser(response.user);
                        // Unlike the social paths, this path also sets ShowMenu before
                        // initialising.
                        Configs.ShowMenu = true;
                        Configs.IdVetrina = response.user.id_vetrina;
                        Configs.Initialize();
                        ControllerPage.RefreshMenu();
                        ControllerPage._checkForPopupsToShow();

                        if (IsPopup)
                        {
                            ((IPopup)this.loginPage).OnDismiss.Invoke(this.loginPage, new EventArgs());
                        }
                        else
                        {
                            // Same admin-then-community routing as CompleteSocialLogin and
                            // SocialLoginWithSKD.
                            bool ok = false;

                            if (Configs.IsAdmin && Configs.IsRetailer && Configs.ViewPanel)
                            {
                                lgPage.IsLoading = false;
                                Prometheus.IsDisplayingFormsAlert = true;
                                ok = await Prometheus.DisplayAlert(
                                    Resources.Strings.Get("benvenuto_amministratore") + " " +
                                    Configs.GetCurrentUser().nome_utente,
                                    Resources.Strings.Get("enter_pannello"),
                                    Resources.Strings.Get("vai_pannello"),
                                    Resources.Strings.Get("continua_navigazione"),
                                    AlertKind.Success);
                                Prometheus.IsDisplayingFormsAlert = false;
                            }
                            if (ok)
                            {
                                var admin = new AdminPage();
                                ControllerPage.PushNewRootPage(admin);
                                // Set after the push, which clears it.
                                MenuPage.ShowAdminActivities = true;
                            }
                            else
                            {
                                ok = false;
                                if (Configs.HasCommunity &&
                                    Configs.IsUserLogged &&
                                    !Configs.GetCurrentUser().Community &&
                                    Configs.GetCurrentUser().community_avvisa)
                                {
                                    lgPage.IsLoading = false;
                                    Prometheus.IsDisplayingFormsAlert = true;
                                    ok = await Prometheus.DisplayAlert(Resources.Strings.Get("entra_community"),
                                                                 Configs.CommunityPopUpText,
                                                                 Resources.Strings.Get("vai_community"),
                                                                 Resources.Strings.Get("continua_navigazione"),
                                                                 AlertKind.Success);
                                    Prometheus.IsDisplayingFormsAlert = false;
                                }
                                if (ok)
                                {
                                    var page = new Community.CommunityIntroPage().GetThemedPage();
                                    ControllerPage.PushNewRootPage(page);
                                }
                                else
                                {
                                    ControllerPage.ReturnToRootPage();
                                }
                            }
                        }


                        //check for signup missing field
                        var helper2 = new HttpHelper();
                        // Same 100 ms pause before asking the server for missing fields.
                        await Task.Delay(100);
                        helper2.Get<MissingFieldsHttpResponse>("api_user_fields_v2.php", new Dictionary<string, string> {
                        { "action", "check" }});
                        helper2.OnResult += async (s, ev) =>
                        {
                            // The loading flag is cleared as soon as the check answers, before any
                            // form is shown.
                            lgPage.IsLoading = false;
                            var responseArgs = (HttpHelperEventArgs<MissingFieldsHttpResponse>)ev;
                            var responseMG = responseArgs.response;

                            if (responseMG.Success == 1)
                            {
                                // Only a non-empty list opens a form. IsRequired picks between
                                // replacing the whole app page and pushing onto the current
                                // navigation.
                                if (responseMG.MissingFields != null && responseMG.MissingFields.Count() > 0)
                                {
                                    if (responseMG.IsRequired)
                                    {

                                        // The required form gets three args: the fields, the page
                                        // it replaces and the conditional values. The optional
                                        // form at the other branch gets only the fields and the
                                        // conditional values.
                                        Page missingFieldsPage =
                                            Instantiator.GetThemedPage<User.MissingFieldsPage>(new object[] { responseMG.MissingFields, Prometheus.CurrentPage, responseMG.valori_condizionali_campi });
                                        

                                        // Waits 300 ms before the app's current page is replaced.
                                        await Task.Delay(300);
                                        // The bar colours come from the first entries of
                                        // MainColors and TextColors.
                                        Prometheus.CurrentPage =
                                            new Valsaria.UI.Pages.NavigationPage(missingFieldsPage)
                                            {
                                                BarBackgroundColor = Configs.MainColors[0],
                                                BarTextColor = Configs.TextColors[0],
                                            };
                                    }
                                    else
                                    {
                                        Page mf = Instantiator.GetThemedPage<User.MissingFieldsPage>(new object[] { responseMG.MissingFields, responseMG.valori_condizionali_campi });
                                        // Not awaited; the form is pushed on top of whatever the
                                        // routing above left in place.
                                        ControllerPage.PushNewPage(mf);

                                    }

                                }

                            }
                            else
                            {
                                await Prometheus.DisplayAlert($"{Valsaria.Resources.Strings.Get("Error")}!",
                                       responseMG.GetFormattedErrorMessage(),
                                    "OK", AlertKind.Error);
                            }

                            // Reached after a success or a failure reported by the check, so the
                            // next login press is accepted again.
                            _performingLogin = false;

                        };



                    }
                }
                else
                {
                    // Login refused: spinner and guard are cleared before the alert, so the user
                    // can retry at once.
                    lgPage.IsLoading = false;
                    _performingLogin = false;

                    await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, "OK", AlertKind.Error);
                }

            };

            // Same split as CompleteSocialLogin, with the guard cleared on both branches.
            http.OnError += async (sender, e) =>
            {
                if (e is HttpResponseException)
                {
                    lgPage.IsLoading = false;
                    _performingLogin = false;
                    await Prometheus.DisplayAlert(Strings.Get("Error"), e.Message, "OK", AlertKind.Error);
                }
                else
                {
                    lgPage.IsLoading = false;
                    _performingLogin = false;
                    await Prometheus.DisplayUnknownError();
                }
            };



        }

        /// <summary>
        /// Sends the social profile to the server and applies the returned session, then offers the
        /// admin panel or the community and checks the missing fields.
        /// </summary>
        public async void SocialLoginWithSKD(LoginKind loginKind, UserFB loggedUser, BaseContentPage lgPage)
        {

            // Form body sent to the social endpoint: login kind, social id, business token, email,
            // gender, names, the optional picture and the referral codes.
            Dictionary<string, string> jsonDictionary = new Dictionary<string, string>();
            // A LoginKind outside the three handled leaves login_kind as an empty string.
            string lgkind = "";
            if (loginKind == LoginKind.Facebook)
            {
                lgkind = "facebook";
            }
            if (loginKind == LoginKind.Google)
            {
                lgkind = "google";
            }
            if (loginKind == LoginKind.Apple)
            {
                lgkind = "apple";
            }
            jsonDictionary["login_kind"] = lgkind;
            jsonDictionary["social_id"] = loggedUser.Id;
            jsonDictionary["token_for_business"] = loggedUser.token_for_business;
            jsonDictionary["email"] = loggedUser.Email;

            // Female and Male map to their lower-case names; any other Gender value sends an empty
            // string.
            string gn = "";

            if (loggedUser.Gender == Gender.Female)
            {
                gn = "female";

            }
            if (loggedUser.Gender == Gender.Male)
            {
                gn = "male";
            }



            jsonDictionary["gender"] = gn;
            jsonDictionary["first_name"] = loggedUser.FirstName;
            jsonDictionary["last_name"] = loggedUser.LastName;
            // picture is included only when ImageUri is non-null, sent as its absolute URI.
            if (loggedUser.ImageUri != null)
            {
                jsonDictionary["picture"] = loggedUser.ImageUri.AbsoluteUri;
            }
            // Same optional codes as CompleteSocialLogin, each added only when not blank.
            if (!string.IsNullOrWhiteSpace(Configs.FromCodiceAmico))
            {
                jsonDictionary["code_amico"] = Configs.FromCodiceAmico;
            }

            if (!string.IsNullOrWhiteSpace(Configs.FromCodiceAgente))
            {
                jsonDictionary["codice_agente"] = Configs.FromCodiceAgente;
            }

            if (!string.IsNullOrWhiteSpace(Configs.FromInviteAgente))
            {
                jsonDictionary["invite_agente"] = Configs.FromInviteAgente;
            }

            if (!string.IsNullOrWhiteSpace(Configs.ParamCodiceAmico))
            {
                jsonDictionary["param_amico"] = Configs.ParamCodiceAmico;
            }

            lgPage.IsLoading = true;

            var http = new HttpHelper();
            // Uses Post rather than the JsonPost used by the password and token logins.
            http.Post<LoginHttpResponse>("api_app_social_login.php", jsonDictionary, jsonDictionary);
            http.OnResult += async (sender, e) =>
            {
                
                var helperResponse = (HttpHelperEventArgs<LoginHttpResponse>)e;
                var response = helperResponse.response;
                // On Android the spinner is cleared and the handler waits one second before
                // looking at the outcome, whatever it is.
                if (Device.RuntimePlatform == Device.Android)
                {
                    lgPage.IsLoading = false;
                    await Task.Delay(1000);
                }

                // Requires a non-null user as well as Success equal to 1. Otherwise the else
                // branch shows response.Error.
                if (response.Success == 1 && response.user != null)
                {
                    UserPreferences.Save("logged", true);
                    Configs.Token = response.token;
                    // The user is stored with UserPreferences.JsonSave under the user key, rather
                    // than through Configs.SaveCurrentUser.
                    UserPreferences.JsonSave("user", response.user);
                    Configs.IdVetrina = response.user.id_vetrina;
                    Configs.Initialize();
                    ControllerPage.RefreshMenu();
                    ControllerPage._checkForPopupsToShow();

                    if (IsPopup)
                    {
                        ((IPopup)this.loginPage).OnDismiss.Invoke(this.loginPage, new EventArgs());
                        // Android waits another second after the popup's OnDismiss has been
                        // invoked.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            await Task.Delay(1000);
                        }
                    }
                    else
                    {
                        bool ok = false;

                        // Same admin prompt condition and alert as the other paths.
                        if (Configs.IsAdmin && Configs.IsRetailer && Configs.ViewPanel)
                        {
                            lgPage.IsLoading = false;
                            Prometheus.IsDisplayingFormsAlert = true;
                            ok = await Prometheus.DisplayAlert(
                            Resources.Strings.Get("benvenuto_amministratore") + " " + Configs.GetCurrentUser().nome_utente,
                            Resources.Strings.Get("enter_pannello"),
                                Resources.Strings.Get("vai_pannello"),
                                Resources.Strings.Get("continua_navigazione"),
                                AlertKind.Success);

                            Prometheus.IsDisplayingFormsAlert = false;
                        }
                        if (ok)
                        {
                            var admin = new AdminPage();
                            ControllerPage.PushNewRootPage(admin);
                            // Set after the push, which clears it.
                            MenuPage.ShowAdminActivities = true;
                        }
                        else
                        {
                            ok = false;
                            // Same community invitation rule as the other paths.
                            if (Configs.HasCommunity &&
                                    Configs.IsUserLogged &&
                                    !Configs.GetCurrentUser().Community &&
                                    Configs.GetCurrentUser().community_avvisa)
                            {
                                lgPage.IsLoading = false;
                                Prometheus.IsDisplayingFormsAlert = true;
                                ok = await Prometheus.DisplayAlert(Resources.Strings.Get("entra_community"),
                                                       Configs.CommunityPopUpText,
                                                        Resources.Strings.Get("vai_community"),
                                                       Resources.Strings.Get("continua_navigazione"),
                                                       AlertKind.Success);

                                Prometheus.IsDisplayingFormsAlert = false;
                            }

                            if (ok)
                            {
                                var page = new Community.CommunityIntroPage().GetThemedPage();
                                ControllerPage.PushNewRootPage(page);
                            }
                            else
                            {
                                ControllerPage.ReturnToRootPage();
                            }
                        }

                    }

                    //check for social signup missing fields
                    HttpHelper helper2 = new HttpHelper();
                    // Same 100 ms pause; this check clears the loading state on result and error,
                    // and a failure shows the formatted error.
                    await Task.Delay(100);
                    helper2.Get<MissingFieldsHttpResponse>("api_user_fields_v2.php", new Dictionary<string, string> {
                        { "action", "check" }});
                    helper2.OnResult += async (s, ev) =>
                    {

                        var responseArgs = (HttpHelperEventArgs<MissingFieldsHttpResponse>)ev;
                        var responseMG = responseArgs.response;
                        lgPage.IsLoading = false;

                        if (responseMG.Success == 1)
                        {
                            var missingFields = responseMG.MissingFields;
                        }
                        else
                        {
                            lgPage.IsLoading = false;
                            await Prometheus.DisplayAlert($"{Valsaria.Resources.Strings.Get("Error")}!",
                                   responseMG.GetFormattedErrorMessage(),
                                "OK", AlertKind.Error);
                        }
                    };

                    helper2.OnError += (s, ev) =>
                    {
                        lgPage.IsLoading = false;
                        Prometheus.DisplayUnknownError();
                    };
                }
                else
                {
                    lgPage.IsLoading = false;
                    await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, "OK", AlertKind.Error);
                }
            };

            // A transport or server exception: HttpResponseException messages are shown as is, and
            // anything else gets the generic alert.
            http.OnError += async (sender, e) =>
            {
                if (e is HttpResponseException)
                {
                    lgPage.IsLoading = false;
                    await Prometheus.DisplayAlert(Strings.Get("Error"), e.Message, "OK", AlertKind.Error);
                }
                else
                {
                    lgPage.IsLoading = false;
                    await Prometheus.DisplayUnknownError();
                }

            };
        }

        //-------------------------------------------------------------Login with SKD----------------------------------------------------------
        public void InstantiateLoginServices()
        {
            if (_facebookLoginService == null)
            {
                // NewInstance asks DependencyService for a new instance rather than a shared one.
                _facebookLoginService = DependencyService.Get<ILoginService>(DependencyFetchTarget.NewInstance);
            }

            if (_facebookLoginService != null)
            {
                // Set SKD Events

                _facebookLoginService.LoggedInAttacched = true;
                // LoggedIn is cleared before the handler is added, so this page's handler is the
                // only one left on that instance.
                _facebookLoginService.LoggedIn = null;
                _facebookLoginService.LoggedIn += (sender, e) =>
                {
                    // An SDK login is always treated as Facebook here and uses loginPage as set by
                    // GetThemedPage.
                    SocialLoginWithSKD(LoginKind.Facebook, e.User, (BaseContentPage)this.loginPage);
                };

                _facebookLoginService.LoggedOutAttacched = true;
                // LoggedOut, Cancelled and Failed get empty handlers; for these events only the
                // Attacched flags and the subscriptions themselves are set.
                _facebookLoginService.LoggedOut += (sender, e) =>
                {
                };
                _facebookLoginService.CancelledAttacched = true;
                _facebookLoginService.Cancelled += (sender, e) =>
                {
                };
                _facebookLoginService.FailedAttacched = true;
                _facebookLoginService.Failed += (sender, e) =>
                {
                };
            }
        }


    }
}
