/*
 * Builds the themed password-reset page and sends the entered email address to
 * api_user_reset_password.php when the reset button is pressed. SendForm rejects a blank address
 * with an alert, turns on loading and posts the email, then reacts through the HTTP helper's
 * events. On success it shows a confirmation and pops the page; on failure it shows the server's
 * error text, or a generic error when there is none. The built page is kept in the page property
 * so the handler can read EmailText when the button is pressed.
 */
using System;
using Prometheus.FirstTheme.Resources;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Valsaria.Utils;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using PEntry = Prometheus.UI.Widgets.PEntry;
using PLabelBold = Prometheus.UI.Widgets.PLabelBold;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.User
{
    public class ResetPasswordPage : IThemedPage
    {
        public LoadingPage page { get; set; }

        public Xamarin.Forms.Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                case 1:
                default:
                    page = new FirstTheme.User.ResetPasswordPage();
                    ((FirstTheme.User.ResetPasswordPage) page).ResetBtnPressed +=
                        delegate(object sender, EventArgs e) {
                            SendForm(((FirstTheme.User.ResetPasswordPage) page).EmailText, page);
                        };
                    return page;
            }
        }

        public async void SendForm(string email, LoadingPage currentPage)
        {
            // Whitespace-only input counts as empty. Nothing is sent, and loading is never turned
            // on.
            if (string.IsNullOrWhiteSpace(email))
            {
                await Prometheus.DisplayAlert(Strings.Get("Error"), Strings.Get("RequiredFieldsError"),
                    Strings.Get("Close"), AlertKind.Error);
                return;
            }
            try
            {
                HttpHelper http = new HttpHelper();
                // No query parameters are used; the email travels only in the POST body.
                var get = new System.Collections.Generic.Dictionary<string, string>
                {
                };
                var post = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"email", email}
                };
                currentPage.IsLoading = true;
                // Any transport error clears loading and shows the generic error without details.
                http.OnError += async delegate
                {
                    currentPage.IsLoading = false;
                    await Prometheus.DisplayUnknownError();
                };
                http.Post<HttpResponse>("api_user_reset_password.php", get, post);

                http.OnResult += async delegate(object sender, EventArgs e)
                {
                    currentPage.IsLoading = false;
                    HttpHelperEventArgs<HttpResponse> args = (HttpHelperEventArgs<HttpResponse>) e;
                    HttpResponse hr = args.response;
                    // After the success alert is closed, PopBack(true) leaves the reset page.
                    if (hr.Success == 1)
                    {
                        await currentPage.DisplayAlert(Resources.Strings.Get("Great"), Resources.Strings.Get("SuccessPWD"), Strings.Get("Close"));
                        ControllerPage.PopBack(true);
                    }
                    else if (string.IsNullOrWhiteSpace(hr.Error))
                    {
                        // A failure that has no Error text falls back to the generic error.
                        await Prometheus.DisplayUnknownError();
                    }
                    else
                    {
                        await Prometheus.DisplayError(hr.Error);
                    }
                };
            }
            catch (Exception e)
            {
                // Only exceptions thrown while the request is being set up land here. Exceptions
                // inside the async handlers run later and never reach this catch.
                currentPage.IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            }
        }
    }
}
