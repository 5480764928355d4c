/*
 * Confirms a new registration with a code sent by email, and can ask for the code to be sent
 * again. GetThemedPopup builds a send and a resend button of the bordered type and hands them,
 * with Email, to the themed FirstTheme popup. It keeps that popup in PopUpReturned, from which the
 * send handler reads the typed code. ValidateCode checks the code with the registration endpoint
 * and, on success, stores the login token and user and marks the user as logged in before closing
 * the popup. SendCode asks the same endpoint to mail a new code to Email. Both requests set the
 * app's loading flag and clear it in their result, error and exception paths.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prometheus.Admin.Tables;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Resources;
using Prometheus.Navigation;
using Prometheus.Popups;
using Prometheus.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Errors;
using Valsaria.Utils;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;

namespace Prometheus.Popups
{
    public class ConfirmRegPopup : IThemedPopup
    {
        public IList<global::Prometheus.Core.Entities.Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }

        /// <summary>
        /// Address the code goes to; SendCode sends it, and it is handed to the themed popup.
        /// </summary>
        public string Email {get; set;}
        public int Priority { get; set; }

        public ConfirmRegPopup(string email)
        {
            Email = email;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;

            // These buttons are MyBorderedButton instances and get no colours set here.
            List<global::Prometheus.FirstTheme.Popups.MyBorderedButton> Buttons = new List<global::Prometheus.FirstTheme.Popups.MyBorderedButton>();
            global::Prometheus.FirstTheme.Popups.MyBorderedButton buttonSend = new global::Prometheus.FirstTheme.Popups.MyBorderedButton();
            buttonSend.Text = "Invia";
            buttonSend.Clicked += (sender, e) =>
            {
                // Read from the themed popup when the button is clicked.
                string codice = ((global::Prometheus.FirstTheme.Popups.ConfirmRegPopup) PopUpReturned).Code;
                // Empty or whitespace-only input shows an alert and sends no request.
                if (!String.IsNullOrWhiteSpace(codice)) {
                    ValidateCode(codice);
                }
                else
                {
                    Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Specifica un codice", "OK", AlertKind.Error);
                }
            };
            Buttons.Add(buttonSend);

            global::Prometheus.FirstTheme.Popups.MyBorderedButton buttonResend = new global::Prometheus.FirstTheme.Popups.MyBorderedButton();
            // This button resends the code; this dialog has no cancel button.
            buttonResend.Text = "Reinvia Codice";
            buttonResend.Clicked += (sender, e) =>
            {
                // Each click starts a fresh request; nothing here limits how often that happens.
                SendCode();
            };
            Buttons.Add(buttonResend);

            PopUpReturned = new global::Prometheus.FirstTheme.Popups.ConfirmRegPopup(Buttons, Email);
            return PopUpReturned;
        }

        /// <summary>
        /// Asks for the code to be sent again to Email; a failed request clears the loading flag
        /// and shows an error.
        /// </summary>
        public async void SendCode() {
            try
            {
                // The request carries only the email and the send_code action.
                Dictionary<string, string> query_params = new Dictionary<string, string>();
                query_params["email"] = Email;
                query_params["action"] = "send_code";
                
                Prometheus.AppIsLoading = true;

                var model = new HttpHelper();
                model.Get<RegistrationHttpResponse>("api_user_register.php", query_params, null, true);
                model.OnResult += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    var responseArgs = ((HttpHelperEventArgs<RegistrationHttpResponse>) e);
                    var response = responseArgs.response;
                    // On failure the server's own error text is not shown; the user sees a generic
                    // message instead.
                    if (response.Success == 1)
                    {
                        Prometheus.DisplayAlert("Mail inviata", "Controlla la casella di posta", "OK", AlertKind.Success);
                    }
                    else
                    {
                        Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Si è verificato un errore", "OK", AlertKind.Error);
                    }
                };
                model.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError();
                };
            }
            catch (HttpResponseException ex)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(ex.Message, ex);
            }
            catch ( Exception ex)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(ex);
            }
        }

        /// <summary>
        /// Validates the emailed code.
        /// </summary>
        public async void ValidateCode(string Code)
        {
            try
            {
                Dictionary<string, string> query_params = new Dictionary<string, string>();
                // The code is always non-blank here, because the click handler checks it first.
                query_params["code"] = Code;
                // Only the code is sent with validate_code; Email is not part of this request.
                query_params["action"] = "validate_code";
                
                Prometheus.AppIsLoading = true;

                var model = new HttpHelper();
                model.Get<RegistrationHttpResponse>("api_user_register.php", query_params, null, true);
                model.OnResult += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    var responseArgs = ((HttpHelperEventArgs<RegistrationHttpResponse>) e);
                    var response = responseArgs.response;
                    if (response.Success == 1)
                    {
                        Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Great"), global::Prometheus.Resources.Strings.Get("RegistrationSuccess"), "OK", AlertKind.Success);
                        // The token, the user and the logged preference are all stored before
                        // OnDismiss runs, so a dismiss handler already sees the user as logged in.
                        Configs.Token = response.LoginToken;
                        Configs.SaveCurrentUser(response.User);
                        UserPreferences.Save("logged", true);
                        // Without a dismiss handler the user is still logged in, but the popup
                        // stays open and a generic error appears.
                        if (PopUpReturned.OnDismiss != null)
                        {
                            PopUpReturned.OnDismiss(this, new EventArgs());
                        }
                        else
                        {
                            Prometheus.DisplayUnknownError();
                        }
                    }
                    else
                    {
                        // Every failure reply shows the same invalid-code message, whatever the
                        // server's error says.
                        Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("Attention"), "Codice non valido", "OK", AlertKind.Error);
                    }
                };
                model.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError();
                };
            }
            catch (HttpResponseException ex)
            {
                // Only exceptions thrown while the request is being set up reach these catches.
                // They clear the loading flag that may have been set just before the request.
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(ex.Message, ex);
            }
            catch ( Exception ex)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(ex);
            }
        }
    }
}
