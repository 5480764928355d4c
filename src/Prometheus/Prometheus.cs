/*
 * Sets up and runs the app's lifecycle: on construction it picks a first-load or themed main page,
 * and on start it requests permissions, starts location and user data, updates the badge and
 * starts AppCenter and the websocket. Static members give other code access to the single current
 * instance and its MainPage, the app status and the loading state of the page on screen. The
 * websocket handler sends incoming messages to queue and cashier pages or alerts by message type.
 * Reconnections re-announce this device through SendSocket. Sleep, resume and chat refresh act on
 * whichever page is on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Valsaria.UI.Pages;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prometheus.Core.Social.Facebook;
using Prometheus.Popups;
using Prometheus.Navigation;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Prometheus
{
    public partial class Prometheus : Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
    {
        const string AppCenterIosAppId = "<appcenter-ios-app-id>";
        const string AppCenterAndroidAppId = "<appcenter-android-app-id>";

        /// <summary>
        /// Set from the constructor argument; the parameterless constructor passes true.
        /// </summary>
        bool _startLocationService;
        IMyLocation _loc;
        AcceptCancelTextPopup callTxtPopup;
        /// <summary>
        /// Static so the static socket handler can pass it to TuoTurno.
        /// </summary>
        public static AcceptCancelTextPopup turnoTxtPopup;
        bool logoutRequested;
        bool isTimerRunning;
        Valsaria.Services.Social.Facebook.IShareService _fbShareService { get; set; } = DependencyService.Get<Valsaria.Services.Social.Facebook.IShareService>();
        Valsaria.Services.Social.Google.IShareService _gplusShareService { get; set; } = DependencyService.Get<Valsaria.Services.Social.Google.IShareService>(DependencyFetchTarget.GlobalInstance);
        static IEventService _fbTrackService { get; set; }
        /// <summary>
        /// Set by the constructor, so it holds the most recently built instance; the static
        /// CurrentPage and loading properties read through it.
        /// </summary>
        public static Prometheus _currentInstance { get; set; }
        public static AppStatus CurrentApplicationStatus { get; set; }
        public static AppStatus AppStatusWhenPush { get; set; }

        public Prometheus() : this(true)
        {
        }

        public static Page CurrentPage
        {
            get
            {
                // Throws if no instance has been constructed yet, because _currentInstance is
                // still null.
                return _currentInstance.MainPage;
            }
            set
            {
                _currentInstance.MainPage = value;
            }
        }
        /// <summary>
        /// Replaced by FirstResponderIsSilentlyLoading. Please, use these new property according to your requirements
        /// </summary>
        [Obsolete]
        public static bool FirstResponderIsLoading
        {
            get { return AppIsLoading; }
            set { AppIsLoading = value; }
        }
        /// <summary>
        /// If true, the app is loading. If false, app is not running any async process.
        /// </summary>
        public static bool FirstResponderIsSilentlyLoading
        {
            // Looks for a LoadingPage in three places: the main page, the detail of a
            // MasterDetailPage, or the current page of a NavigationPage used as that detail. The
            // first two report IsLoading, the third IsSilentlyLoading; any other layout gives
            // false.
            get
            {
                if (CurrentPage is LoadingPage)
                    return ((LoadingPage)CurrentPage).IsLoading;
                else if (CurrentPage is MasterDetailPage)
                {
                    if (((MasterDetailPage)CurrentPage).Detail is LoadingPage)
                        return ((LoadingPage)((MasterDetailPage)CurrentPage).Detail).IsLoading;
                    else if (((MasterDetailPage)CurrentPage).Detail is NavigationPage && ((NavigationPage)((MasterDetailPage)CurrentPage).Detail).CurrentPage is LoadingPage)
                        return ((LoadingPage)((NavigationPage)((MasterDetailPage)CurrentPage).Detail).CurrentPage).IsSilentlyLoading;
                }
                return false;
            }
            set
            {
                // Mirrors the getter's three cases; for any other page layout the value is dropped
                // without effect.
                if (CurrentPage is LoadingPage)
                    ((LoadingPage)CurrentPage).IsLoading = value;
                else if (CurrentPage is MasterDetailPage)
                {
                    if (((MasterDetailPage)CurrentPage).Detail is LoadingPage)
                        ((LoadingPage)((MasterDetailPage)CurrentPage).Detail).IsLoading = value;
                    else if (((MasterDetailPage)CurrentPage).Detail is NavigationPage && ((NavigationPage)((MasterDetailPage)CurrentPage).Detail).CurrentPage is LoadingPage)
                        ((LoadingPage)((NavigationPage)((MasterDetailPage)CurrentPage).Detail).CurrentPage).IsSilentlyLoading = value;
                }
            }
        }

        public Prometheus(bool startLocationService
        )
        {
            Xamarin.Forms.Device.SetFlags(new string[] { "MediaElement_Experimental" });
            // Assigned before any page is built, so code run while building the main page can
            // already reach this instance.
            _currentInstance = this;
            _fbTrackService = DependencyService.Get<IEventService>(DependencyFetchTarget.GlobalInstance);
            _startLocationService = startLocationService;

            InitializeToastView();
            //initialize configs
            Core.Configs.ValidateUserPreferences();
            // Until the configs report a first load or appeal mode, the FirstLoadPage is shown
            // inside a colored navigation page and the full config setup is skipped.
            if (!Core.Configs.LoadAtLeasOnce && !Core.Configs.IsAppeal)
                MainPage = new Valsaria.UI.Pages.NavigationPage(new Navigation.FirstLoadPage()) { BarTextColor = Xamarin.Forms.Color.FromHex("#D3DEDE"), BarBackgroundColor = Xamarin.Forms.Color.FromHex("#69BFBB") };
            else
            {
                // Initialize runs before the themed page is built and LoadOtherParams after it.
                Core.Configs.Initialize();
                MainPage = new ControllerPage().GetThemedPage();
                Core.Configs.LoadOtherParams(false);
            }
            Dialogs = Acr.UserDialogs.UserDialogs.Instance;
        }
        protected override void OnStart()
        {
            CurrentApplicationStatus = AppStatus.Active;
            // Same condition as the constructor's full-setup branch, so permissions, location and
            // user data are only started once the first-load page is no longer used.
            if (Core.Configs.LoadAtLeasOnce || Core.Configs.IsAppeal)
            {
                IPermissionRequester requester = DependencyService.Get<IPermissionRequester>();
                if (requester != null)
                    requester.RequestPermission();
                StartLocationService();
                LoadUserData();
            }

            Core.Utils.NotificationManager.UpdateBadge(false);

            // The AppCenter secret pairs one id per platform, for example "ios=A;android=B";
            // AppCenter is started only if both are non-blank.
            if (!string.IsNullOrWhiteSpace(AppCenterIosAppId) && !string.IsNullOrWhiteSpace(AppCenterAndroidAppId))
                AppCenter.Start("ios=" + AppCenterIosAppId + ";android=" + AppCenterAndroidAppId,
                    typeof(Analytics), typeof(Crashes));

            // Runs on every start, whether or not the first load has happened.
            StartSocket();
        }

        public static void StartSocket()
        {
            var wsUrl = Core.Configs.DefaultWssUrl;
            // Each call to StartSocket adds one more message handler and one more reconnection
            // handler.
            Core.Utils.WebsocketHelper.OnMessageReceived += async (string msg) =>
            {
                try
                {
                    // Captured before parsing and before any alert is awaited, so all branches act
                    // on the page that was on screen when the message arrived.
                    Page PageOnScreen = GetPageOnScreen();
                    var socketData = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonSocket>(msg);
                    // The type field picks the branch. refresh_coda reloads an open CassaPage or
                    // CodaCassaPage; other pages ignore it.
                    if (socketData.type == "refresh_coda")
                    {
                        if (PageOnScreen != null && PageOnScreen is Admin.CodaCasse.CassaPage)
                        {
                            ((Admin.CodaCasse.CassaPage)PageOnScreen).RefreshBackground();
                        }
                        else if (PageOnScreen != null && PageOnScreen is CodaCasse.CodaCassaPage)
                        {
                            ((CodaCasse.CodaCassaPage)PageOnScreen).RefreshBackground("false");
                        }
                    }
                    // If the queue page is open it refreshes with "true" and both statuses become
                    // Active; otherwise the turn popup is shown only when id_coda_next equals
                    // idCoda.
                    if (socketData.type == "tuo_turno")
                    {
                        if (PageOnScreen != null && PageOnScreen is CodaCasse.CodaCassaPage)
                        {
                            ((CodaCasse.CodaCassaPage)PageOnScreen).RefreshBackground("true");
                            CurrentApplicationStatus = AppStatus.Active;
                            AppStatusWhenPush = AppStatus.Active;
                        }else if(socketData.id_coda_next == idCoda){
                            TuoTurno(turnoTxtPopup, socketData.title, socketData.message, true);
                        }
                    }
                    if (socketData.type == "in_gestione")
                    {
                        // Waits for the user. Open refreshes an open queue page or pushes a new
                        // one; Close only refreshes a queue page that is already open.
                        bool resp = await DisplayAlert(socketData.title, socketData.message, Valsaria.Resources.Strings.Get("Open"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);
                        if (resp)
                        {
                            if (PageOnScreen != null && PageOnScreen is CodaCasse.CodaCassaPage)
                            {
                                ((CodaCasse.CodaCassaPage)PageOnScreen).RefreshBackground("true");
                            }
                            else
                            {
                                var page = new CodaCasse.CodaCassaPage(false);
                                await ControllerPage.PushNewPage(page);
                            }
                        }
                        else
                        {
                            if (PageOnScreen != null && PageOnScreen is CodaCasse.CodaCassaPage)
                            {
                                ((CodaCasse.CodaCassaPage)PageOnScreen).RefreshBackground("true");
                            }
                        }

                    }
                }
                catch { }
            };
            Core.Utils.WebsocketHelper.OnReconnectionHappened += () =>
            {
                // Sends the identity fields again with no extra keys after every reconnection.
                SendSocket();
            };
            // The handlers are attached before Start is called.
            Core.Utils.WebsocketHelper.Start(wsUrl);
        }
        public static void SendSocket(Dictionary<string, string> dicMsg = null)
        {
            Dictionary<string, string> toSend = new Dictionary<string, string>();
            // The base payload always has these three keys; id_cliente stays null when no user is
            // logged in.
            toSend["id_attivita"] = Core.Configs.CurrentAppId;
            toSend["device"] = Valsaria.Configs.DeviceId;
            toSend["id_cliente"] = null;
            if (Core.Configs.GetCurrentUser() != null)
                toSend["id_cliente"] = Core.Configs.GetCurrentUser().id;

            // Entries from dicMsg are written after the base keys and replace them. For example,
            // {"device":"x","k":"1"} sends device "x" plus k "1" along with id_attivita and
            // id_cliente.
            if (dicMsg != null && dicMsg.Count > 0)
                foreach (string key in dicMsg.Keys)
                    toSend[key] = dicMsg[key];

            // Serialized as one flat JSON object of string values.
            string toSendString = Newtonsoft.Json.JsonConvert.SerializeObject(toSend);

            Core.Utils.WebsocketHelper.Send(toSendString);
        }
        public static void FacebookTrackEvent(Core.Social.Facebook.FBAppEventName eventName, Dictionary<string, object> trackInfo = null)
        {
            // Does nothing when no IEventService was registered at construction.
            if (_fbTrackService != null)
                _fbTrackService.TrackEvent(eventName, trackInfo);
        }
        public static void FacebookTrackCustomEvent(string eventName, Dictionary<string, object> trackInfo = null)
        {
            if (_fbTrackService != null)
                _fbTrackService.TrackCustomEvent(eventName, trackInfo);
        }
        public static void TrackEvent(string eventName)
        {
            // Same check as in OnStart, so events are sent only when AppCenter was started.
            if (!string.IsNullOrWhiteSpace(AppCenterIosAppId) && !string.IsNullOrWhiteSpace(AppCenterAndroidAppId))
                Analytics.TrackEvent(eventName, null);
        }

        protected override void OnSleep()
        {
            CurrentApplicationStatus = AppStatus.Sleeping;
            // If the top of the modal stack is a SlotPage, it is popped when the app goes to
            // sleep. The pop is not awaited, so OnSleep returns before it finishes.
            if (Xamarin.Forms.Application.Current.MainPage.Navigation != null && Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack != null && Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0
                && Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last() is SlotMachine.SlotPage)
            {
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        protected override void OnResume()
        {
            // Resumed rather than Active; the socket handler sets Active again when a turn message
            // reaches an open queue page.
            CurrentApplicationStatus = AppStatus.Resumed;
            Core.Utils.NotificationManager.UpdateBadge(false);
            // Reloads chat content that may have changed while the app was in the background, then
            // reloads user data.
            UpdateChatPage();
            LoadUserData();
        }
        void UpdateChatPage()
        {
            Page pageOnScreen = GetPageOnScreen();
            if (pageOnScreen == null)
                return;
            // The checks run in this order and only the first matching page type is refreshed;
            // other pages are left alone.
            if (pageOnScreen is Core.Entities.IChatPage)
            {
                ((Core.Entities.IChatPage)pageOnScreen).LoadMessages();
            }
            else if (pageOnScreen is Admin.Chat.IChatPage)
            {
                ((Admin.Chat.IChatPage)pageOnScreen).LoadMessages();
            }
            else if (pageOnScreen is Admin.Chat.BraviroAdminChatList)
            {
                ((Admin.Chat.BraviroAdminChatList)pageOnScreen).UpdateMessageList();
            }
            else if (pageOnScreen is Admin.Chat.BraviroChatList)
            {
                ((Admin.Chat.BraviroChatList)pageOnScreen).UpdateMessageList();
            }
        }
        void ReadMessages(string messages)
        {
            if (string.IsNullOrWhiteSpace(messages))
                return;
            var messagesIds = messages.Split(new char[] { ',' });
            foreach (string messagesId in messagesIds)
            {
            }
        }
    }
}
