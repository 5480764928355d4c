using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Activity;
using Prometheus.Core;
using Prometheus.Navigation;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Xamarin.Forms;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.Helpers
{
    /// <summary>
    /// Runs an action only for a logged-in user. A logged-out user is asked to log in first; the
    /// login popup runs the action once the login succeeds.
    /// </summary>
    public static class GenericHelpers
    {
        /// <summary>
        /// Without force, or with a user already logged in, loginDone runs at once. Otherwise the
        /// message (LoggedInError when empty) asks for a login: declining runs onCancel, accepting
        /// opens the login popup, whose successful dismissal runs loginDone.
        /// </summary>
        public static async Task CheckLogin(Action loginDone, bool force = true, Action onCancel = null, string message = null)
        {
            if (Configs.IsUserLogged || !force)
            {
                loginDone?.Invoke();
                return;
            }

            var login = await Prometheus.DisplayAlert(Strings.Get("Warning"),
                                                      string.IsNullOrWhiteSpace(message) ? Strings.Get("LoggedInError") : message,
                                                      "Login", Strings.Get("Cancel"), AlertKind.Generic);
            if (!login)
            {
                onCancel?.Invoke();
                return;
            }

            var loginPage = new LoginPage("") { IsPopup = true };
            var popup = (IPopup)loginPage.GetThemedPage();
            // The login page raises OnDismiss with arguments only after a successful login.
            popup.OnDismiss += (sender, e) =>
            {
                if (e != null)
                    loginDone?.Invoke();
                else
                    onCancel?.Invoke();
            };
            ControllerPage.ShowPopup(popup);
        }

        /// <summary>
        /// Pushes the page through the login check.
        /// </summary>
        public static Task CheckLogin(Page page, bool force)
        {
            return CheckLogin(() => ControllerPage.PushNewPage(page), force);
        }

        /// <summary>
        /// Builds and pushes the themed page; a login is always required.
        /// </summary>
        public static Task CheckLoginRequired(IThemedPage page)
        {
            return CheckLogin(() => ControllerPage.PushNewPage(page.GetThemedPage()), true);
        }

        /// <summary>
        /// The community is open only to logged-in users of an activity that has one. A user who
        /// is not a member yet joins it first (api_community.php join); the user data is then
        /// reloaded, so the menu shows the community's pages, before the action runs.
        /// </summary>
        public static void CheckCommunity(Action action)
        {
            CheckLogin(() =>
            {
                if (!Configs.HasCommunity)
                    Prometheus.DisplayUnknownError();
                else if (Configs.GetCurrentUser() != null && Configs.GetCurrentUser().Community)
                    action?.Invoke();
                else
                    JoinCommunity(action);
            });
        }

        static void JoinCommunity(Action action)
        {
            Prometheus.AppIsLoading = true;
            var helper = new HttpHelper();
            helper.Post<HttpResponse>("api_community.php", new Dictionary<string, string> { { "action", "join" } });
            helper.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;
                if (response.Success != 1)
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayError(response.Error);
                    return;
                }
                Prometheus.LoadUserData(data => Device.BeginInvokeOnMainThread(() =>
                {
                    Prometheus.AppIsLoading = false;
                    action?.Invoke();
                }), ex =>
                {
                    Device.BeginInvokeOnMainThread(() => Prometheus.AppIsLoading = false);
                    Prometheus.DisplayUnknownError(ex);
                });
            };
            helper.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
