/*
 * Places an outgoing call by repeating the make_call_client request: once in the constructor, then
 * every 2 seconds from a timer until _finito is set. Each reply stores the call id, picture and
 * callee name, and then decides whether to open the call screen, report that no user is free, or
 * hang up. Chiudi is the single exit: it sets _finito, which stops both the timer and any late
 * replies, and then closes the modal.
 */
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Videocall.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// Rings an operator (admin false) or, for staff, the customer id on device. It polls
    /// make_call_client every 2 s, as the live's callback does, until the other side answers,
    /// nobody is free, the line is busy or 13 rounds pass; on answer the call screen opens.
    /// </summary>
    public class CallPage : LoadingPage
    {
        public bool isModal { get; set; }

        readonly bool _admin;
        readonly string _id;
        readonly string _device;
        readonly Label _stato;
        readonly Image _immagine;
        /// <summary>
        /// Empty until the first reply; later requests send the id the server returned, so they
        /// refer to the same call.
        /// </summary>
        string _idCall = "";
        /// <summary>
        /// Counts the requests sent, the first one included, and is incremented before the reply
        /// arrives.
        /// </summary>
        int _tentativi;
        bool _finito;

        public CallPage(bool admin, string id = null, string device = null)
        {
            _admin = admin;
            _id = id;
            _device = device;
            Title = Configs.ChiamaText;
            BackgroundColor = Color.White;

            _immagine = new Image { WidthRequest = 120, HeightRequest = 120, Aspect = Aspect.AspectFill, HorizontalOptions = LayoutOptions.Center };
            _stato = new Label { Text = "Chiamata in corso...", FontSize = 18, HorizontalTextAlignment = TextAlignment.Center };
            var riaggancia = new Button { Text = "Riaggancia", BackgroundColor = Color.Red, TextColor = Color.White };
            riaggancia.Clicked += (sender, e) => HangupgTask();

            InnerContent = new StackLayout { Padding = 30, Spacing = 20, VerticalOptions = LayoutOptions.Center, Children = { _immagine, _stato, new ActivityIndicator { IsRunning = true }, riaggancia } };

            Chiama();
            Device.StartTimer(System.TimeSpan.FromSeconds(2), () =>
            {
                // Returning false stops the timer, and so does the check after the call once a
                // reply has ended the call.
                if (_finito)
                    return false;
                Chiama();
                return !_finito;
            });
        }

        void Chiama()
        {
            _tentativi++;
            var http = new HttpHelper();
            http.OnResult += async (sender, e) =>
            {
                var result = ((HttpHelperEventArgs<CallHttpResponse>)e).response;
                // Requests can still be in flight when the call ends, so replies that arrive after
                // closing are ignored.
                if (_finito)
                    return;
                if (result.Success != 1)
                {
                    await Chiudi();
                    await Prometheus.DisplayError(result.Error);
                    return;
                }

                _idCall = result.id_call;
                if (!string.IsNullOrEmpty(result.immagine))
                    _immagine.Source = result.immagine;
                if (!string.IsNullOrEmpty(result.username))
                    _stato.Text = "Stai chiamando " + result.username;

                // start_call is checked first, so an answered call opens the call screen even if
                // busy is also set.
                if (result.start_call)
                {
                    await Chiudi();
                    Prometheus.isVideoCallPageOpening = true;
                    if (_admin)
                        VideocallHelper.OpenAdminCallPage(result.id_call);
                    else
                        VideocallHelper.OpenUserCallPage(result.id_call);
                }
                else if (result.no_user)
                {
                    await Chiudi();
                    await Prometheus.DisplayError("Nessun utente disponile");
                }
                else if (result.busy || _tentativi > 12)
                {
                    HangupgTask();
                }
            };
            // A network error closes the page with no message shown.
            http.OnError += async (sender, e) => await Chiudi();

            // On the first request, call_id is an empty string.
            var query = new Dictionary<string, string> { { "action", "make_call_client" }, { "call_id", _idCall } };
            if (_id != null)
                query["id_utente"] = _id;
            if (_device != null)
                query["device"] = _device;
            http.Get<CallHttpResponse>("api_videocall_utils.php", query);
        }

        /// <summary>
        /// Stops ringing, cancels the call on the server when it already has an id, and closes.
        /// </summary>
        public async void HangupgTask()
        {
            // Guards against a second hangup, for example a button tap after a busy reply has
            // already closed the page.
            if (_finito)
                return;
            // With no call id yet, there is nothing to cancel on the server, so the page only
            // closes locally.
            if (!string.IsNullOrEmpty(_idCall))
            {
                var http = new HttpHelper();
                http.Get<CallHttpResponse>("api_videocall_utils.php", new Dictionary<string, string>
                {
                    { "action", "cancel_call_client" },
                    { "call_id", _idCall },
                    { "recall", "0" },
                    { "device_tocall", _device }
                });
            }
            await Chiudi();
        }

        async System.Threading.Tasks.Task Chiudi()
        {
            // Set first so the timer and any pending reply handlers stop before the awaits yield.
            _finito = true;
            Prometheus.isCallPageOpening = false;
            ControllerPage.ResetCustomControllerPage();
            await ControllerPage.CloseModalPage();
        }
    }
}
