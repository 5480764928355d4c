/*
 * Sends user actions from the app to server endpoints and reacts to the replies: marking a
 * notification read, joining a candidature, and adding a product to the cart. It also plays sounds
 * and shows the queue-turn popup. Each request method puts its parameters in a string dictionary,
 * calls HttpHelper.Get, then subscribes OnResult and OnError handlers that show alerts, update the
 * badge or push pages. Static fields hold app-wide flags for calls, notifications and the checkout
 * queue. One shared audio player lets StopAudio halt whatever PlayAudio started.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Navigation;
using Prometheus.Product;
using Prometheus.Popups;
using Valsaria.Utils;
using Valsaria.UI.Pages;

namespace Prometheus
{
    public partial class Prometheus : global::Xamarin.Forms.Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
    {
        /// <summary>
        /// Static, so every instance of the application class shares this single lock object.
        /// </summary>
        public	static object locker = new object();

        /// <summary>
        /// Shape of a socket message: a type, two queue identifiers, and a title and message to
        /// display. The lower-case property names match the keys by name.
        /// </summary>
        public class JsonSocket
        {
            public string type { get; set; }

            public string id_coda_next { get; set; }
            public string id_coda_gestione { get; set; }

            public string title { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Tells api_notification_read.php that the element with this id and type has been read.
        /// The reply is not shown to the user and errors produce no message.
        /// </summary>
        public void SetPushLetta(string IdElemento, string Type)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["id_elemento"] = IdElemento;
            data["tipo"] = Type;

            HttpHelper send = new HttpHelper();
            send.Get<HttpResponse>("api_notification_read.php", data, null);

            send.OnResult += async (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;
            };

            send.OnError += (sender, e) =>
            {
            };
        }

        /// <summary>
        /// Sends a "join" action for a product booking to api_quatarel.php. On success it shows an
        /// alert that can open the candidatures page; otherwise it shows the server's error text,
        /// or a generic error if the request itself fails.
        /// </summary>
        public void QuatarelJoin(string IdPrenotazioneProdotto)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["id_prenotazioni_prodotti"] = IdPrenotazioneProdotto;
            data["action"] = "join";

            HttpHelper send = new HttpHelper();
            send.Get<HttpResponse>("api_quatarel.php", data, null);

            send.OnResult += async (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<HttpResponse>)e).response;

                // Success is an integer flag, and only the value 1 counts as success.
                if (response.Success == 1)
                {
                    var search = await DisplayAlert("Abbiamo ricevuto la tua candidatura", "Ti daremo un responso il prima possibile. Potrai gestire la tua candidatura nella sezione LE MIE CANDIDATURE", "LE MIE CANDIDATURE", global::Prometheus.Resources.Strings.Get("continua_navigazione"), AlertKind.Success);

                    if (search)
                    {
                        var newProductPage = new NewCandidaturePage();
                        var page = (newProductPage).GetThemedPage();
                        await ControllerPage.PushNewPage(page);
                    }
                }
                else
                {
                    await DisplayError(response.Error);
                }
            };

            send.OnError += async (sender, e) =>
            {
                await DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Asks api_add_item.php to add qta units of a product directly. On success the user gets
        /// tracking, a badge update, a toast and an offer to open the cart. On failure the reply
        /// flags choose between delivery preferences, an age check, an unavailability notice or a
        /// generic error.
        /// </summary>
        public void AddItemCart(string IdProdotto, string qta, bool maggiore_eta = false)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["id_prodotto"] = IdProdotto;
            data["quantita"] = qta;

            // The age flag is sent if the caller passes true or the user confirmed their age
            // earlier. For example, after one confirmation Configs.MaggioreEta stays true, so
            // later calls send maggiore_eta=1 without asking again.
            if (maggiore_eta || Configs.MaggioreEta)
                data["maggiore_eta"] = "1";

            data["action"] = "save_data_direct";

            HttpHelper send = new HttpHelper();
            send.Get<AddItemHttpResponse>("api_add_item.php", data, null);

            send.OnResult += async (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<AddItemHttpResponse>)e).response;

                if (response.Success == 1)
                {
                    // A go_to_book reply hands the product to AddToCart and returns, skipping
                    // tracking, the badge and the toast.
                    if (response.go_to_book)
                    {
                        AddToCart(IdProdotto);
                        return;
                    }

                    // The Facebook AddedToCart event is logged only when the server returns a
                    // product name.
                    if (!string.IsNullOrWhiteSpace(response.product))
                    {
                        FBAppEventName eventName = FBAppEventName.AddedToCart;
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("product", response.product);
                        parameters.Add("product_id", IdProdotto);
                        parameters.Add("quantity", qta);

                        FacebookTrackEvent(eventName, parameters);
                    }

                    NotificationManager.UpdateBadge();

                    string nome_carrello = "Prodotto aggiunto nel Carrello";
                    if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello))
                        nome_carrello = Configs.DicituraCarrello;

                    // The toast names the configured cart label when one is set. For example, with
                    // DicituraCarrello "X" it reads "Prodotto aggiunto. Vai a X".
                    DisplayToastMessage("Prodotto aggiunto. Vai a " + nome_carrello, 3000);

                    // The dialog and any page push are queued on the UI thread through
                    // BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        string message = string.Format("{0}! {1}", global::Prometheus.Resources.Strings.Get("ItemAdded"), global::Prometheus.Resources.Strings.Get("GoToCartQuestion"));
                        string accept = global::Prometheus.Resources.Strings.Get("GoToCart");

                        // A custom cart label replaces both the question and the accept button
                        // text with the ItemAdded2/GoToCart2 wording plus the label.
                        if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello))
                        {
                            message = string.Format("{0} {1}! {2} {3}", global::Prometheus.Resources.Strings.Get("ItemAdded2"), Configs.DicituraCarrello, global::Prometheus.Resources.Strings.Get("GoToCartQuestion2"), Configs.DicituraCarrello);
                            accept = string.Format("{0} {1}", global::Prometheus.Resources.Strings.Get("GoToCart2"), Configs.DicituraCarrello);
                        }

                        var search = await DisplayAlert(Valsaria.Resources.Strings.Get("Great"), message, accept, global::Prometheus.Resources.Strings.Get("ContinueBrowsing"), AlertKind.Success);

                        if (search)
                        {
                            var newProductPage = new NewCartPage();
                            var page = (newProductPage).GetThemedPage();
                            await ControllerPage.PushNewPage(page);
                        }
                    });

                }
                else
                {
                    // The loading state is cleared only on this failure path.
                    IsLoading = false;

                    // The failure flags are checked in this order, so set_preferences wins over
                    // maggiore_eta, which wins over not_available.
                    if (response.set_preferences)
                    {
                        // The delivery preferences page opens modally, with the bar colored from
                        // the first main and text colors.
                        var modalPage = new Valsaria.UI.Pages.NavigationPage(new FirstTheme.Product.PreferencesConsegna(true, false))
                        {
                            BarBackgroundColor = Configs.MainColors[0],
                            BarTextColor = Configs.TextColors[0]
                        };
                        ControllerPage.OpenModalPage(modalPage);
                    }
                    else if (response.maggiore_eta)
                    {
                        var answer = await DisplayAlert("ATTENZIONE", "Questo prodotto è riservato solo a persone maggiorenni", "Confermo di avere 18 anni o più", "Ho meno di 18 anni");

                        if (answer)
                        {
                            Configs.MaggioreEta = true;
                            // Retries with the age flag set. Because Configs.MaggioreEta is now
                            // true, the request carries maggiore_eta=1. If the user chooses the
                            // under-18 answer, nothing further happens.
                            AddItemCart(IdProdotto, qta, true);
                        }
                    }
                    else if (response.not_available)
                    {
                        DisplayAlert("Attenzione", response.Error, Valsaria.Resources.Strings.Get("Close"));
                    }
                    else
                        DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            send.OnError += async (sender, e) =>
            {
                await DisplayUnknownError(e);
            };
        }
          
        private static bool _isLoading = false;

        private static bool IsLoadingStatusChanging = false;
        private static bool IsShowingToastStatusChanging = false;

        public static bool IsDisplayingFormsAlert { get; set; } = false;

        /// <summary>
        /// Starts as an empty delegate, so raising it with no subscribers does not hit a null
        /// reference.
        /// </summary>
        public static EventHandler OrientationChanged { get; set; } = delegate { };

        public static bool SkipMissingFields = false;

        public static bool isVideoCallPageOpening = false;
        public static bool isCallPageOpening = false;
        public static bool isPresentedIncomingCall = false;

        public static bool isPresentedLostCall = false;

        public static bool HideNotifications = false;

        public static string last_call_id = null;

        public static string last_call_id_cancel = null;

        public static bool CloseAgora = false;

        public static bool CheckCall = false;

        public static bool inCall = false;

        public static bool PresentedPopupCoda = false;

        public static string idCoda = "";

        /// <summary>
        /// A single static player is shared by every sound, so loading a new file replaces the one
        /// currently loaded.
        /// </summary>
        private static ISimpleAudioPlayer playerAudio = CrossSimpleAudioPlayer.Current;
        
        /// <summary>
        /// Loads and starts a sound and returns its duration. It returns 0 when the load fails or
        /// the player reports it is already playing. With repeat true, the sound loops until
        /// StopAudio is called.
        /// </summary>
        public static double PlayAudio(string filename,bool repeat = false)
        {
            double lenght = 0;

            // Android sounds live in a Sounds folder. For example, "slotSpinSound.mp3" is loaded
            // as "Sounds/slotSpinSound.mp3".
            if (Device.RuntimePlatform == "Android")
            {
                filename = "Sounds/" + filename;
            }

            var loadSuccess = playerAudio.Load(filename);
            if (loadSuccess && playerAudio.IsPlaying == false)
            {
                lenght = playerAudio.Duration;
                playerAudio.Loop = repeat;
                playerAudio.Play();
            }

            return lenght;
        }
        
        public static void StopAudio()
        {
            playerAudio.Stop();
        }

        /// <summary>
        /// Shows the "your turn" popup with a looping sound, but only while no queue popup is
        /// presented. Accepting stops the sound, refreshes a queue page that is already on screen
        /// and, if redirect is true, opens a new queue page.
        /// </summary>
        public static async void TuoTurno(Popups.AcceptCancelTextPopup turnoTxtPopup,string title, string message, bool redirect = false)
        {
            if (PresentedPopupCoda == false)
            {
                // The flag is set before the await, so a second call made while this popup is open
                // returns at once.
                PresentedPopupCoda = true;
                PlayAudio("slotSpinSound.mp3", true);
                // A new popup replaces the one passed in, so the caller's instance is not the one
                // shown. The cancel label is empty.
                turnoTxtPopup = new AcceptCancelTextPopup(title, message, Valsaria.Resources.Strings.Get("Open"), "");

                var search = await DisplayTxtAlert(turnoTxtPopup, title, message, Valsaria.Resources.Strings.Get("Open"), "", AlertKind.Success);

                if (search)
                {
                    StopAudio();

                    var pageInCorso = GetPageOnScreen();
                    if (pageInCorso != null && pageInCorso is CodaCasse.CodaCassaPage)
                    {
                        // Clears the shared queue id before telling the visible queue page to
                        // refresh with "false".
                        idCoda = "";
                        ((CodaCasse.CodaCassaPage)pageInCorso).RefreshBackground("false");
                    }

                    if (redirect == true)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var newPage = new CodaCasse.CodaCassaPage(false);
                            await ControllerPage.PushNewPage(newPage);
                        });
                    }
                }
            }
        }
    }
}
