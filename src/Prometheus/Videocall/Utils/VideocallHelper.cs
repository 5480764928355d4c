/*
 * Opens the app's video call and live video screens once the server has supplied Agora session
 * data. Each Open method builds three callbacks and hands them to a matching fetch method. The
 * success callback opens a modal page, the error callback relays to the caller, and the no-network
 * callback shows a warning first. Each fetch method checks connectivity, raises the global loading
 * flag, sends a GET to api_videocall_utils.php with its own action, and checks the response. A
 * valid response is copied into the static AgoraConsts before success runs, so those values are
 * already current when the page is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.UtilityPages;
using Prometheus.Videocall.Utils;
using Prometheus.Videocall.ViewModels;
using Prometheus.Videocall.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;
using Color = System.Drawing.Color;
using Page = Xamarin.Forms.Page;

namespace Prometheus.Videocall.Utils
{
    /// <summary>
    /// Holds no state of its own; all shared state it touches lives in AgoraConsts and in flags on
    /// Prometheus.
    /// </summary>
    public static class VideocallHelper
    {

        /// <summary>
        /// Fetches the general variables (action get_variables) and, on success, opens RoomPage
        /// inside a navigation page. Either callback may be null, since every call site uses
        /// ?.Invoke.
        /// </summary>
        public static void OpenUserVideoCallPage(Action onCompletion = null, Action onError = null)
        {
            // The response argument is not read here; the checked values reach the app through
            // AgoraConsts, which GetAgoraVariables fills before invoking this delegate.
            Action<AgoraVariablesHttpResponse> onSuccess = async (response) =>
            {
                var page = new RoomPage(new RoomViewModel());
                // The bar colors come from the first entry of Configs.MainColors and
                // Configs.TextColors. onCompletion runs only after the modal open has been
                // awaited.
                await ControllerPage.OpenModalPage(new Valsaria.UI.Pages.NavigationPage(page) 
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                });
                onCompletion?.Invoke();
            };

            // The exception is dropped, so the caller learns only that the attempt failed, not
            // why.
            Action<Exception> onErrorR = async (ex) =>
            {
                onError?.Invoke();
            };

            // These lambdas are async void delegates, so the fetch method does not wait for them.
            // onError fires only after the warning dialog's await completes.
            Action noNetwork = async () =>
            {
                await Prometheus.DisplayWarning("Hai bisogno di una connessione internet attiva per usare questa funzionalità. Controlla la tua connessoine e riprova.");

                onError?.Invoke();
            };

            // Returns at once; the outcome arrives later through the HttpHelper events wired
            // inside the fetch method.
            GetAgoraVariables(onSuccess, onErrorR, noNetwork);
        }

        /// <summary>
        /// call_id goes both to the server request and to UserCallModel, while open_live is passed
        /// only to the model.
        /// </summary>
        public static void OpenUserCallPage(string call_id, bool open_live = false, Action onCompletion = null, Action onError = null)
        {
            Action<AgoraVariablesHttpResponse> onSuccess = async (response) =>
            {
                var page = new Views.UserCall(new UserCallModel(call_id, open_live));
                await ControllerPage.OpenModalPage(new Valsaria.UI.Pages.NavigationPage(page)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                });
                onCompletion?.Invoke();
            };

            Action<Exception> onErrorR = async (ex) =>
            {
                onError?.Invoke();
            };

            Action noNetwork = async () =>
            {
                await Prometheus.DisplayWarning("Hai bisogno di una connessione internet attiva per usare questa funzionalità. Controlla la tua connessoine e riprova.");

                onError?.Invoke();
            };

            GetAgoraVariablesStartCallUser(call_id, onSuccess, onErrorR, noNetwork);
        }

        /// <summary>
        /// profile and quality are passed only to LiveVideoModel. The page is opened without a
        /// navigation page wrapper, so no bar colors apply here.
        /// </summary>
        public static void OpenAdminVideoCallPage(VideoAgoraProfile profile, string quality, Action onCompletion = null, Action onError = null)
        {
            Action<AgoraVariablesHttpResponse> onSuccess = async (response) =>
            {
                var page = new Views.LiveVideo(new LiveVideoModel(profile, quality));
                await ControllerPage.OpenModalPage(page);
                onCompletion?.Invoke();
            };

            Action<Exception> onErrorR = async (ex) =>
            {
                onError?.Invoke();
            };

            Action noNetwork = async () =>
            {
                await Prometheus.DisplayWarning("Hai bisogno di una connessione internet attiva per usare questa funzionalità. Controlla la tua connessoine e riprova.");

                onError?.Invoke();
            };

            GetAgoraVariablesStartVideoLive(onSuccess, onErrorR, noNetwork);
        }

        public static void OpenAdminCallPage(string call_id, bool open_live = false, Action onCompletion = null, Action onError = null)
        {
            Action<AgoraVariablesHttpResponse> onSuccess = async (response) =>
            {
                // The admin call page always uses the fixed Portrait480P profile, whatever the
                // caller passes.
                var page = new Views.AdminCall(new AdminCallModel(call_id, open_live, VideoAgoraProfile.Portrait480P));
                await ControllerPage.OpenModalPage(new Valsaria.UI.Pages.NavigationPage(page)
                {
                    BarBackgroundColor = Configs.MainColors[0],
                    BarTextColor = Configs.TextColors[0]
                });
                onCompletion?.Invoke();
            };

            Action<Exception> onErrorR = async (ex) =>
            {

                onError?.Invoke();
            };

            Action noNetwork = async () =>
            {
                await Prometheus.DisplayWarning("Hai bisogno di una connessione internet attiva per usare questa funzionalità. Controlla la tua connessione e riprova.");

                onError?.Invoke();
            };

            GetAgoraVariablesStartCallAdmin(call_id, onSuccess, onErrorR, noNetwork);
        }
        /// <summary>
        /// Only NetworkAccess.Internet counts as online; ConstrainedInternet, Local, None and
        /// Unknown all go to noNetwork without any request.
        /// </summary>
        public static void GetAgoraVariables(Action<AgoraVariablesHttpResponse> onSuccess, Action<Exception> onError, Action noNetwork)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess == NetworkAccess.Internet)
            {
                // The loading flag is set before the request and cleared first thing in both the
                // OnResult and OnError handlers.
                Prometheus.AppIsLoading = true;

                // A new HttpHelper is created per call, and both handlers are attached before Get
                // is issued.
                var httpClient = new HttpHelper();
                httpClient.OnResult += async (sender, e) =>
                {
                    // The hard cast assumes the result args are HttpHelperEventArgs of this
                    // response type; any other args type would throw InvalidCastException.
                    var g = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                    AgoraVariablesHttpResponse response = g.response;

                    Prometheus.AppIsLoading = false;

                    // A response counts as usable only when Success is 1, CurrentVideoLive has
                    // non-blank AppID, ChannelName, Token and RtmChannelName, and UserToken has
                    // non-blank ChannelName and Token. CurrentStreams is not checked and may be
                    // null. For example, Success 1 with UserToken.Token "" falls to the next
                    // branch.
                    if (response.Success == 1 && response.CurrentVideoLive != null && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.AppID) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.ChannelName) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.Token) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.RtmChannelName) && response.UserToken != null && !string.IsNullOrWhiteSpace(response.UserToken.ChannelName) && !string.IsNullOrWhiteSpace(response.UserToken.Token))
                    {
                        // Shared state is written before onSuccess so the page built in the
                        // callback sees the new session.
                        AgoraConsts.CurrentVideoLive = response.CurrentVideoLive;
                        AgoraConsts.CurrentStreams = response.CurrentStreams;
                        AgoraConsts.UserToken = response.UserToken;
                        onSuccess?.Invoke(response);
                    }
                    else if (response.Success == 1)
                    {
                        // Success is 1 but the data is incomplete: the opening flag is reset and
                        // the caller gets an error carrying Configs.TestoLive, with no dialog
                        // shown.
                        Prometheus.isVideoCallPageOpening = false;
                        var ex = new Exception(Configs.TestoLive);
                        onError?.Invoke(ex);
                        // After the caller's onError runs, the root page is replaced with the
                        // homelivevideo block page.
                        Xamarin.Forms.Page openPage = new DynamicBlockPage(null, "homelivevideo", "0", "", true).GetThemedPage();
                        ControllerPage.PushNewRootPage(openPage);
                    }
                    else
                    {
                    
                        // Success is not 1: the server's Error text is shown through DisplayError
                        // and awaited before onError, then the same homelivevideo navigation
                        // follows.
                        Prometheus.isVideoCallPageOpening = false;
                        var ex = new Exception(response.Error);
                        await Prometheus.DisplayError(response.Error, ex);
                        onError?.Invoke(ex);

                        Xamarin.Forms.Page openPage = new DynamicBlockPage(null, "homelivevideo", "0", "", true).GetThemedPage();
                        ControllerPage.PushNewRootPage(openPage);
                    }
                };

                // On a transport error, only the loading flag is cleared and the exception passed
                // on. No dialog or navigation happens, and isVideoCallPageOpening is left
                // unchanged.
                httpClient.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    onError?.Invoke(e);
                };

                // Sends only the action parameter get_variables.
                httpClient.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>() {
                    { "action", "get_variables" }
                });
            }
            else
            {
                noNetwork?.Invoke();
            }
        }

        /// <summary>
        /// Same check as GetAgoraVariables, but failures show a warning and never navigate or reset
        /// isVideoCallPageOpening.
        /// </summary>
        public static void GetAgoraVariablesStartCallUser(string call_id, Action<AgoraVariablesHttpResponse> onSuccess, Action<Exception> onError, Action noNetwork)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess == NetworkAccess.Internet)
            {
                Prometheus.AppIsLoading = true;

                var httpClient = new HttpHelper();
                httpClient.OnResult += async (sender, e) =>
                {
                    var g = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                    AgoraVariablesHttpResponse response = g.response;

                    Prometheus.AppIsLoading = false;

                    if (response.Success == 1 && response.CurrentVideoLive != null && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.AppID) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.ChannelName) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.Token) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.RtmChannelName) && response.UserToken != null && !string.IsNullOrWhiteSpace(response.UserToken.ChannelName) && !string.IsNullOrWhiteSpace(response.UserToken.Token))
                    {
                        AgoraConsts.CurrentVideoLive = response.CurrentVideoLive;
                        AgoraConsts.CurrentStreams = response.CurrentStreams;
                        AgoraConsts.UserToken = response.UserToken;
                        onSuccess?.Invoke(response);
                    }
                    else
                    {
                        // Both branches do the same thing: they show response.Error as a warning
                        // and pass it on as an exception.
                        if (response.Success == 1)
                        {
                            var ex = new Exception(response.Error);
                            await Prometheus.DisplayWarning(response.Error);
                            onError?.Invoke(ex);

                        }
                        else
                        {
                            var ex = new Exception(response.Error);
                            await Prometheus.DisplayWarning(response.Error);
                            onError?.Invoke(ex);
                        }
                    }
                };

                httpClient.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    onError?.Invoke(e);
                };

                // call_id is sent alongside the action so the server can tie the variables to that
                // call.
                httpClient.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>() {
                    { "action", "get_variables_user_call" },
                    { "call_id", call_id }
                });
            }
            else
            {
                noNetwork?.Invoke();
            }
        }

        /// <summary>
        /// Same check, but success also stores HasRTMP and RTMPurl, which the other fetch methods
        /// leave unchanged.
        /// </summary>
        public static void GetAgoraVariablesStartVideoLive(Action<AgoraVariablesHttpResponse> onSuccess, Action<Exception> onError, Action noNetwork)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess == NetworkAccess.Internet)
            {
                Prometheus.AppIsLoading = true;

                var httpClient = new HttpHelper();
                httpClient.OnResult += async (sender, e) =>
                {
                    var g = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                    AgoraVariablesHttpResponse response = g.response;

                    Prometheus.AppIsLoading = false;

                    if (response.Success == 1 && response.CurrentVideoLive != null && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.AppID) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.ChannelName) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.Token) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.RtmChannelName) && response.UserToken != null && !string.IsNullOrWhiteSpace(response.UserToken.ChannelName) && !string.IsNullOrWhiteSpace(response.UserToken.Token))
                    {
                        AgoraConsts.CurrentVideoLive = response.CurrentVideoLive;
                        AgoraConsts.CurrentStreams = response.CurrentStreams;
                        AgoraConsts.UserToken = response.UserToken;
                        AgoraConsts.HasRTMP = response.HasRTMP;
                        AgoraConsts.RTMPurl = response.RTMPurl;
                        onSuccess?.Invoke(response);
                    }
                    else
                    {
                        // Incomplete data with Success 1 shows Configs.TestoLive as a warning. Any
                        // other failure goes through DisplayError with the server's Error text.
                        if (response.Success == 1)
                        {
                            var ex = new Exception(Configs.TestoLive);
                            await Prometheus.DisplayWarning(Configs.TestoLive);
                            onError?.Invoke(ex);
                        }
                        else
                        {
                            var ex = new Exception(response.Error);
                            await Prometheus.DisplayError(response.Error, ex);
                            onError?.Invoke(ex);
                        }
                    }
                };

                httpClient.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    onError?.Invoke(e);
                };

                httpClient.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>() {
                    { "action", "start_live" }
                });
            }
            else
            {
                noNetwork?.Invoke();
            }
        }

        /// <summary>
        /// Every failure path here, including transport errors, clears isPresentedIncomingCall; the
        /// success path leaves that flag as it was.
        /// </summary>
        public static void GetAgoraVariablesStartCallAdmin(string call_id, Action<AgoraVariablesHttpResponse> onSuccess, Action<Exception> onError, Action noNetwork)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess == NetworkAccess.Internet)
            {
                Prometheus.AppIsLoading = true;

                var httpClient = new HttpHelper();
                httpClient.OnResult += async (sender, e) =>
                {
                    var g = (HttpHelperEventArgs<AgoraVariablesHttpResponse>)e;
                    AgoraVariablesHttpResponse response = g.response;

                    Prometheus.AppIsLoading = false;

                    if (response.Success == 1 && response.CurrentVideoLive != null && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.AppID) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.ChannelName) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.Token) && !string.IsNullOrWhiteSpace(response.CurrentVideoLive.RtmChannelName) && response.UserToken != null && !string.IsNullOrWhiteSpace(response.UserToken.ChannelName) && !string.IsNullOrWhiteSpace(response.UserToken.Token))
                    {
                        AgoraConsts.CurrentVideoLive = response.CurrentVideoLive;
                        AgoraConsts.CurrentStreams = response.CurrentStreams;
                        AgoraConsts.UserToken = response.UserToken;
                        onSuccess?.Invoke(response);
                    }
                    else
                    {
                        if (response.Success == 1)
                        {
                            // Incomplete data with Success 1 is shown as a warning, while a
                            // Success other than 1 uses DisplayError; both carry response.Error.
                            Prometheus.isPresentedIncomingCall = false;
                            var ex = new Exception(response.Error);
                            await Prometheus.DisplayWarning(response.Error);
                            onError?.Invoke(ex);
                        }
                        else
                        {
                            Prometheus.isPresentedIncomingCall = false;
                            var ex = new Exception(response.Error);
                            await Prometheus.DisplayError(response.Error, ex);
                            onError?.Invoke(ex);
                        }
                    }
                };

                httpClient.OnError += (sender, e) =>
                {
                    // The flag is cleared here as well, so a failed request leaves
                    // isPresentedIncomingCall false whichever way it fails.
                    Prometheus.isPresentedIncomingCall = false;
                    Prometheus.AppIsLoading = false;
                    onError?.Invoke(e);
                };

                // Sends action start_call_admin together with call_id.
                httpClient.Get<AgoraVariablesHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>() {
                    { "action", "start_call_admin" },
                    { "call_id", call_id }
                });
            }
            else
            {
                noNetwork?.Invoke();
            }
        }
    }
}
