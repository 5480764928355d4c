/*
 * Builds the themed registration page and drives its submission. The submit handler validates the
 * form and turns the fields into POST values. When a disclaimer is configured, the user must
 * accept it before the values are posted to api_user_register.php. On success the flow either
 * shows a blocking confirmation popup when RegConfirm is set and resets the session after it is
 * dismissed, or logs the user in at once from the returned token and user and then returns to the
 * root page. Server rejections appear in an alert, and transport errors go to the shared error
 * display.
 */
using System;
using System.Collections.Generic;
using Prometheus.FirstTheme.Resources;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Popups;
using Prometheus.Resources;
using Prometheus.User.Popups;
using Valsaria.Errors;
using Valsaria.Utils;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.User {
    public class RegistrationPage : IThemedPage {

        #region Private Methods

        /// <summary>
        /// Results arrive only through the OnResult and OnError handlers below. Each handler clears
        /// the loading state set here.
        /// </summary>
        private async void _sendRegistration(FirstTheme.User.RegistrationPage registrationPage, Dictionary<string, string> postParams) {
            registrationPage.IsLoading = true;
            Dictionary<string, string> get = new Dictionary<string, string> {
                {"action", "register"}
            };

            // Configs.ParamCodiceAmico is added to the caller's dictionary as param_amico only
            // when it holds non-whitespace text.
            if (!string.IsNullOrWhiteSpace(Configs.ParamCodiceAmico)) {
                postParams["param_amico"] = Configs.ParamCodiceAmico;
            }
            HttpHelper http = new HttpHelper();
            http.JsonPost<RegistrationHttpResponse>("api_user_register.php", get, postParams);

            http.OnResult += async delegate (object sender, EventArgs e) {
                registrationPage.IsLoading = false;
                HttpHelperEventArgs<RegistrationHttpResponse> args = (HttpHelperEventArgs<RegistrationHttpResponse>)e;
                RegistrationHttpResponse rhr = args.response;
                // Only Success == 1 counts as registered. Any other value is shown through
                // GetFormattedErrorMessage, and the page stays open for another attempt.
                if (rhr.Success == 1) {
                    if (Configs.RegConfirm) {
                         // postParams must contain an email key here, or the indexer throws
                         // KeyNotFoundException.
                         IPopup access = new ConfirmRegPopup(postParams["email"]).GetThemedPopup();
                         access.isBlocking = true;
                         ((IPopupHelper)Xamarin.Forms.Application.Current).RegisterPopup(access);
                         // The configuration reload, menu refresh and return to root run only
                         // after the user closes the blocking confirmation popup.
                         access.OnDismiss += async delegate (object s, EventArgs a) {
                             Configs.Initialize();
                             Prometheus.SkipMissingFields = false;
                             ControllerPage.RefreshMenu();
                             ControllerPage.ReturnToRootPage();
                             ControllerPage.AsyncInitialization();
                         };
                    } else {
                        // Without a confirmation step the account is logged in immediately. The
                        // token, the user and the logged flag are stored before the success alert
                        // is awaited.
                        Configs.Token = rhr.LoginToken;
                        Configs.SaveCurrentUser(rhr.User);
                        UserPreferences.Save("logged", true);
                        await registrationPage.DisplayAlert(Resources.Strings.Get("Great"), Resources.Strings.Get("RegistrationSuccess"), Strings.Get("Close"));
                        Prometheus.SkipMissingFields = false;
                        // Navigation is queued on the main thread. A user whose id_agente is
                        // greater than 0 gets ReturnToRootPage(true, true), and any other user
                        // gets the default call.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                            ControllerPage.RefreshMenu();
                            if (Configs.GetCurrentUser().id_agente > 0) {
                                ControllerPage.ReturnToRootPage(true, true);
                            }
                            else {
                                ControllerPage.ReturnToRootPage();
                            }
                        });
                        // These calls follow the queued block without waiting for it, so they may
                        // run before the menu refresh and navigation.
                        Configs.Initialize();
                        ControllerPage.AsyncInitialization();
                    }
                    // The completed-registration event goes to Facebook in both success branches,
                    // with currency EUR.
                    FBAppEventName NAME = FBAppEventName.CompletedRegistration;
                    Dictionary<string, object> eventFB = new Dictionary<string, object>();
                    eventFB.Add("currency", "EUR");
                    Prometheus.FacebookTrackEvent(NAME, eventFB);
                }
                else {
                    await registrationPage.DisplayAlert(Strings.Get("Error") + "!", rhr.GetFormattedErrorMessage(), "OK");
                }
            };
            // HttpResponseException messages are shown directly; any other exception gets the
            // generic error display.
            http.OnError += delegate (object sender, Exception e) {
                registrationPage.IsLoading = false;
                if (e is HttpResponseException) {
                    registrationPage.IsLoading = false;
                    Prometheus.DisplayError(e.Message, e);
                } else {
                    registrationPage.IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                }
            };
        }

        /// <summary>
        /// When Configs.Disclaimer has text, the registration is posted only if the popup returns
        /// true; a false result drops the submission and nothing is sent. A blank disclaimer posts
        /// straight away.
        /// </summary>
        private void _checkDisclaimer(FirstTheme.User.RegistrationPage registrationPage, Dictionary<string, string> postParams) {
            if (!string.IsNullOrWhiteSpace(Configs.Disclaimer)) {
                IPopupForResult<bool> disclaimer = Instantiator.GetThemedPopup<DisclaimerPopup, bool>(new object[] { Configs.Disclaimer });
                disclaimer.OnResult += delegate (object sender, OnPopupResultEventArgs<bool> args) {
                    if (args.Result) {
                        _sendRegistration(registrationPage, postParams);
                    }
                };

                ControllerPage.ShowPopup(disclaimer);
            } else {
                _sendRegistration(registrationPage, postParams);
            }
        }

        /// <summary>
        /// Reads the page values again and, when data_nascita is blank, needs a true answer from
        /// the age-check popup before the disclaimer step; a filled date goes straight on. The
        /// dictionary must contain data_nascita, or the indexer throws.
        /// </summary>
        private void _checkAge(FirstTheme.User.RegistrationPage registrationPage, IList<Valsaria.UI.Forms.ITaggedField> fields) {
            Dictionary<string, string> postParams = registrationPage.FieldsToDictionary();
            if (string.IsNullOrWhiteSpace(postParams["data_nascita"])) {
                IPopupForResult<bool> age = Instantiator.GetThemedPopup<AdultCheckPopup, bool>(new object[0]);
                age.OnResult += delegate (object sender, OnPopupResultEventArgs<bool> args) {
                    if (args.Result) {
                        _checkDisclaimer(registrationPage, postParams);
                    }
                };

                ControllerPage.ShowPopup(age);
            } else {
                _checkDisclaimer(registrationPage, postParams);
            }
        }

        #endregion

        #region Public Methods
        public Xamarin.Forms.Page GetThemedPage(params object[] args) {
            switch (Configs.CurrentTheme) {
                case 1:
                default:
                    // Every theme value builds the first theme's page and passes the navigation
                    // args through unchanged.
                    FirstTheme.User.RegistrationPage firstThemeRegistrationPage = new FirstTheme.User.RegistrationPage(args);
                    firstThemeRegistrationPage.Title = FirstTheme.Resources.Strings.Get("RegistrationSubmitButtonLabel");

                    firstThemeRegistrationPage.RegistrationSubmitButtonClicked += (sender, eventArgs) => {
                        // An invalid form shows the check message in an alert, and nothing is
                        // sent.
                        Valsaria.UI.Forms.CheckResult checkResult = firstThemeRegistrationPage.CheckFields();
                        if (checkResult.IsValid) {
                            Dictionary<string, string> postParams = firstThemeRegistrationPage.FieldsToDictionary();
                            _checkDisclaimer(firstThemeRegistrationPage, postParams);
                        } else {
                            firstThemeRegistrationPage.DisplayAlert(Strings.Get("Error") + "!", $"{checkResult.Message}.", "OK");
                        }
                    };

                    return firstThemeRegistrationPage;
            }

        }
        #endregion
    }

}
