/*
 * Keeps the app's process-wide settings in one static class: most values read and write straight
 * through UserPreferences under fixed keys and so survive restarts, while unread counters, prompt
 * flags, location and a few session values live only in memory. Initialize advances the launch
 * counter and the first-run keys, then AsyncInitialize requests api_app_configuration.php and
 * retries on failure. A good response goes to CheckIfChanged, which compares it field by field
 * with the stored values, and SaveData writes it only when something differs. After each
 * successful load a chain of welcome prompts runs, each handing control to the next through an
 * onCancel callback. Request code builds URLs from BaseUrl and parameters from
 * AddStaticHttpQueryParams, and reads the session through Token, GetCurrentUser and IsUserLogged
 * until Logout clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Linq;
using Valsaria;
using Valsaria.Utils;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses.Converters;
using Prometheus.Core.HttpResponses;
using Prometheus.Resources;
using Prometheus.Core;
using Prometheus.Activity;
using Prometheus.Popups;
using Prometheus.Navigation;
using Valsaria.UI.Pages;
using System.Globalization;
using Newtonsoft.Json;
using Prometheus.Core.Social.Facebook;
using System.Reflection;
using Prometheus.Videocall.Utils;
using Prometheus.Admin.Tables;

namespace Prometheus.Core
{
    /// <summary>
    /// Every member is static, so all pages and services share one copy; only Token serializes its
    /// preference access with a lock, and every other property is read and written without one.
    /// </summary>
    public static class Configs
    {
        /// <summary>
        /// CurrentTheme and CurrentMenuTheme store plain ints parsed from the response rather than
        /// this enum, so SaveData accepts whatever integer the server sends, not only these two
        /// values.
        /// </summary>
        public enum SupportedTheme
        {
            FirstTheme = 1,
            BasicTheme = 2,
        }

        /// <summary>
        /// Tells the app if the popup that is popping up must be shown or not
        /// </summary>
        public static bool ShowPopUp { get; set; } = true;

        /// <summary>
        /// If True then on screen must be an Activity/Appeal
        /// </summary>
        public static bool IsAppeal = false;

        /// <summary>
        /// True if the current Activity or Appeal is blinking
        /// </summary>
        public static bool IsBlinking = false;


        /// <summary>
        /// Tipologia Prodotti Admin
        /// </summary>
        public static string TipologiaProdottiAdmin {
            // Held only in memory and starting as an empty string, so it is lost when the process
            // ends; SaveData does not fill it from the server response.
            get;
            set;
        } = "";

        /// <summary>
        /// A const, so its true value is compiled into every place that reads it; changing it means
        /// rebuilding the code that uses it, not only this class.
        /// </summary>
        public const bool BeaconsEnabled = true;

        /// <summary>
        /// Id (as string) of the messaging application on Visual Studio App Center iOS
        /// </summary>
        public const string AppCenteriOSId = "YOUR_APPCENTER_IOS_ID";

        /// <summary>
        /// Id (as string) of the messaging application on Visual Studio App Center Android
        /// </summary>
        public const string AppCenterAndroidId = "YOUR_APPCENTER_ANDROID_ID";

        /// <summary>
        /// Private: it reaches the server only as the api_key parameter that
        /// AddStaticHttpQueryParams adds to every parameter set it builds.
        /// </summary>
        private const string ApiKey = "YOUR_API_KEY";

        /// <summary>
        /// Preference key of the flag telling that the native location permission was granted.
        /// </summary>
        public const string KEY_PREF_HAS_NATIVE_LOCATION_PERMISSION = "_hasnativelocationpermission";

        /// <summary>
        /// Id (as string) of the iOS app on AppStore
        /// </summary>
        public const string AppId = "YOUR_APP_ID";

        /// <summary>
        /// SEO Name of the app on the server
        /// </summary>
        public const string AppName = "sampleapp";

        /// <summary>
        /// GCM Authorization code
        /// </summary>
        public const string GcmAuthorization = "YOUR_GCM_SENDER_ID";

        public const string AzureNotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
        public const string AzureNotificationHubChannel = "Endpoint=sb://hub-namespace.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";

        /// <summary>
        /// Version path appended to the base url
        /// </summary>
        public const string VersionGardaro = "/version_2";

        /// <summary>
        /// Always returns AppealKind.Appeal, so _appealMainColors takes its Appeal branch whenever
        /// IsAppeal selects the appeal palette.
        /// </summary>
        public static AppealKind AppKind
        {
            get { return AppealKind.Appeal; }
        }

        /// <summary>
        /// Referral values held only in memory: they start null on each process start and are
        /// neither saved by SaveData nor sent by AddStaticHttpQueryParams.
        /// </summary>
        public static string FromCodiceAmico { get; set; }
        public static string ParamCodiceAmico { get; set; }
        public static string FromCodiceAgente { get; set; }
        public static string FromInviteAgente { get; set; }

        /// <summary>
        /// Shared cursor for the colour cyclers: ColorCycler reads it and then increments it, while
        /// TextColorCycler reads it minus one to pair with the colour last handed out. It is never
        /// wrapped back to zero, so it keeps growing and both cyclers reduce it modulo 4.
        /// </summary>
        public static int colorindexcount { get; set; } = 0;


        /// <summary>
        /// Ext cart product count
        /// </summary>
        public static int ExternalCartProducts { get; set; } = 0;

        /// <summary>
        /// Cart product count
        /// </summary>
        public static int CartProducts { get; set; } = 0;

        /// <summary>
        /// Calendar product count
        /// </summary>
        public static int CalendarAlert { get; set; } = 0;

        /// <summary>
        /// InstantWin product count
        /// </summary>
        public static int InstantWinAlert { get; set; } = 0;

        /// <summary>
        /// Unread counters kept only in memory; Initialize zeroes DaLeggereNotifiche and
        /// DaLeggereMessaggi on the very first launch. GetAllUnreadNotification and
        /// GetAllUnreadNotificationDashboard sum subsets of them. Setting a counter raises no event
        /// by itself, so subscribers learn of a change only when DaLeggereUpdatedInvoke is called.
        /// </summary>
        public static int DaLeggereNotifiche { get; set; } = 0;
        public static int DaLeggereMessaggi { get; set; } = 0;
        public static int DaLeggereMessaggiVetrina { get; set; } = 0;
        public static int DaLeggereMessaggiProgetto { get; set; } = 0;
        public static int DaLeggereMessaggiAdminIscritto { get; set; } = 0;
        public static int DaLeggereMessaggiAdmin { get; set; } = 0;
        public static int DaLeggereFormsAdmin { get; set; } = 0;
        public static int DaLeggereReservationAdmin { get; set; } = 0;
        public static int DaLeggereReservationAdminOrdini { get; set; } = 0;
        public static int DaLeggereReservationAdminAppuntamenti { get; set; } = 0;
        public static int CommunityPostAlert { get; set; } = 0;
        public static int CommunityChatAlert { get; set; } = 0;

        public static bool MaggioreEta { get; set; } = false;


        /// <summary>
        /// Plain static events: a handler added here stays referenced until it is removed. C# lets
        /// only the declaring class invoke an event, which is why the two Invoke methods below
        /// exist for code outside this class.
        /// </summary>
        public static event Action DaLeggereUpdated;
        public static event Action CartProductsUpdated;


        /// <summary>
        /// Tipologia Cliente - Dipendente - SocioAgente - SocioRivenditore
        /// </summary>
        public static string TipoCliente { get; set; }


        /// <summary>
        /// Url registrazione Professionisti
        /// </summary>
        public static string UrlProfessionisti { get; set; }

        /// <summary>
        /// Url registrazione Privati
        /// </summary>
        public static string UrlPrivati { get; set; }

        /// <summary>
        /// Replace DaLeggereUpdated parameter update it
        /// </summary>
        public static void DaLeggereUpdatedInvoke()
        {
            // The null-conditional call makes this a no-op when no handler is attached.
            DaLeggereUpdated?.Invoke();
        }

        /// <summary>
        /// Replace CartProductsUpdated parameter update it
        /// </summary>
        public static void CartProductsUpdatedInvoke()
        {
            // Raised the same way as DaLeggereUpdated; with no subscriber nothing happens.
            CartProductsUpdated?.Invoke();
        }

        /// <summary>
        /// If True the menu is visibile
        /// </summary>
        public static bool ShowMenu {
            get
            {
                // The menu is hidden in one case only: IsLoginBinding is on and nobody is logged
                // in. With IsLoginBinding true and IsUserLogged false the result is false; any
                // other pair, including login binding off with no user, gives true.
                if (IsLoginBinding && !Configs.IsUserLogged) return false;
                else return true;
            }
            set
            { return; }
        }
        /// <summary>
        /// Badge for the account entry: it mirrors CalendarAlert and has no stored value of its
        /// own.
        /// </summary>
        public static int GetAccountBadge { get { return CalendarAlert; } }
        public static int GetAllUnreadNotification
        {
            get
            {
                // Admin retailers also count admin messages, forms and reservations. With
                // notifiche 2, messaggi 1, vetrina 0, admin iscritto 3, admin 0, forms 1 and
                // reservation 0, a logged-in retailer admin gets 7 while any other user gets 3.
                // DaLeggereMessaggiProgetto, the ordini and appuntamenti reservation counters and
                // the community alerts are in neither sum.
                if (Configs.IsRetailer && Configs.IsUserLogged && Configs.IsAdmin)
                    return DaLeggereNotifiche + DaLeggereMessaggi + DaLeggereMessaggiVetrina
                        + DaLeggereMessaggiAdminIscritto + DaLeggereMessaggiAdmin + DaLeggereFormsAdmin
                        + DaLeggereReservationAdmin;
                else
                    return DaLeggereNotifiche + DaLeggereMessaggi + DaLeggereMessaggiVetrina;
            }
        }
        public static int GetAllUnreadNotificationDashboard
        {
            get
            {
                // Only the admin-side counters, and only for a logged-in retailer admin; everyone
                // else gets 0. With the numbers in the example above the dashboard shows 3 + 0 + 1
                // + 0 = 4.
                if (Configs.IsRetailer && Configs.IsUserLogged && Configs.IsAdmin)
                    return DaLeggereMessaggiAdminIscritto + DaLeggereMessaggiAdmin + DaLeggereFormsAdmin + DaLeggereReservationAdmin;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Url base without the version path
        /// </summary>
        public static string CleanBaseUrl
        {
            get {
                // The host is chosen in this order: appeal mode always uses the default host;
                // otherwise the stored CurrentActivity's Htaccess host; with no stored activity,
                // the sampleapp host from OriginalBaseUrl.
                if (Configs.IsAppeal)
                {
                    return DefaultBaseUrl;
                }
                // Read once into a local so the stored activity JSON is deserialized a single time
                // for both the null test and the Htaccess read.
                var curr_activity = Configs.CurrentActivity;
                if (curr_activity != null)
                    return ServerUrl(curr_activity.Htaccess);
                else
                    return OriginalBaseUrl;
            }
        }

        /// <summary>
        /// Actual base url for http client
        /// </summary>
        public static string BaseUrl
        {
            get { 
            // Every read rebuilds the URL, so a change to IsAppeal, the stored activity or Server
            // shows up on the next request; with Server unset and no activity it is the sampleapp
            // console host followed by /version_2.
            return CleanBaseUrl + VersionGardaro;
            }
        }

        /// <summary>
        /// Address of the backend; null means the console's own hosts. When set (e.g. "http://127.0.0.1:5080"),
        /// each console host becomes a path on it: https://x.console.example is Server + "/x".
        /// </summary>
        public static string Server { get; set; }

        /// <summary>
        /// Maps a host name to a base URL. With Server null the name becomes a subdomain of the
        /// console domain over https; with Server set it becomes a path segment, so host "default"
        /// gives Server + "/default". No trailing slash is added, and VersionGardaro supplies its
        /// own leading one when BaseUrl appends it.
        /// </summary>
        static string ServerUrl(string host) => Server == null ? "https://" + host + ".console.example" : Server + "/" + host;

        /// <summary>
        /// The base URL for the "default" host, which CleanBaseUrl returns in appeal mode.
        /// </summary>
        public static string DefaultBaseUrl => ServerUrl("default");
        public static string DefaultWssUrl => Server == null ? "wss://console.example/ws/" : "ws" + Server.Substring(4) + "/ws/";

        public static string OriginalBaseUrl
        {
            get { 
            // Fallback when no activity is stored; it always resolves the sampleapp host, the same
            // text as the AppName constant.
            return ServerUrl("sampleapp"); 
            }
        }
        
        /// <summary>
        /// Held only in memory; SaveData sets it from the response and CheckIfChanged compares it,
        /// so on the first load of each process it starts null.
        /// </summary>
        public static string UrlToRedirect { get; set; }

        /// <summary>
        /// Lock object for Token, so concurrent get and set calls from different threads do not
        /// interleave their preference access.
        /// </summary>
        private static object _token_loker { get; set; } = new object();
        /// <summary>
        /// Indicates if the user's session is valid
        /// </summary>
        public static bool IsUserLogged { get { return UserPreferences.Get<bool>("logged", false); } }

        /// <summary>
        /// True whenever the stored current app id differs from the AppId constant; before
        /// Initialize or ClearUserpreferences stores an id, CurrentAppId reads null and this is
        /// true as well.
        /// </summary>
        public static bool IsDemo { get { return AppId != CurrentAppId; } }

        public static string RetailerAppName
        {
            // Persisted under its own key; CheckIfChanged compares it by plain inequality instead
            // of the blank-tolerant rule used for most strings, so null and an empty string count
            // as different here.
            get { return UserPreferences.Get<string>("_retailerappname", null); }
            set { UserPreferences.Save<string>("_retailerappname", value); }
        }
        /// <summary>
        /// MVP
        /// </summary>
        public static double Lat { get; set; } = 360d;
        /// <summary>
        /// MVP
        /// </summary>
        public static double Lng { get; set; } = 360d;

        public static bool SecondoGiro { get; set; } = false;

        /// <summary>
        /// In memory, so it is false until SaveData copies it from the response; ShowScanMe returns
        /// at once while it is true, and CheckIfChanged compares it like a stored value.
        /// </summary>
        public static bool IsTableCustomer { get; set; } = false;

        /// <summary>
        /// Chat permissions held in memory with default true; they reset to true on every process
        /// start and are not part of the configuration response handled here.
        /// </summary>
        public static bool ChatAbilitata = true;
        public static bool UserChatAbilitata = true;
        public static bool CanAssignChat = true;
        public static bool CanStartChat = true;
        public static bool CanStartChatAdmin = true;
        public static bool CanEdit = true;
        public static bool UserChatAbilitataAdmin = true;

        /// <summary>
        /// One-shot skip switches for the welcome prompts. Setting one to false makes the next run
        /// of that prompt reset it to true and return without calling onCancel, so that prompt and
        /// every later prompt in the chain are skipped for that run only.
        /// </summary>
        public static bool AskAdminFlag = true;
        public static bool AskLiveFlag = true;
        public static bool AskCommunityFlag = true;
        public static bool ShowScanMeFlag = true;
        public static bool ShowPrizeFlag = true;
        public static bool AskWinPlayFlag = true;
        public static bool AskPreferencesFlag = true;

        /// <summary>
        /// Per-process markers of prompts already handled. Each prompt sets its own at the end
        /// whatever the user chose; all but ShowPrize also test theirs before showing, so those
        /// prompts appear at most once per process even when the configuration loads again.
        /// </summary>
        private static bool askedpreferences = false;
        private static bool asked = false;
        private static bool askedlive = false;
        private static bool askedprize = false;
        private static bool askedplay = false;
        private static bool askedscan = false;
        private static bool askedcomm = false;














        /// <summary>
        /// Session token
        /// </summary>
        public static string Token
        {
            get
            {
                // Both accessors lock on _token_loker; the value lives under the "token" key, and
                // null means no session.
                lock(_token_loker)
                {
                    return UserPreferences.Get<string>("token", null);
                }
            }

            set
            {
                lock (_token_loker)
                {
                    UserPreferences.Save<string>("token", value);
                }
            }
        }
        /// <summary>
        /// Part of the validity key: with 8 the flag is stored as "_user_preferences_version_8".
        /// Raising the number makes the next ValidateUserPreferences find no flag under the new key
        /// and clear all preferences once.
        /// </summary>
        public static int UserpreferencesVersion => 8;
        public static bool IsValidUserPreferences { 
            // Reads false when no flag exists for the current version, which is what triggers
            // ClearUserpreferences; that method sets it back to true at its end.
            get => UserPreferences.Get<bool>("_user_preferences_version_"+UserpreferencesVersion, false);
            set => UserPreferences.Save<bool>("_user_preferences_version_" + UserpreferencesVersion, value);
        }
        public static bool Flag
        {
            // SaveData stores response.Flag == "1", so any other value, null included, becomes
            // false; OnFlag, IsRetailer, IsChatEnabled and the other text switches from the
            // response follow the same rule.
            get { return UserPreferences.Get<bool>("_flag", false); }
            set { UserPreferences.Save<bool>("_flag", value); }
        }

        public static bool OnFlag
        {
            get { return UserPreferences.Get<bool>("_onflag", false); }
            set { UserPreferences.Save<bool>("_onflag", value); }
        }

        /// <summary>
        /// True if the current activity requires forms and must show them to the user
        /// </summary>
        public static bool DisplayForms
        {
            // Copied from response.DisplayForms by SaveData and compared in CheckIfChanged; false
            // when never stored.
            get { return UserPreferences.Get<bool>("_displayForms", false); }
            set { UserPreferences.Save<bool>("_displayForms", value); }
        }

        /// <summary>
        /// True once the second part of the configuration has been loaded
        /// </summary>
        public static bool LoadAtLeasOnce
        {
            // Set true only by LoadOtherParams with skip true, after it raises
            // SecondConfigurationLoaded; only a full preference wipe returns it to false.
            get { return UserPreferences.Get<bool>("_loadAtLeasOnce", false); }
            set { UserPreferences.Save<bool>("_loadAtLeasOnce", value); }
        }

        /// <summary>
        /// True if the current activity is or has a retailer and then it can make money
        /// </summary>
        public static bool IsRetailer
        {
            // Together with IsUserLogged and IsAdmin it gates the admin sums in
            // GetAllUnreadNotification and the admin panel prompt in AskAdmin.
            get { return UserPreferences.Get<bool>("_isRetailer", false); }
            set { UserPreferences.Save<bool>("_isRetailer", value); }
        }

        public static bool ViewPanel
        {
            // AskAdmin offers the admin panel only while this is true; SaveData copies it straight
            // from response.ViewPanel.
            get { return UserPreferences.Get<bool>("_viewPanel", false); }
            set { UserPreferences.Save<bool>("_viewPanel", value); }
        }

        /// <summary>
        /// True if the current activity support live chat with an operator
        /// </summary>
        public static bool IsChatEnabled
        {
            get { return UserPreferences.Get<bool>("_isChatEnabled", false); }
            set { UserPreferences.Save<bool>("_isChatEnabled", value); }
        }        
        
        /// <summary>
        /// True if the current activity support Vetrine gestione argiva
        /// </summary>
        public static bool IsVetrineEnabled
        {
            get { return UserPreferences.Get<bool>("_isVetrineEnabled", false); }
            set { UserPreferences.Save<bool>("_isVetrineEnabled", value); }
        }


        /// <summary>
        /// Gest Presenze
        /// </summary>
        public static bool GestionePresenze
        {
            get { return UserPreferences.Get<bool>("_GestionePresenze", false); }
            set { UserPreferences.Save<bool>("_GestionePresenze", value); }
        }

        public static bool IsLoginBinding
        {
            // Read by ShowMenu: when true, the menu stays hidden until a user is logged in.
            get { return UserPreferences.Get<bool>("_isLoginBinding", false); }
            set { UserPreferences.Save<bool>("_isLoginBinding", value); }
        }
        public static bool IsGestHotel
        {
            get { return UserPreferences.Get<bool>("_isGestHotel", false); }
            set { UserPreferences.Save<bool>("_isGestHotel", value); }
        }
        public static bool IsGestStabilimento
        {
            get { return UserPreferences.Get<bool>("_isGestStabilimento", false); }
            set { UserPreferences.Save<bool>("_isGestStabilimento", value); }
        }
        public static bool IsGestSchede
        {
            get { return UserPreferences.Get<bool>("_isGestSchede", false); }
            set { UserPreferences.Save<bool>("_isGestSchede", value); }
        }
        public static SchedeConfig SchedeConfiguration
        {
            // Stored as JSON under "_TitleSchede"; reads null until SaveData writes
            // response.SchedeConfiguration.
            get { return UserPreferences.JsonGet<SchedeConfig>("_TitleSchede", null); }
            set { UserPreferences.JsonSave<SchedeConfig>("_TitleSchede", value); }
        }
        public static bool IsGestCoda
        {
            get { return UserPreferences.Get<bool>("_isGestCoda", false); }
            set { UserPreferences.Save<bool>("_isGestCoda", value); }
        }
        public static bool SceltaAgenteChat
        {
            get { return UserPreferences.Get<bool>("_SceltaAgenteChat", false); }
            set { UserPreferences.Save<bool>("_SceltaAgenteChat", value); }
        }
        public static bool RegConfirm
        {
            get { return UserPreferences.Get<bool>("_RegConfirm", false); }
            set { UserPreferences.Save<bool>("_RegConfirm", value); }
        }
        public static bool ShowPreferenceConsegna {
            // The condition AskPreferences tests for its step of the prompt chain; SaveData sets
            // it, while CheckIfChanged does not compare it.
            get { return UserPreferences.Get<bool>("_ShowPreferenceConsegna", false); }
            set { UserPreferences.Save<bool>("_ShowPreferenceConsegna", value); }
        }
        public static string TitleLotteria
        {
            // TitleLotteria, TitleInstantWin and IdInstantWin are copied verbatim by SaveData and
            // compared by plain inequality in CheckIfChanged, so null against an empty string
            // counts as a change.
            get { return UserPreferences.Get<string>("_titleLotteria", null); }
            set { UserPreferences.Save<string>("_titleLotteria", value); }
        }
        public static string TitleInstantWin
        {
            get { return UserPreferences.Get<string>("_titleinstantwin", null); }
            set { UserPreferences.Save<string>("_titleinstantwin", value); }
        }

        public static string IdInstantWin
        {
            get { return UserPreferences.Get<string>("_idinstantwin", null); }
            set { UserPreferences.Save<string>("_idinstantwin", value); }
        }

        /// <summary>
        /// Id of the current application. it might be different from AppId when the app
        /// is loaded by APP LOADER or the App is Retailer
        /// </summary>
        public static string CurrentAppId
        {
            // Read by IsDemo, by AddStaticHttpQueryParams for activity_id, and by AsyncInitialize
            // in appeal mode. Initialize and ClearUserpreferences refresh it from the
            // "current_app_id" key, which falls back to AppId.
            get { return UserPreferences.Get<string>("_currentAppId", null);  }
            set { UserPreferences.Save<string>("_currentAppId", value); }
        }

        /// <summary>
        /// AppName of the current application. It might be different from AppName when the app
        /// is loaded by APP LOADER or the App is Retailer
        /// </summary>
        public static string CurrentAppName
        {
            // Sent as the "app" parameter outside appeal mode; refreshed from "current_app_name",
            // with AppName as the fallback.
            get { return UserPreferences.Get<string>("_currentAppName", null); }
            set { UserPreferences.Save<string>("_currentAppName", value); }
        }

        public static string CurrentActivityName
        {
            // Filled from response.AppName by SaveData, so it holds the name the server reports,
            // not the AppName constant.
            get { return UserPreferences.Get<string>("_currentActivityName", null); }
            set { UserPreferences.Save<string>("_currentActivityName", value); }
        }

        public static Entities.Activity CurrentActivity
        {
            get { 
                // Deserialized from JSON on every read; CleanBaseUrl uses its Htaccess as the host
                // when the app is not in appeal mode, so storing a different activity redirects
                // all later requests.
                return UserPreferences.JsonGet<Entities.Activity>("_currentActivity", null);
            }
            set {
                UserPreferences.JsonSave<Entities.Activity>("_currentActivity", value);
            }
        }

        public static List<IHomePageElement> Blocchi
        {
            // The list holds IHomePageElement interfaces, so reading needs
            // HomePageElementConverter to choose concrete types; the setter saves without a
            // converter.
            get { return UserPreferences.JsonGet<List<IHomePageElement>>("_blocchi", null, new HomePageElementConverter()); }
            set { UserPreferences.JsonSave<List<IHomePageElement>>("_blocchi", value); }
        }

        public static List<GallerySiteElement> SiteGalleryElements
        {
            get { return UserPreferences.JsonGet<List<GallerySiteElement>>("_sitegalleryelements", null); }
            set { UserPreferences.JsonSave<List<GallerySiteElement>>("_sitegalleryelements", value); }
        }

        /// <summary>
        /// Returns the next main color, cycling through the four available ones
        /// </summary>
        public static string ColorCycler
        {
            get
            {
                // Returns the colour at the cursor and moves it on. With colorindexcount 5 it
                // returns entry 5 % 4 = 1 with "#" prepended and leaves the cursor at 6. The
                // source list needs at least four entries.
                var colors = IsAppeal ? _appealMainColors : _mainColors;
                var index = colorindexcount;
                colorindexcount++;
                return string.Format("#{0}", colors[index % 4]);
            }
        }

        /// <summary>
        /// Returns the text color matching the last color given by ColorCycler
        /// </summary>
        public static string TextColorCycler
        {
            get
            {
                var colors = IsAppeal ? _appealTextColors : _textColors;
                // Uses the slot ColorCycler last returned: after the read above the cursor is 6,
                // so the index is 5 and again entry 1. Read it only after ColorCycler has run at
                // least once, since with the cursor at 0 the index is -1.
                var index = colorindexcount - 1;
                return string.Format("#{0}", colors[index % 4]);
            }
        }

        public static string CurrentActivityCatalogueButton
        {
            get { return UserPreferences.Get<string>("_currentActivityCatalogueButton", null); }
            set { UserPreferences.Save<string>("_currentActivityCatalogueButton", value); }
        }

        public static string ModalitaCatalogo
        {
            get { return UserPreferences.Get<string>("_modalita_catalogo", null); }
            set { UserPreferences.Save<string>("_modalita_catalogo", value); }
        }

        public static List<ActivityCategory> CurrentActivityCategories
        {
            get { return UserPreferences.JsonGet<List<ActivityCategory>>("_currentactivitycategories", null); }
            set { UserPreferences.JsonSave<List<ActivityCategory>>("_currentactivitycategories", value); }
        }

        public static List<CategoriaPagine> CurrentActivityCategoryPages
        {
            // Pages hold polymorphic elements, so PageElementConverter is passed on read; the same
            // converter serves CurrentActivityPages and CurrentMenuColors.
            get { return UserPreferences.JsonGet<List<CategoriaPagine>>("_currentactivitycategorypages", null, new PageElementConverter()); }
            set { UserPreferences.JsonSave<List<CategoriaPagine>>("_currentactivitycategorypages", value); }
        }

        public static List<PageContainer> CurrentActivityPages
        {
            get { return UserPreferences.JsonGet<List<PageContainer>>("_currentactivitypages", null, new PageElementConverter()); }
            set { UserPreferences.JsonSave<List<PageContainer>>("_currentactivitypages", value); }
        }

        public static MenuColors CurrentMenuColors
        {
            get { return UserPreferences.JsonGet<MenuColors>("_currentmenucolors", null, new PageElementConverter()); }
            set { UserPreferences.JsonSave<MenuColors>("_currentmenucolors", value); }
        }





        public static List<Color> MainColors
        {
            get {
                // Builds a new list on every read from the appeal palette or the stored palette,
                // prefixing "#" to each entry; an entry Color.FromHex rejects becomes gray, so one
                // bad value does not drop the rest or shift later indexes.
                var colors = new List<Color>();
                var main_colors = IsAppeal ? _appealMainColors : _mainColors;
                foreach (var c in main_colors)
                {
                    try
                    {
                        colors.Add(Color.FromHex(string.Format("#{0}", c)));
                    }
                    catch
                    {
                        colors.Add(Color.Gray);
                    }
                }
                return colors;
            }
        }
        /// <summary>
        /// The third of the main colours.
        /// </summary>
        public static Color TertiaryColor
        {
            // Index 2 of MainColors, so the palette must hold at least three entries.
            get { return MainColors[2]; }
        }

        /// <summary>
        /// The logged user, the Guest user when nobody is logged.
        /// </summary>
        public static Entities.User Utente
        {
            // Never null: GetCurrentUser returns a fresh Guest user when none is stored.
            get { return GetCurrentUser(); }
        }

        private static List<string> _mainColors
        {
            get { return UserPreferences.JsonGet<List<string>>("_mainColors", null); }
            set {
                // Blank entries are replaced inside the list passed in before saving, so the
                // caller's list changes as well; SaveData passes response.BackgroundColors here.
                for (int i = 0; i < value.Count; ++i)
                {
                    if (string.IsNullOrWhiteSpace(value[i])) value[i] = "#545454";
                }
                UserPreferences.JsonSave<List<string>>("_mainColors", value);
            }
        }


        private static List<string> _appealMainColors
        {
            get
            {
                var appeal_colors = new List<string>();
                // Chosen by AppKind, which is fixed to Appeal; a kind other than Appeal or
                // AmicoPeloso yields an empty list.
                if (Configs.AppKind == AppealKind.Appeal)
                {
                    appeal_colors.Add("#66BB6A");
                    appeal_colors.Add("#66BB6A");
                    appeal_colors.Add("#66BB6A");
                    appeal_colors.Add("#66BB6A");
                }
                else if (Configs.AppKind == AppealKind.AmicoPeloso)
                {
                    appeal_colors.Add("#ed313d");
                    appeal_colors.Add("#ed313d");
                    appeal_colors.Add("#ed313d");
                    appeal_colors.Add("#ed313d");
                }
                return appeal_colors;
            }
        }

        public static List<Color> TextColors
        {
            get
            {
                var text_colors = new List<Color>();
                // Same build as MainColors, but entries Color.FromHex rejects fall back to white
                // instead of gray.
                var main_colors = IsAppeal ? _appealTextColors : _textColors;
                foreach (var c in main_colors)
                {
                    try
                    {
                        text_colors.Add(Color.FromHex(string.Format("#{0}", c)));
                    }
                    catch
                    {
                        text_colors.Add(Color.White);
                    }
                }
                return text_colors;
            }
        }
        private static List<string> _textColors
        {
            get { return UserPreferences.JsonGet<List<string>>("_textColors", null); }
            set {
                for (int i = 0; i < value.Count; ++i)
                {
                    // Like _mainColors, but blank text colours become "#FFFFFF" in the caller's
                    // list before saving.
                    if (string.IsNullOrWhiteSpace(value[i])) value[i] = "#FFFFFF";
                }
                UserPreferences.JsonSave<List<string>>("_textColors", value);
            }
        }

        //Default Background
        static string _default_bg_color
        {
            // Raw string behind DefaultBGColor and IsDefaultColorSetted; null until SaveData
            // stores response.DefaultBGColor.
            get { return UserPreferences.Get<string>("_defaultbgcolor", null); }
            set { UserPreferences.Save<string>("_defaultbgcolor", value); }
        }

        public static Color DefaultBGColor
        {
            get
            {
                try
                {
                    // Any failure parsing the stored string, including when none is stored, falls
                    // back to white.
                    return Color.FromHex(_default_bg_color);
                }
                catch 
                {
                    return Color.White;
                }
            }
        }

        //Admin Console Background
        static string _admin_console_bg_color
        {
            get { return UserPreferences.Get<string>("_adminconsolebgcolor", null); }
            set { UserPreferences.Save<string>("_adminconsolebgcolor", value); }
        }

        public static Color AdminConsoleBGColor
        {
            get
            {
                try
                {
                    // Falls back to DefaultBGColor, which in turn falls back to white, so an
                    // unparsable admin colour follows the app background.
                    return Color.FromHex(_admin_console_bg_color);
                }
                catch
                {
                    return DefaultBGColor;
                }
            }
        }

        public static bool IsDefaultColorSetted
        {
            get {
                // Counts white as not set, ignoring case: "#FFFFFF" or "#ffffff" give false,
                // "#F5F5F5" gives true, and a blank or missing value gives false.
                return !string.IsNullOrWhiteSpace(_default_bg_color) && _default_bg_color.ToLower() != "#ffffff";
            }
        }

        private static List<string> _appealTextColors
        {
            get
            {
                var appeal_colors = new List<string>();
                // Four identical entries, so TextColorCycler and TextColors return the same colour
                // for every slot in appeal mode.
                appeal_colors.Add("#FFFFFF");
                appeal_colors.Add("#FFFFFF");
                appeal_colors.Add("#FFFFFF");
                appeal_colors.Add("#FFFFFF");
                return appeal_colors;
            }
        }

        public static string Disclaimer
        {
            get { return UserPreferences.Get<string>("_disclaimer", null); }
            set { UserPreferences.Save<string>("_disclaimer", value); }
        }

        public static string LogInMessage
        {
            get { return UserPreferences.Get<string>("_logInMessage", null); }
            set { UserPreferences.Save<string>("_logInMessage", value); }
        }

        public static string SignUpMessage
        {
            get { return UserPreferences.Get<string>("_signUpMessage", null); }
            set { UserPreferences.Save<string>("_signUpMessage", value); }
        }

        /// <summary>
        /// if True shows the option for using appeal credentials
        /// </summary>
        public static bool ShowappealLogin
        {
            get { return UserPreferences.Get<bool>("_showappealLogin", false); }
            set { UserPreferences.Save<bool>("_showappealLogin", value); }
        }

        /// <summary>
        /// if True in the Activity there is news
        /// </summary>
        public static bool HasNews
        {
            get { return UserPreferences.Get<bool>("_hasnews", false); }
            set { UserPreferences.Save<bool>("_hasnews", value); }
        }


        /// <summary>
        /// if True in the Activity there is at least one gallery
        /// </summary>
        public static bool HasGallery
        {
            get { return UserPreferences.Get<bool>("_hasgallery", false); }
            set { UserPreferences.Save<bool>("_hasgallery", value); }
        }

        /// <summary>
        /// if True in the Activity there is at least one video gallery
        /// </summary>
        public static bool HasVideoGallery
        {
            get { return UserPreferences.Get<bool>("_hasvideogallery", false); }
            set { UserPreferences.Save<bool>("_hasvideogallery", value); }
        }

        /// <summary>
        /// if True in the Activity there is at least one survey
        /// </summary>
        public static bool HasSurvey
        {
            get { return UserPreferences.Get<bool>("_hassurvey", false); }
            set { UserPreferences.Save<bool>("_hassurvey", value); }
        }

        /// <summary>
        /// if True in the Activity there is at least one blog
        /// </summary>
        public static bool HasBlog
        {
            get { return UserPreferences.Get<bool>("_hasblog", false); }
            set { UserPreferences.Save<bool>("_hasblog", value); }
        }

        /// <summary>
        /// if True in the Activity there is at least one event
        /// </summary>
        public static bool HasEvents
        {
            get { return UserPreferences.Get<bool>("_hasevents", false); }
            set { UserPreferences.Save<bool>("_hasevents", value); }
        }

        /// <summary>
        /// if True in the Activity there is at least one deadline
        /// </summary>
        public static bool HasDeadlines
        {
            get { return UserPreferences.Get<bool>("_hasdeadlines", false); }
            set { UserPreferences.Save<bool>("_hasdeadlines", value); }
        }

        /// <summary>
        /// if True in the Activity there is a production map
        /// </summary>
        public static bool HasProdMap
        {
            get { return UserPreferences.Get<bool>("_hasprodmap", false); }
            set { UserPreferences.Save<bool>("_hasprodmap", value); }
        }

        /// <summary>
        /// if True the current logged user is an Admin of a retailer activity,
        /// else return False
        /// </summary>
        public static bool IsAdmin {
            get {
                // Reads the stored user; since GetCurrentUser never returns null, the result rests
                // on IsUserLogged and the user's is_admin flag.
                return IsUserLogged && GetCurrentUser() != null && GetCurrentUser().is_admin; 
            }
        }


        public static string AdminAppId {
            get
            {
                // Empty string rather than null when the user is not a logged-in admin.
                if(IsUserLogged && GetCurrentUser() != null && GetCurrentUser().is_admin)
                {
                    return GetCurrentUser().admin_activity;
                }
                return "";
            }
        }

        /// <summary>
        /// if True then a logged user can manage other activity demo apps
        /// </summary>
        public static bool CanManageDemos
        {
            get { return UserPreferences.Get<bool>("_canmanagedemos", false); }
            set { UserPreferences.Save<bool>("_canmanagedemos", value); }
        }

        /// <summary>
        /// If True then a retailer can manage more than one activity/demo
        /// </summary>
        public static bool HasDemoList
        {
            get { return UserPreferences.Get<bool>("_hasdemolist", false); }
            set { UserPreferences.Save<bool>("_hasdemolist", value); }
        }


        /// <summary>
        /// Current Activity Community
        /// </summary>
        public static string Community
        {
            get { return UserPreferences.Get<string>("_community", null); }
            set { UserPreferences.Save<string>("_community", value); }
        }

        /// <summary>
        /// If True, the activity has a community
        /// </summary>
        public static bool HasCommunity
        {
            get { return UserPreferences.Get<bool>("_hascommunity", false); }
            set { UserPreferences.Save<bool>("_hascommunity", value); }
        }

        public static List<Entities.Activity> AdminActivities
        {
            get
            {
                List<Entities.Activity> activities = null;
                // Null when nobody is logged in; otherwise the stored user's admin_activities,
                // which may itself be null. HasAtLeastOneRestourant, AdminVersioning,
                // HasAdminCredit and HasAdminCoda test for both null and empty.
                if (IsUserLogged && GetCurrentUser() != null)
                {
                    activities = GetCurrentUser().admin_activities;
                }
                return activities;
            }
        }

        public static bool VisCarrelloAdmin
        {
            // VisCarrelloAdmin and VisCalendarAdmin come from the stored user, not from keys of
            // their own, so SaveCurrentUser is what changes them.
            get { return IsUserLogged && GetCurrentUser() != null && GetCurrentUser().vis_carrello_admin; }
        }

        public static bool VisCalendarAdmin
        {
            get { return IsUserLogged && GetCurrentUser() != null && GetCurrentUser().vis_calendar_admin; }
        }

        /// <summary>
        /// Background image of the community
        /// </summary>
        public static string CommunityBgImage
        {
            get
            {
                return UserPreferences.Get<string>("_communitybgimage", null);
            }
            set
            { UserPreferences.Save<string>("_communitybgimage", value); }
        }
        /// <summary>
        /// Introduction text of the community
        /// </summary>
        public static string CommunityIntroduction
        {
            get
            {
                return UserPreferences.Get<string>("_communityintroduction", null);
            }
            set
            { UserPreferences.Save<string>("_communityintroduction", value); }
        }
        /// <summary>
        /// Popup text of the community
        /// </summary>
        public static string CommunityPopUpText
        {
            get
            {
                return UserPreferences.Get<string>("_communitypopuptext", null);
            }
            set
            { UserPreferences.Save<string>("_communitypopuptext", value); }
        }
        /// <summary>
        /// Max Photo Number inside community
        /// </summary>
        public static int MaxCommunityPhotoNumber
        {
            get
            {
                // Default 0 when the server never sent a value.
                return UserPreferences.Get<int>("_maxcommunityphotonumber", 0);
            }
            set
            { UserPreferences.Save<int>("_maxcommunityphotonumber", value); }
        }

        /// <summary>
        /// True if the current user has at least one Activity that he owns has a Retail and Restaurant Management
        /// </summary>
        public static bool HasAtLeastOneRestourant
        {
            get
            {
                // False for non-admins and when there is no admin activity; otherwise true if any
                // admin activity has HasGestRistorante.
                if (AdminActivities == null || AdminActivities.Count == 0) return false;
                if (!IsAdmin) return false;

                var hasRestourant = false;
                foreach(var activity in AdminActivities)
                {
                    if (activity.HasGestRistorante) hasRestourant = true;
                }
                return hasRestourant;
            }
        }

        /// <summary>
        /// Return the Admin Versioning of the available activities, if there is an error return 'error'
        /// </summary>
        public static string AdminVersioning
        {
            get
            {
                // Answers "2" when there is nothing to compare or the user is not an admin.
                // Otherwise it collects the distinct Versioning values: activities with "2" and
                // "2" give "2", while "2" and "3" give "error".
                if (AdminActivities == null || AdminActivities.Count == 0) return "2";
                if (!IsAdmin) return "2";

                var activitiesVersioning = new List<string>();
                foreach (var activity in AdminActivities)
                {
                    if (!activitiesVersioning.Contains(activity.Versioning))
                        activitiesVersioning.Add(activity.Versioning);
                }

                if (activitiesVersioning.Count == 1)
                    return activitiesVersioning[0];
                else
                    return "error";
            }
        }


        /// <summary>
        /// Expire Date String with the format 'yyyy-MM-dd HH:mm:ss'
        /// </summary>
        public static string TableCartExpireDate {
            get
            {
                return UserPreferences.Get<string>("_tablecartexpiredate", null);
            }
            set {
                // Saving the date also tries to start the countdown; StartExpireDateTimer ignores
                // the call when a timer is already running or the value is blank.
                UserPreferences.Save<string>("_tablecartexpiredate", value);
                StartExpireDateTimer();
            }
        }
        public static int IdVetrina
        {
            get
            {
                // IdVetrina, HpIframe and the iframe strings are copied from the response by
                // SaveData; the ints default to 0 and the strings to null.
                return UserPreferences.Get<int>("_idvetrina", 0);
            }
            set
            {
                UserPreferences.Save<int>("_idvetrina", value);
            }
        }
        public static int HpIframe
        {
            get
            {
                return UserPreferences.Get<int>("_hpiframe", 0);
            }
            set
            {
                UserPreferences.Save<int>("_hpiframe", value);
            }
        }
        public static string APPortaUrl
        {
            get
            {
                return UserPreferences.Get<string>("_apportaurl", null);
            }
            set
            {
                UserPreferences.Save<string>("_apportaurl", value);
            }
        }

        public static string HpIframeTitle
        {
            get
            {
                return UserPreferences.Get<string>("_hpiframetitle", null);
            }
            set
            {
                UserPreferences.Save<string>("_hpiframetitle", value);
            }
        }
        public static string HpIframeUrl
        {
            get
            {
                return UserPreferences.Get<string>("_hpiframeurl", null);
            }
            set
            {
                UserPreferences.Save<string>("_hpiframeurl", value);
            }
        }


        /// <summary>
        /// Starts the timer that manage the Cart Expire Date
        /// </summary>
        private static bool _expireDateTimerIsRunning = false;
        static void StartExpireDateTimer()
        {
            // The running flag keeps repeated saves of TableCartExpireDate from stacking timers; a
            // blank date starts nothing.
            if (!_expireDateTimerIsRunning && !string.IsNullOrWhiteSpace(Configs.TableCartExpireDate))
            {
                _expireDateTimerIsRunning = true;

                // Device.StartTimer calls the callback every second for as long as it returns
                // true; the callback returns _expireDateTimerIsRunning, so clearing the flag both
                // stops this timer and lets a later save start a new one.
                Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                {
                    try
                    {
                        // Reread and parsed on every tick, so a date changed while the timer runs
                        // takes effect on the next second; a value that fails to parse lands in
                        // the catch and stops the timer.
                        var expireDate = DateTime.Parse(Configs.TableCartExpireDate);
                        var now = DateTime.Now;

                        if (expireDate <= now)
                        {
                            _expireDateTimerIsRunning = false;
                        }
                        else
                        {
                            _expireDateTimerIsRunning = true;

                            var timeLeft = expireDate - now;
                            // Formats only minutes and seconds: 90 seconds left shows 01:30, and 1
                            // hour 2 minutes 5 seconds shows 02:05 because the hours part is not
                            // printed.
                            var timeLeftMinutes = timeLeft.ToString("mm\\:ss");
                            var s = string.Format("Hai ancora {0} per aggiungere qualcosa al tuo ordine...", timeLeftMinutes);
                            Prometheus.DisplayToastMessage(s);
                        }
                    }
                    catch(Exception)
                    {
                        _expireDateTimerIsRunning = false;
                    }

                    // The toast is hidden once, on the tick that stops the timer, whether it
                    // stopped on expiry or on a parse failure.
                    if(!_expireDateTimerIsRunning)
                    {
                        Prometheus.HideToastMessage();
                    }

                    return _expireDateTimerIsRunning;
                });
            }
        }

        /// <summary>
        /// if True the user has given the app the permission for locations services
        /// </summary>
        public static bool LocationServicesEnabled { get { return Lat < 360 && Lng < 360; } }

        private static string _languageCode
        {
            // Default empty string, not null; AsyncInitialize pushes it to
            // Valsaria.Configs.LanguageCode after every successful load, and
            // AddStaticHttpQueryParams sends that value with a leading underscore.
            get { return UserPreferences.Get<string>("_languageCode", ""); }
            set { UserPreferences.Save<string>("_languageCode", value); }
        }

        /// <summary>
        /// Label for ScadenzeList
        /// </summary>
        public static string ScadenzaText
        {
            // These labels default to an empty string, so the blank-tolerant rule in
            // CheckIfChanged treats a stored empty label and a null label from the server as
            // equal.
            get { return UserPreferences.Get<string>("_scadenzaText", ""); }
            set { UserPreferences.Save<string>("_scadenzaText", value); }
        }

        /// <summary>
        /// Label for EvidenzaList
        /// </summary>
        public static string EvidenzaText
        {
            get { return UserPreferences.Get<string>("_evidenzaText", ""); }
            set { UserPreferences.Save<string>("_evidenzaText", value); }
        }

        /// <summary>
        /// Deprecated 
        /// Label for PromozioniList
        /// </summary>
        public static string PromozioniText
        {
            get { return UserPreferences.Get<string>("_promozioniText", ""); }
            set { UserPreferences.Save<string>("_promozioniText", value); }
        }

        /// <summary>
        /// Label for Gallery
        /// </summary>
        public static string GalleryText
        {
            get { return UserPreferences.Get<string>("_gallerytext", ""); }
            set { UserPreferences.Save<string>("_gallerytext", value); }
        }

        /// <summary>
        /// Label for Video Gallery
        /// </summary>
        public static string VideoGalleryText
        {
            get { return UserPreferences.Get<string>("_videogallerytext", ""); }
            set { UserPreferences.Save<string>("_videogallerytext", value); }
        }


        /// <summary>
        /// Label for Home(appeal)
        /// </summary>
        public static string HomeText
        {
            get { return UserPreferences.Get<string>("_hometext", ""); }
            set { UserPreferences.Save<string>("_hometext", value); }
        }

        /// <summary>
        /// Label for Map(appeal)
        /// </summary>
        public static string MapText
        {
            get { return UserPreferences.Get<string>("_maptext", ""); }
            set { UserPreferences.Save<string>("_maptext", value); }
        }

        /// <summary>
        /// Label for Call(appeal)
        /// </summary>
        public static string ChiamaText
        {
            get { return UserPreferences.Get<string>("_chiamatext", ""); }
            set { UserPreferences.Save<string>("_chiamatext", value); }
        }

        /// <summary>
        /// Label for Chat(appeal)
        /// </summary>
        public static string ChatText
        {
            get { return UserPreferences.Get<string>("_chattext", ""); }
            set { UserPreferences.Save<string>("_chattext", value); }
        }


        /// <summary>
        /// Label for Chat Assistenza(appeal)
        /// </summary>
        public static string ChatTextAssistenza
        {
            get { return UserPreferences.Get<string>("_chattextassistenza", ""); }
            set { UserPreferences.Save<string>("_chattextassistenza", value); }
        }

        /// <summary>
        /// Label for the Carrello (appeal)
        /// </summary>
        public static string DicituraCarrello
        {
            get { return UserPreferences.Get<string>("_dicituracarrello", ""); }
            set { UserPreferences.Save<string>("_dicituracarrello", value); }
        }

        /// <summary>
        /// Label for the Ordini (appeal)
        /// </summary>
        public static string DicituraOrdini
        {
            get { return UserPreferences.Get<string>("_dicituraordini", ""); }
            set { UserPreferences.Save<string>("_dicituraordini", value); }
        }

        public static string IconCarrello
        {
            get { return UserPreferences.Get<string>("_iconcarrello", ""); }
            set { UserPreferences.Save<string>("_iconcarrello", value); }
        }

        /// <summary>
        /// Scan Me Text (Tessere)
        /// </summary>
        public static string DicituraScanMe
        {
            get { return UserPreferences.Get<string>("_diciturascanme", ""); }
            set { UserPreferences.Save<string>("_diciturascanme", value); }
        }

        /// <summary>
        /// Streaming Text (Tessere)
        /// </summary>
        public static string DicituraLive
        {
            get { return UserPreferences.Get<string>("_dicituralive", ""); }
            set { UserPreferences.Save<string>("_dicituralive", value); }
        }

        /// <summary>
        /// true if the activity has Streaming Page
        /// </summary>
        public static bool HasLive
        {
            get { return UserPreferences.Get<bool>("_haslive", false); }
            set { UserPreferences.Save<bool>("_haslive", value); }
        }

        public static bool HasCall
        {
            get { return UserPreferences.Get<bool>("_hascall", false); }
            set { UserPreferences.Save<bool>("_hascall", value); }
        }


        /// <summary>
        /// true if the activity's streaming is online
        /// </summary>
        public static bool OnlineLive
        {
            get { return UserPreferences.Get<bool>("_onlinelive", false); }
            set { UserPreferences.Save<bool>("_onlinelive", value); }
        }

        /// <summary>
        /// Streaming Popup Title
        /// </summary>
        public static string TitoloLive
        {
            get { return UserPreferences.Get<string>("_titololive", ""); }
            set { UserPreferences.Save<string>("_titololive", value); }
        }

        /// <summary>
        /// Streaming Popup Text
        /// </summary>
        public static string TestoLive
        {
            get { return UserPreferences.Get<string>("_testolive", ""); }
            set { UserPreferences.Save<string>("_testolive", value); }
        }

        public static string Valuta
        {
            get { return UserPreferences.Get<string>("_valuta", ""); }
            set { UserPreferences.Save<string>("_valuta", value); }
        }
        public static string Decimali
        {
            get { return UserPreferences.Get<string>("_decimali", ""); }
            set { UserPreferences.Save<string>("_decimali", value); }
        }
        public static string Migliaia
        {
            get { return UserPreferences.Get<string>("_migliaia", ""); }
            set { UserPreferences.Save<string>("_migliaia", value); }
        }


        /// <summary>
        /// WebLabel witch points to an external website inside the app footer
        /// </summary>
        public static string FooterWww
        {
            get { return UserPreferences.Get<string>("_footerwww", ""); }
            set { UserPreferences.Save<string>("_footerwww", value); }
        }

        /// <summary>
        /// Image shown inside the app footer
        /// </summary>
        public static string FooterImage
        {
            get { return UserPreferences.Get<string>("_footerimage", ""); }
            set { UserPreferences.Save<string>("_footerimage", value); }
        }

        /// <summary>
        /// Tap on the homepage search button behavior
        /// 0 = Ricerca Dentro App
        /// 1 = Apri Url Esterno App inside Browser
        /// 2 = Apri Url Esterno App esterno Browser
        /// </summary>
        public static string ModeRicerca
        {
            // Kept as a string, so callers compare the text "0", "1" or "2" rather than a number;
            // empty when the server sent none.
            get { return UserPreferences.Get<string>("_modericerca", ""); }
            set { UserPreferences.Save<string>("_modericerca", value); }
        }

        /// <summary>
        /// Url Ricerca Esterna
        /// </summary>
        public static string UrlRicerca
        {
            get { return UserPreferences.Get<string>("_urlricerca", ""); }
            set { UserPreferences.Save<string>("_urlricerca", value); }
        }

        public static bool HasExternalCart
        {
            get { return UserPreferences.Get<bool>("_hasexternalcart", false); }
            set { UserPreferences.Save<bool>("_hasexternalcart", value); }
        }

        public static string UrlExternalCart
        {
            get { return UserPreferences.Get<string>("_urlcart", ""); }
            set { UserPreferences.Save<string>("_urlcart", value); }
        }

        /// <summary>
        /// Whitelabel
        /// </summary>
        public static string Whitelabel
        {
            get { return UserPreferences.Get<string>("_whitelabel", ""); }
            set { UserPreferences.Save<string>("_whitelabel", value); }
        }

        public static string AlertFilesTxt
        {
            get { return UserPreferences.Get<string>("_alertFilesTxt", ""); }
            set { UserPreferences.Save<string>("_alertFilesTxt", value); }
        }

        public static string QUATAREL
        {
            get { return UserPreferences.Get<string>("_quatarel", ""); }
            set { UserPreferences.Save<string>("_quatarel", value); }
        }

        public static string IdAttivitaAssistenza
        {
            get { return UserPreferences.Get<string>("_idattivitaassistenza", ""); }
            set { UserPreferences.Save<string>("_idattivitaassistenza", value); }
        }

        public static string AttivitaAssistenza
        {
            get { return UserPreferences.Get<string>("_attivitaassistenza", ""); }
            set { UserPreferences.Save<string>("_attivitaassistenza", value); }
        }

        /// <summary>
        /// Link shared by the "Condividi CalbeVia" menu entry; the entry is hidden while it is empty.
        /// </summary>
        public static string CalbeViaUrl
        {
            get { return UserPreferences.Get<string>("_calbeviaurl", null); }
            set { UserPreferences.Save<string>("_calbeviaurl", value); }
        }

        /// <summary>
        /// Stringa per Condividi in Invita Amico
        /// </summary>
        public static string InviteFriendText
        {
            get { return UserPreferences.Get<string>("_invitefriendtext", ""); }
            set {
                // A null value is ignored and the previous text stays stored; any other string,
                // the empty string included, replaces it.
                if (value != null) UserPreferences.Save<string>("_invitefriendtext", value);
            }
        }

        /// <summary>
        /// Stringa per Condividi in Invita COLLEGA Pro
        /// </summary>
        public static string InviteClienteText
        {
            get { return UserPreferences.Get<string>("_inviteclientetext", ""); }
            set { UserPreferences.Save<string>("_inviteclientetext", value); }
        }

        /// <summary>
        /// Stringa per Condividi in Invita AGENTE/RIVENDITORE Pro
        /// </summary>
        public static string InviteAgenteText
        {
            get { return UserPreferences.Get<string>("_inviteagentetext", ""); }
            set { UserPreferences.Save<string>("_inviteagentetext", value); }
        }

        public static List<MenuApiItem> MenuOrder
        {
            get { return UserPreferences.JsonGet<List<MenuApiItem>>("_menuorder", null); }
            set { UserPreferences.JsonSave<List<MenuApiItem>>("_menuorder", value); }
        }

        /// <summary>
        /// first theme = 1
        /// basic theme = 2
        /// 
        /// </summary>
        public static int CurrentTheme
        {
            // Default 1 when never saved; SaveData stores int.Parse of response.IdTemplateApp.
            get { return UserPreferences.Get<int>("_currentTheme", 1); }
            set { UserPreferences.Save<int>("_currentTheme", value); }
        }

        /// <summary>
        /// first theme = 1
        /// basic theme = 2
        /// 
        /// </summary>
        public static int CurrentMenuTheme
        {
            get { return UserPreferences.Get<int>("_currentMenuTheme", 1); }
            set { UserPreferences.Save<int>("_currentMenuTheme", value); }
        }

        /// <summary>
        /// Counts how many times the app has been launched
        /// </summary>
        public static int LaunchCount
        {
            get { return UserPreferences.Get<int>("_launchcount", 0); }
            // Private setter: only Initialize advances it, once per call, after reading it for the
            // first-launch and every-fifth-launch checks.
            private set { UserPreferences.Save<int>("_launchcount", value); }
        }

        /// <summary>
        /// Alerts that we have sent
        /// </summary>
        public static List<string> AlertSend
        {
            // Defaults to a new empty list when nothing is stored; Initialize empties it whenever
            // LaunchCount is a multiple of 5.
            get { return UserPreferences.JsonGet<List<string>>("_blockalertsend", new List<string>()); }
            set { UserPreferences.JsonSave<List<string>>("_blockalertsend", value); }
        }

        /// <summary>
        /// Gets the Orientation of the device
        /// </summary>
        public static DeviceOrientation CurrentDeviceOrientation => Valsaria.Configs.CurrentDeviceOrientation;

        /// <summary>
        /// Attiva Storico Ordini
        /// </summary>
        public static bool HasCart
        {
            get { return UserPreferences.Get<bool>("_hascart", false); }
            set { UserPreferences.Save<bool>("_hascart", value); }
        }

        /// <summary>
        /// Attiva Storico Appuntamenti
        /// </summary>
        public static bool HasCalendar
        {
            get { return UserPreferences.Get<bool>("_hascalendar", false); }
            set { UserPreferences.Save<bool>("_hascalendar", value); }
        }

        /// <summary>
        /// Abilita il Buono se non è attiva la fidelity
        /// </summary>
        public static bool HasCredit
        {
            get { return UserPreferences.Get<bool>("_hascredit", false); }
            set { UserPreferences.Save<bool>("_hascredit", value); }
        }

        /// <summary>
        ///  Se l'utente ha una APP di ordini personale
        /// </summary>
        public static bool PersonalApp
        {
            // Reads the stored or Guest user, so with nobody stored it is the Guest user's
            // personal_app value.
            get { return GetCurrentUser().personal_app; }
        }
        /// <summary>
        /// Attiva Buono Admin
        /// </summary>
        public static bool HasAdminCredit
        {
            get {
                // True as soon as one admin activity has HasCredit; a null or empty admin list
                // gives false. HasAdminCoda follows the same pattern with HasGestCoda.
                if (AdminActivities != null && AdminActivities.Count > 0)
                {
                    foreach(var activity in AdminActivities)
                    {
                        if (activity.HasCredit) return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Attiva Gestione Coda Admin
        /// </summary>
        public static bool HasAdminCoda
        {
            get {
                if (AdminActivities != null && AdminActivities.Count > 0)
                {
                    foreach (var activity in AdminActivities)
                    {
                        if (activity.HasGestCoda) return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 1 Coupon Share Attivo
        /// </summary>
        public static bool CouponShare
        {
            get { return UserPreferences.Get<bool>("_couponshare", false); }
            set { UserPreferences.Save<bool>("_couponshare", value); }
        }

        /// <summary>
        /// 1 se attiva la tessera
        /// </summary>
        public static bool HasTesseraAttiva
        {
            get { return UserPreferences.Get<bool>("_hastesseraattiva", false); }
            set { UserPreferences.Save<bool>("_hastesseraattiva", value); }
        }

        /// <summary>
        /// 1 se attiva la modalita cashback multilivello
        /// </summary>
        public static bool HasCashBackMultilivello
        {
            get { return UserPreferences.Get<bool>("_hascashbackmultilivello", false); }
            set { UserPreferences.Save<bool>("_hascashbackmultilivello", value); }
        }

        /// <summary>
        /// 1 se attiva la modalita cashback
        /// </summary>
        public static bool HasCashBack
        {
            get { return UserPreferences.Get<bool>("_hascashback", false); }
            set { UserPreferences.Save<bool>("_hascashback", value); }
        }

        /// <summary>
        /// 1 se attiva la privacy nuova
        /// </summary>
        public static string PrivacyNew
        {
            get { return UserPreferences.Get<string>("_privacynew", null); }
            set { UserPreferences.Save<string>("_privacynew", value); }
        }

        /// <summary>
        /// Privacy della community
        /// </summary>
        public static string CommunityPrivacy
        {
            get { return UserPreferences.Get<string>("_communityprivacy", null); }
            set { UserPreferences.Save<string>("_communityprivacy", value); }
        }

        /// <summary>
        /// Testo Incentivo Coupon
        /// </summary>
        public static string CouponText
        {
            get { return UserPreferences.Get<string>("_coupontext", null); }
            set { UserPreferences.Save<string>("_coupontext", value); }
        }

        /// <summary>
        /// Testo Incentivo Registrazione 
        /// </summary>
        public static string CashbackRegister
        {
            get { return UserPreferences.Get<string>("_cashbackregister", null); }
            set { UserPreferences.Save<string>("_cashbackregister", value); }
        }

        /// <summary>
        /// Testo Incentivo Ordine 
        /// </summary>
        public static string CashbackOrder
        {
            get { return UserPreferences.Get<string>("_cashbackorder", null); }
            set { UserPreferences.Save<string>("_cashbackorder", value); }
        }

        /// <summary>
        /// Testo Limite Incentivo Ordine
        /// </summary>
        public static string CashbackOrderLimit
        {
            get { return UserPreferences.Get<string>("_cashbackorderlimit", null); }
            set { UserPreferences.Save<string>("_cashbackorderlimit", value); }
        }

        /// <summary>
        /// Stiringa da mostrare sotto il QR Code Fidelity
        /// </summary>
        public static string PromoText
        {
            get { return UserPreferences.Get<string>("_promotext", null); }
            set { UserPreferences.Save<string>("_promotext", value); }
        }

        /// <summary>
        /// if True the user is a Retailers and he has subscriber agents
        /// </summary>
        public static bool GestioneAgenti
        {
            get { return UserPreferences.Get<bool>("_gestioneagenti", false); }
            set { UserPreferences.Save<bool>("_gestioneagenti", value); }
        }

        /// <summary>
        /// In memory only; SaveData overwrites it on every save, with null when the response
        /// carries none.
        /// </summary>
        public static Tavoli CustomerOfTable { get; set; }
        public static UserDataHttpResponse UserData {
            // Whole user-data response stored as JSON; ShowPrize and ShowScanMe read its iscritto
            // section.
            get { return UserPreferences.JsonGet<UserDataHttpResponse>("_userdata", null); }
            set { UserPreferences.JsonSave<UserDataHttpResponse>("_userdata", value); }
        }

        public static AppDashboardColors DashboardColors
        {
            get { return UserPreferences.JsonGet<AppDashboardColors>("_dashboardcolors", null); }
            set { UserPreferences.JsonSave<AppDashboardColors>("_dashboardcolors", value); }
        }

        /// <summary>
        /// Validity in minutes for the http cachable responses
        /// </summary>
        public static int CacheValidity {
            // Minutes, default 0 when never stored; copied from the response and compared in
            // CheckIfChanged.
            get { return UserPreferences.Get<int>("_cachevalidity", 0); }
            set { UserPreferences.Save<int>("_cachevalidity", value); }
        }

        /// <summary>
        /// Occurs when app configuration is loaded from internet
        /// </summary>
        public static EventHandler ConfigurationLoaded { get; set; }
        /// <summary>
        /// Occurs when second part of app configuration is loaded from internet
        /// </summary>
        public static EventHandler SecondConfigurationLoaded { get; set; }

        /// <summary>
        /// Initializes Prometheus assembly and starts loading the app configuration
        /// </summary>
        public static void Initialize()
        {
            // Valsaria is initialized before anything here reads Valsaria.Configs.AppVersion or
            // the other device values.
            Valsaria.Configs.Initialize();

            var device = DependencyService.Get<IDeviceInfo>();

            // Clears the sent-alert list on launches 0, 5, 10 and so on, using the count from
            // before this launch's increment.
            if (LaunchCount % 5 == 0)
                AlertSend = new List<string>();

            // Throws only after the alert reset, so the launch count is not advanced when the
            // device service is missing.
            if (device == null)
                throw new NotImplementedException();

            var query_params = new Dictionary<string, string>();

            // Very first launch: records the bundled ids, the running version and the first-run
            // flag, zeroes two unread counters and adds check_for_action to the first
            // configuration request.
            if (LaunchCount == 0)
            {
                UserPreferences.Save<string>("current_app_id", AppId);
                UserPreferences.Save<string>("current_app_name", AppName);
                UserPreferences.Save<bool>("first_run", false);
                UserPreferences.Save<string>("saved_version", Valsaria.Configs.AppVersion);
                DaLeggereNotifiche = 0;
                DaLeggereMessaggi = 0;
                query_params["check_for_action"] = "1";
            }

            // Incremented after the checks above, so the first launch sees 0 and the second sees
            // 1.
            ++LaunchCount;

            // Copies the stored ids into the current-app keys; on a first launch they equal AppId
            // and AppName.
            CurrentAppId = UserPreferences.Get<string>("current_app_id", AppId);
            CurrentAppName = UserPreferences.Get<string>("current_app_name", AppName);
            
            // Starts the network load with count 0; the launch bookkeeping above is already saved
            // whether or not the load succeeds.
            AsyncInitialize(query_params);

  
        }

        public static void ValidateUserPreferences()
        {
            // Clears all preferences once per UserpreferencesVersion value; after
            // ClearUserpreferences sets the flag, later calls do nothing.
            if (!IsValidUserPreferences)
                ClearUserpreferences();
        }

        private static void ClearUserpreferences()
        {
            // registration_id is read before ClearAll and written back after it, so that value
            // survives the wipe while everything else returns to its default.
            var registration_id = UserPreferences.Get<string>("registration_id", null);
            UserPreferences.ClearAll();
            UserPreferences.Save<string>("current_app_id", AppId);
            UserPreferences.Save<string>("current_app_name", AppName);
            CurrentAppId = UserPreferences.Get<string>("current_app_id", AppId);
            CurrentAppName = UserPreferences.Get<string>("current_app_name", AppName);
            UserPreferences.Save<bool>("first_run", false);
            UserPreferences.Save<string>("saved_version", Valsaria.Configs.AppVersion);
            UserPreferences.Save<string>("registration_id", registration_id);
            // Marks the preferences valid for the current UserpreferencesVersion, so
            // ValidateUserPreferences will not clear them again.
            IsValidUserPreferences = true;
        }

        public static void AsyncInitialize(Dictionary<string, string> QueryParams, int count = 0)
        {
            // Failures that increment count allow attempts with count 0 to 3; the fourth such
            // failure raises count to 4, clears preferences and restarts through Initialize, which
            // begins again at 0.
            if (count > 3)
            {
                ClearUserpreferences();
                Initialize();
                return;
            }

            Valsaria.Configs.Initialize();
            var helper = new HttpHelper();

            // In appeal mode the current app id is sent as activity_id; the same dictionary is
            // reused by every retry, so it keeps the key.
            if (IsAppeal)
                QueryParams["activity_id"] = CurrentAppId;

            helper.Get<ConfigsHttpResponse>("api_app_configuration.php", QueryParams);
            // Each retry creates a new HttpHelper with its own pair of handlers, and each handler
            // carries the count of the attempt that created it.
            helper.OnResult += async (sender, e) =>
            {
                try
                {
                    var args = (HttpHelperEventArgs<ConfigsHttpResponse>)e;
                    var response = args.response;

                    // A response with Success 0 is treated like a failure: the throw reaches the
                    // catch below, which counts it as an attempt and retries.
                    if (response.Success == 0)
                        throw new Exception();

                    // CheckIfChanged may clear preferences before comparing. When something
                    // differs, SaveData stores the response and raises ConfigurationLoaded itself;
                    // otherwise the event is raised here, so a successful load leads to one
                    // ConfigurationLoaded call whenever a handler is set.
                    bool changed = CheckIfChanged(response);
                    if(changed)
                    {
                        SaveData(response);
                    }
                    else
                    {
                        if (ConfigurationLoaded != null)
                            ConfigurationLoaded.Invoke(null, new EventArgs());
                    }

                    // The language is pushed to Valsaria on every successful load, whether or not
                    // anything changed.
                    Valsaria.Configs.LanguageCode = _languageCode;

                    // Set false before the prompt chain starts; a prompt that opens its page sets
                    // it back to true, and ShowScanMe sets it true whenever it shows its alert.
                    ShowPopUp = false;

                    // Runs the prompts in the order ShowPrize, AskAdmin, AskLive, AskPreferences,
                    // AskWinPlay, AskCommunity, ShowScanMe. Each calls the next only when it shows
                    // nothing or the user declines, so accepting one prompt ends the chain for
                    // this load. The methods are async void, so this call returns at once and the
                    // popups below are registered while the chain is still waiting.
                    ShowPrize(() =>
                    {
                        AskAdmin(() =>
                        {
                            AskLive(() =>
                            {
                                AskPreferences(() =>
                                {
                                    AskWinPlay(() =>
                                    {
                                        AskCommunity(() =>
                                        {
                                            ShowScanMe();
                                        });
                                    });
                                });
                            });
                        });
                    });

                    // Each server popup is registered with the application as non-blocking; none
                    // is shown from here directly.
                    if(response.PopUpToOpen != null && response.PopUpToOpen.Count > 0)
                    {
                        foreach(var p in response.PopUpToOpen)
                        {
                            var popup = new PromoPopup(p.titolo, p.testo, p.image, p.url).GetThemedPopup();
                            popup.isBlocking = false;
                            ((IPopupHelper)Xamarin.Forms.Application.Current).RegisterPopup(popup);
                        }
                    }

                }
                catch(Exception)
                {
                    // Any exception above, including a failed cast, a failed int.Parse in
                    // CheckIfChanged or a failed save, counts as one attempt and starts a fresh
                    // request with the same parameters.
                    ++count;
                    AsyncInitialize(QueryParams, count);
                }
            };

            helper.OnError += async (sender, e) =>
            {
                // Network-level errors wait 2 seconds and retry on the main thread without
                // increasing count, so they repeat until the network answers and never reach the
                // reset.
                if(e is HttpRequestException || e is WebException)
                {
                    await Task.Run(async () =>
                    {
                        await Task.Delay(2000);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            AsyncInitialize(QueryParams, count);
                        });
                    });
                }
                else
                {
                    // Other errors count toward the limit checked at the top of this method.
                    ++count;
                    AsyncInitialize(QueryParams, count);
                }
            };
        }

        private static async void AskPreferences(Action onCancel)
        {
            // Skip-switch pattern: a false flag is reset and the method returns without calling
            // onCancel, so AskWinPlay, AskCommunity and ShowScanMe do not run on this load.
            if (!AskPreferencesFlag)
            {
                AskPreferencesFlag = true;
                return;
            }
            // Each prompt waits 500 ms on Android before deciding, which also spaces out the
            // alerts of the chain on that platform.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // When ShowPreferenceConsegna is on and this is the first pass, it only marks
            // askedpreferences and does not call onCancel, so the chain stops here; otherwise it
            // hands on at once.
            if (ShowPreferenceConsegna && !askedpreferences && Prometheus.AppStatusWhenPush == AppStatus.Undefined)
            {
                askedpreferences = true;
            }
            else
            {
                onCancel?.Invoke();
            }
            askedpreferences = true;
        }

        private static async void AskAdmin(Action onCancel)
        {
            if(!AskAdminFlag)
            {
                AskAdminFlag = true;
                return;
            }
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // Shown only to a logged-in retailer admin with ViewPanel on, once per process, and
            // only while Prometheus.AppStatusWhenPush is Undefined. IsDisplayingFormsAlert is
            // raised for the duration of the alert and lowered on both answers.
            if (IsRetailer && IsUserLogged && IsAdmin && ViewPanel && !asked && Prometheus.AppStatusWhenPush == AppStatus.Undefined)
            {
                asked = true;
                Prometheus.IsDisplayingFormsAlert = true;

                var msgToDisplay = Strings.Get("enter_pannello");
                var cancelTxt = Strings.Get("continua_navigazione");
                var alertKind = AlertKind.Success;

                // With GestionePresenze on and a presenza record on the user, any one of the four
                // open or close flags replaces the message with alert_presenza_str, removes the
                // cancel text and switches to a generic alert.
                if (GestionePresenze && GetCurrentUser().presenza != null)
                {
                    if (GetCurrentUser().presenza.open_presenza_am
                        || GetCurrentUser().presenza.close_presenza_am
                        || GetCurrentUser().presenza.open_presenza_pm
                        || GetCurrentUser().presenza.close_presenza_pm)
                    {

                        msgToDisplay = GetCurrentUser().presenza.alert_presenza_str;
                        cancelTxt = "";
                        alertKind = AlertKind.Generic;
                    }
                }

                // DisplayAlert yields true for the accept button; accepting opens the admin panel
                // and ends the chain.
                if (await Prometheus.DisplayAlert(Strings.Get("benvenuto_amministratore") + " " + GetCurrentUser().nome_utente,
                                                    msgToDisplay,
                                                    Strings.Get("vai_pannello"),
                                                    cancelTxt, alertKind) == true)
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    await Prometheus.OpenAdminPanel();
                    ShowPopUp = true;
                }
                else
                {
                    Prometheus.IsDisplayingFormsAlert = false;
					// Declining while the Landing page is on screen sends the user to
					// GoProfessionisti instead of continuing the prompt chain.
					var page = Prometheus.GetPageOnScreen();
					if (page is global::Prometheus.Rentato.Landing)
					{
						((global::Prometheus.Rentato.Landing)page).GoProfessionisti();
					}
					else
					{
						onCancel?.Invoke();
					}
                }

            }
            else
            {
                onCancel?.Invoke();
            }
            asked = true;
        }


        private static async void AskLive(Action onCancel)
        {
            if (!AskLiveFlag)
            {
                AskLiveFlag = true;
                return;
            }
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // Offered when the streaming is online, once per process, and only while
            // AppStatusWhenPush is Undefined.
            if (OnlineLive && !askedlive && Prometheus.AppStatusWhenPush == AppStatus.Undefined)
            {
                askedlive = true;
                Prometheus.IsDisplayingFormsAlert = true;
                if (await Prometheus.DisplayAlert(TitoloLive,
                                                    Strings.Get("enter_diretta"),
                                                    Strings.Get("vai_diretta"),
                                                    Strings.Get("continua_navigazione"), AlertKind.Success) == true)
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                        // Keeps the video call page from opening twice: when an opening is already
                        // under way the method returns here, and askedlive stays set from the
                        // assignment above.
                        if (Prometheus.isVideoCallPageOpening) return;
                        Prometheus.isVideoCallPageOpening = true;

                        // The first callback closes the side menu through
                        // ControllerPage.IsPresented; the second is an empty handler.
                        VideocallHelper.OpenUserVideoCallPage(() => {
                            ControllerPage.IsPresented = false;
                        }, () => {});
                        

                        ShowPopUp = true;
                }
                else
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    onCancel?.Invoke();
                }
            }
            else
            {
                onCancel?.Invoke();
            }
            askedlive = true;
        }

        private static async void ShowPrize(Action onCancel)
        {
            if (!ShowPrizeFlag)
            {
                ShowPrizeFlag = true;
                return;
            }
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // Runs for a logged-in user whose stored iscritto has premio_pending different from
            // the empty string.
            if (IsUserLogged && UserData != null && UserData.iscritto != null 
                && UserData.iscritto.premio_pending != "" )
            {
                askedprize = true;
                Prometheus.IsDisplayingFormsAlert = true;

                string premiTxt = Strings.Get("hai") + " ";
                // premio_pending is text: "1" reads as a single prize, and any other value is
                // printed as the count, so "3" gives the premi wording with 3.
                if(UserData.iscritto.premio_pending == "1")
                {
                    premiTxt +=  Strings.Get("un_premio");
                }else
                {
                    premiTxt += UserData.iscritto.premio_pending + " " + Strings.Get("premi");
                }
                premiTxt += " " + Strings.Get("da_ritirare");

                if (await Prometheus.DisplayAlert(Strings.Get("bentornato") + " " + GetCurrentUser().nome_utente,
                                                    premiTxt,
                                                    Strings.Get("ritira_premio"),
                                                    Strings.Get("continua_navigazione"), AlertKind.Success) == true)
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    await Prometheus.OpenPrize();
                    ShowPopUp = true;
                }
                else
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    onCancel?.Invoke();
                }
            }
            else
            {
                onCancel?.Invoke();
            }
            askedprize = true;
        }

        private static async void AskWinPlay(Action onCancel)
        {
            if (!AskWinPlayFlag)
            {
                AskWinPlayFlag = true;
                return;
            }
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // Needs a logged-in user whose instant_win section has win_play set, once per process,
            // while AppStatusWhenPush is Undefined.
            if (IsUserLogged && GetCurrentUser() != null && GetCurrentUser().instant_win != null
                && GetCurrentUser().instant_win.win_play && !askedplay && Prometheus.AppStatusWhenPush == AppStatus.Undefined)
            {
                askedplay = true;
                Prometheus.IsDisplayingFormsAlert = true;

                string premiTxt = "";
                // A positive win_premio is shown as a formatted amount on the voucher; zero or
                // less falls back to the win_premio_testo description.
                if (GetCurrentUser().instant_win.win_premio > 0)
                {
                    premiTxt = "😃 " + Strings.Get("puoi_vincere_1") + " " + Prometheus.NumberFormat(GetCurrentUser().instant_win.win_premio, true) + " " + Strings.Get("sul_buono");
                }else
                {
                    premiTxt = "😃 " + Strings.Get("puoi_vincere_2") + " " + GetCurrentUser().instant_win.win_premio_testo + ".";
                }

                premiTxt += "\n" + Strings.Get("giocate_disponibili");

                if (await Prometheus.DisplayAlert(GetCurrentUser().instant_win.win_titolo,
                                                    premiTxt,
                                                    Strings.Get("gioca"),
                                                    Strings.Get("continua_navigazione"), AlertKind.Success) == true)
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    await Prometheus.OpenInstantWin();
                    ShowPopUp = true;
                }
                else
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    onCancel?.Invoke();
                }
            }
            else
            {
                onCancel?.Invoke();
            }
            askedplay = true;
        }

        private static async void ShowScanMe(Action onCancel = null)
        {
            // Table customers never get the ScanMe prompt; this test comes before the skip switch,
            // so a false ShowScanMeFlag stays false for them.
            if (IsTableCustomer) return; // Table Customer does not have any sense to open scanme

            if (!ShowScanMeFlag)
            {
                ShowScanMeFlag = true;
                return;
            }

            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // Requires a logged-in user with HasCredit, stored user data with a fidelity card, a
            // non-blank customer_code, no earlier ScanMe prompt in this process and
            // AppStatusWhenPush Undefined.
            if (IsUserLogged && HasCredit && UserData != null && UserData.iscritto != null &&
                UserData.iscritto.tessera_fidelity != null && GetCurrentUser().customer_code != null && !string.IsNullOrWhiteSpace(GetCurrentUser().customer_code) && !askedscan
                && Prometheus.AppStatusWhenPush == AppStatus.Undefined)
            {
                askedscan = true;
                Prometheus.IsDisplayingFormsAlert = true;

                string PointsStr = Strings.Get("tessera_punti_lower");
                if (!string.IsNullOrWhiteSpace(UserData.iscritto.tessera_fidelity.punti))
                {
                    // Points are parsed with the en-GB culture, so "12.5" reads as twelve and a
                    // half on any device, then printed with two decimals using the current
                    // culture; an empty value prints 0.
                    PointsStr += " (P.TI " + string.Format("{0:0.00}", double.Parse(UserData.iscritto.tessera_fidelity.punti, CultureInfo.CreateSpecificCulture("en-GB"))) + ")\n";
                }
                else
                {
                    PointsStr += " (P.TI " + string.Format("{0:0}", 0) + ")\n";
                }

                // The voucher value is formatted by Prometheus.NumberFormat; PromoText, when not
                // blank, follows after an empty line.
                PointsStr += Strings.Get("buono_spesa_lower") + " (" + Prometheus.NumberFormat(UserData.iscritto.valore_credito, true) + ") \n";

                if (!String.IsNullOrWhiteSpace(PromoText)) PointsStr += "\n\n" + PromoText;

                if (await Prometheus.DisplayAlert(Strings.Get("bentornato") + " " + GetCurrentUser().nome_utente,
                                                    PointsStr,
                                                    "Scan Me",
                                                    Strings.Get("continua_navigazione"), AlertKind.Success) == true)
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    await Prometheus.OpenScanMe();
                    ShowPopUp = true;
                }
                else
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    onCancel?.Invoke();
                }

                // ShowPopUp ends true after this alert whichever button was pressed.
                ShowPopUp = true;
            }
            else
            {
                onCancel?.Invoke();
            }
            askedscan = true;
        }

        private static async void AskCommunity(Action onCancel)
        {
            if (!AskCommunityFlag)
            {
                AskCommunityFlag = true;
                return;
            }
            if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                await Task.Delay(500);

            // Invites a logged-in user who is not yet in the community and has community_avvisa
            // set, when the activity has a community, once per process, while AppStatusWhenPush is
            // Undefined.
            if (HasCommunity && IsUserLogged && !GetCurrentUser().Community 
                && GetCurrentUser().community_avvisa && !askedcomm && Prometheus.AppStatusWhenPush == AppStatus.Undefined)
            {
                askedcomm = true;
                Prometheus.IsDisplayingFormsAlert = true;
                if (await Prometheus.DisplayAlert(Strings.Get("entra_community"),
                                                    CommunityPopUpText,
                                                    Strings.Get("vai_community"),
                                                    Strings.Get("continua_navigazione"), AlertKind.Success) == true)
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    await Prometheus.OpenCommunityIntro();
                    ShowPopUp = true;
                }
                else
                {
                    Prometheus.IsDisplayingFormsAlert = false;
                    onCancel?.Invoke();
                }
            }
            else
            {
                onCancel?.Invoke();
            }
            askedcomm = true;
        }

        public static bool CheckIfChanged(ConfigsHttpResponse response)
        {
            bool changed = false;

            // Check for version changes
            var saved_version = UserPreferences.Get<string>("saved_version", null);
            // Same version test as SaveData: no stored version, or a different app version when
            // the server asks for DeleteUserPreference, wipes preferences before comparing.
            // CurrentMenuColors then reads null, which alone marks the response as changed.
            if (string.IsNullOrWhiteSpace(saved_version) || (saved_version != Valsaria.Configs.AppVersion && response.DeleteUserPreference))
            {
                ClearUserpreferences();
            }

            // Strings use a blank-tolerant rule: different values count only when at least one
            // side is not blank. A stored null with an empty language gives no change; a stored
            // "it" with "en" does.
            changed |= _languageCode != response.Language
                && (!string.IsNullOrWhiteSpace(_languageCode) || !string.IsNullOrWhiteSpace(response.Language));
            // Switches sent as text are compared as response value == "1", the same form SaveData
            // stores.
            changed |= Flag != (response.Flag == "1");
            changed |= OnFlag != (response.OnFlag == "1");
            changed |= IsRetailer != (response.IsRetailer == "1");
            changed |= ViewPanel != response.ViewPanel;
            changed |= IsChatEnabled != (response.Chat == "1");
            changed |= UrlToRedirect != response.UrlToRedirect
            && (!string.IsNullOrWhiteSpace(UrlToRedirect) || !string.IsNullOrWhiteSpace(response.UrlToRedirect));
            changed |= HasNews != response.HasNews;
            changed |= HasGallery != response.HasGallery;
            changed |= HasVideoGallery != response.HasVideoGallery;
            changed |= HasSurvey != response.HasSurvey;
            changed |= HasBlog != response.HasBlog;
            changed |= HasEvents != response.HasEvents;
            changed |= HasDeadlines != response.HasDeadlines;
            changed |= HasProdMap != response.HasProdMap;
            changed |= IdVetrina != response.IdVetrina;
            changed |= IsTableCustomer != response.IsTableCustomer;
            changed |= TableCartExpireDate != response.TableCartExpireDate;
            changed |= IsAdmin != response.IsAdmin;
            changed |= CanManageDemos != (response.CanManageDemos == "1");
            changed |= HasDemoList != (response.HasDemoList == "1");
            changed |= HasCart != response.HasCart;
            changed |= HasCalendar != response.HasCalendar;
            changed |= HasCredit != response.HasCredit;
            changed |= ShowappealLogin != response.ShowAppealLogin;
            // int.Parse throws on a missing or non-numeric template id; AsyncInitialize then
            // counts the load as a failed attempt.
            changed |= CurrentTheme != int.Parse(response.IdTemplateApp);
            changed |= CurrentMenuTheme != int.Parse(response.IdTemplateMenuApp);

            // Colours are compared slot by slot over the stored list's length, indexing the
            // response list with the same index, so the response must carry at least as many
            // colours as are stored. Blank-tolerant as above.
            if (_mainColors != null)
            {
                for (int i = 0; i < _mainColors.Count; ++i)
                {
                    changed |= _mainColors[i] != response.BackgroundColors[i]
                        && (!string.IsNullOrWhiteSpace(_mainColors[i]) || !string.IsNullOrWhiteSpace(response.BackgroundColors[i]));
                }
            }

            if (_textColors != null)
            {
                for (int i = 0; i < _textColors.Count; ++i)
                {
                    changed |= _textColors[i] != response.TextColors[i]
                        && (!string.IsNullOrWhiteSpace(_textColors[i]) || !string.IsNullOrWhiteSpace(response.TextColors[i]));
                }
            }
            changed |= Disclaimer != response.Disclaimer
            && (!string.IsNullOrWhiteSpace(Disclaimer) || !string.IsNullOrWhiteSpace(response.Disclaimer));
            changed |= LogInMessage != response.LogInMessage
            && (!string.IsNullOrWhiteSpace(LogInMessage) || !string.IsNullOrWhiteSpace(response.LogInMessage));
            changed |= SignUpMessage != response.SignUpMessage
            && (!string.IsNullOrWhiteSpace(SignUpMessage) || !string.IsNullOrWhiteSpace(response.SignUpMessage));
            changed |= CurrentActivityName != response.AppName
            && (!string.IsNullOrWhiteSpace(CurrentActivityName) || !string.IsNullOrWhiteSpace(response.AppName));
            changed |= CurrentActivityCatalogueButton != response.DicituraCatalogo
            && (!string.IsNullOrWhiteSpace(CurrentActivityCatalogueButton) || !string.IsNullOrWhiteSpace(response.DicituraCatalogo));
            changed |= ChiamaText != response.DicituraChiama
            && (!string.IsNullOrWhiteSpace(ChiamaText) || !string.IsNullOrWhiteSpace(response.DicituraChiama));
            changed |= ChatText != response.DicituraChat
            && (!string.IsNullOrWhiteSpace(ChatText) || !string.IsNullOrWhiteSpace(response.DicituraChat));
            changed |= ChatTextAssistenza != response.DicituraChatAssistenza
            && (!string.IsNullOrWhiteSpace(ChatTextAssistenza) || !string.IsNullOrWhiteSpace(response.DicituraChatAssistenza));
            changed |= HomeText != response.DicituraHome
            && (!string.IsNullOrWhiteSpace(HomeText) || !string.IsNullOrWhiteSpace(response.DicituraHome));
            changed |= MapText != response.DicituraMappa
            && (!string.IsNullOrWhiteSpace(MapText) || !string.IsNullOrWhiteSpace(response.DicituraMappa));
            changed |= ScadenzaText != response.DicituraScadenza
            && (!string.IsNullOrWhiteSpace(ScadenzaText) || !string.IsNullOrWhiteSpace(response.DicituraScadenza));
            changed |= EvidenzaText != response.DicituraEvidenza
            && (!string.IsNullOrWhiteSpace(EvidenzaText) || !string.IsNullOrWhiteSpace(response.DicituraEvidenza));
            changed |= PromozioniText != response.DicituraPromozioni
            && (!string.IsNullOrWhiteSpace(PromozioniText) || !string.IsNullOrWhiteSpace(response.DicituraPromozioni));
            changed |= GalleryText != response.DicituraGallery
            && (!string.IsNullOrWhiteSpace(GalleryText) || !string.IsNullOrWhiteSpace(response.DicituraGallery));
            changed |= VideoGalleryText != response.DicituraVideoGallery
            && (!string.IsNullOrWhiteSpace(VideoGalleryText) || !string.IsNullOrWhiteSpace(response.DicituraVideoGallery));
            changed |= DisplayForms != response.DisplayForms;
            // Compared by plain inequality, so null against an empty string counts as a change.
            changed |= RetailerAppName != response.RetailerAppName; // Must never be empty

            // Check for colors changes
            if (CurrentMenuColors != null)
            {
                // With no stored menu colours, as after a wipe or on the first load, the response
                // always counts as changed.
                changed |=  !CurrentMenuColors.Equals(response.menu_colors);
            }
            else
            {
                changed = true;
            }


            // Categories count as changed when the counts differ or any pair fails Equal at the
            // same position; order matters, so the same categories in another order also count as
            // a change.
            if (CurrentActivityCategories != null && response.Categorie != null)
            {
                if (CurrentActivityCategories.Count != response.Categorie.Count)
                {
                    changed = true;
                }
                else
                {
                    for (int i = 0; i < CurrentActivityCategories.Count; ++i)
                    {
                        changed |= !CurrentActivityCategories[i].Equal(response.Categorie[i]);
                    }
                }
            }
            else
            {
                // When at least one side is null: both null means no change, exactly one null
                // means changed.
                changed |= (CurrentActivityCategories == null && response.Categorie == null) == false;
            }


            changed |= ModalitaCatalogo != response.ModalitaCatalogo;


            // MenuOrder follows the same count, position and null rules as the categories, using
            // Equals instead of Equal.
            if (MenuOrder != null && response.MenuOrder != null)
            {
                if (MenuOrder.Count != response.MenuOrder.Count)
                {
                    changed = true;
                }
                else
                {
                    for (int i = 0; i < MenuOrder.Count; ++i)
                    {
                        changed |= !MenuOrder[i].Equals(response.MenuOrder[i]);
                    }
                }
            }
            else
            {
                changed |= (MenuOrder == null && response.MenuOrder == null) == false;
            }

            changed |= _default_bg_color != response.DefaultBGColor
            && (!string.IsNullOrWhiteSpace(_default_bg_color) || !string.IsNullOrWhiteSpace(response.DefaultBGColor));
            changed |= _admin_console_bg_color != response.AdminConsoleBGColor
            && (!string.IsNullOrWhiteSpace(_admin_console_bg_color) || !string.IsNullOrWhiteSpace(response.AdminConsoleBGColor));

            // Privacy
            changed |= PrivacyNew != response.PrivacyNew;
            // Community
            changed |= CommunityPrivacy != response.CommunityPrivacy;

            // Lotteria
            changed |= CouponText != response.CouponText;
            changed |= CashbackRegister != response.CashbackRegister;
            changed |= CashbackOrder != response.CashbackOrder;
            changed |= CashbackOrderLimit != response.CashbackOrderLimit;
            changed |= PromoText != response.PromoText;
            changed |= HasTesseraAttiva != response.HasTesseraAttiva;
            changed |= HasCashBackMultilivello != response.HasCashBackMultilivello;

            // Community
            changed |= HasCommunity != response.HasCommunity;
            changed |= VisCarrelloAdmin != response.VisCarrelloAdmin;
            changed |= VisCalendarAdmin != response.VisCalendarAdmin;
            changed |= CommunityBgImage != response.CommunityBgImage;
            changed |= CommunityIntroduction != response.CommunityIntroduction;
            changed |= MaxCommunityPhotoNumber != response.MaxCommunityPhotoNumber;

            changed |= InviteFriendText != response.InviteFriendMessage;
            changed |= CacheValidity != response.CacheValidity;


            changed |= TitleLotteria != response.Lotteria;
            changed |= TitleInstantWin != response.InstantWin;
            changed |= IdInstantWin != response.IdInstantWin;

            changed |= SceltaAgenteChat != response.SceltaAgenteChat;

            // Exactly one side null is a change; both present are compared with Equals; both null
            // is no change.
            if ((DashboardColors == null && response.DashboardColors != null) || (DashboardColors != null && response.DashboardColors == null))
            {
                changed = true;
            }
            else if (DashboardColors != null)
            {
                changed |= !DashboardColors.Equals(response.DashboardColors);
            }



            // GetCurrentUser never returns null, so the first test reduces to the response having
            // no user, which always counts as a change; otherwise the stored or Guest user is
            // compared with Equals.
            if (GetCurrentUser() == null && response.CurrentLoggedUser != null || (GetCurrentUser() != null && response.CurrentLoggedUser == null))
            {
                changed = true;
            }
            else
            {
                changed |= !GetCurrentUser().Equals(response.CurrentLoggedUser);
            }

            // SaveData runs only when this returns true, so a setting added to SaveData but not
            // compared here is stored only when some compared field changes too.
            return changed;
        }

        public static void SaveData(ConfigsHttpResponse response)
        {
            var saved_version = UserPreferences.Get<string>("saved_version", null);
            // When CheckIfChanged ran first it has already stored the current saved_version, so
            // this block acts only when SaveData is called on its own; unlike ClearUserpreferences
            // it does not keep registration_id.
            if (string.IsNullOrWhiteSpace(saved_version) || (saved_version != Valsaria.Configs.AppVersion && response.DeleteUserPreference))
            {
                UserPreferences.ClearAll();
                UserPreferences.Save<string>("current_app_id", AppId);
                UserPreferences.Save<string>("current_app_name", AppName);
                CurrentAppId = UserPreferences.Get<string>("current_app_id", AppId);
                CurrentAppName = UserPreferences.Get<string>("current_app_name", AppName);
                UserPreferences.Save<bool>("first_run", false);
                UserPreferences.Save<string>("saved_version", Valsaria.Configs.AppVersion);
            }


            // The language is stored here; AsyncInitialize pushes it into Valsaria after this
            // method returns.
            _languageCode = response.Language;
            Flag = (response.Flag == "1");
            OnFlag = (response.OnFlag == "1");
            IsRetailer = (response.IsRetailer == "1");
            ViewPanel = response.ViewPanel;
            IsChatEnabled = (response.Chat == "1");
            IsVetrineEnabled = (response.GestioneVetrine == "1");
            GestionePresenze = (response.GestionePresenze == "1");


            IsLoginBinding = (response.LoginBinding == "1");
            IsGestHotel = (response.GestHotel == "1");
            IsGestStabilimento = (response.GestStabilimento == "1");
            IsGestSchede = (response.GestSchede == "1");
            SchedeConfiguration = response.SchedeConfiguration;
            IsGestCoda = (response.GestCoda == "1");
            TitleLotteria = response.Lotteria;
            TitleInstantWin = response.InstantWin;
            IdInstantWin = response.IdInstantWin;
            SceltaAgenteChat = response.SceltaAgenteChat;
            RegConfirm = response.RegConfirm;

            ShowPreferenceConsegna = response.ShowPreferenceConsegna;

            UrlToRedirect = response.UrlToRedirect;
            HasNews = response.HasNews;
            HasGallery = response.HasGallery;
            HasVideoGallery = response.HasVideoGallery;
            HasSurvey = response.HasSurvey;
            HasBlog = response.HasBlog;
            HasEvents = response.HasEvents;
            HasDeadlines = response.HasDeadlines;
            HasProdMap = response.HasProdMap;
            IsTableCustomer = response.IsTableCustomer;
            // Assigning TableCartExpireDate also starts the countdown timer when the date is not
            // blank.
            TableCartExpireDate = response.TableCartExpireDate;
            CanManageDemos = (response.CanManageDemos == "1");
            HasDemoList = (response.HasDemoList == "1");
            HasCart = response.HasCart;
            HasCalendar = response.HasCalendar;
            HasCredit = response.HasCredit;
            ShowappealLogin = response.ShowAppealLogin;
            // int.Parse throws on a bad template id; the values written before it stay saved, and
            // the exception reaches the catch in AsyncInitialize.
            CurrentTheme = int.Parse(response.IdTemplateApp);
            CurrentMenuTheme = int.Parse(response.IdTemplateMenuApp);
            // The casts require the response lists to be List<string>; the setters then replace
            // blank entries with the default colours in those same lists.
            _mainColors = (List<string>)response.BackgroundColors;
            _textColors = (List<string>)response.TextColors;
            Disclaimer = response.Disclaimer;
            LogInMessage = response.LogInMessage;
            SignUpMessage = response.SignUpMessage;
            CurrentActivityName = response.AppName;
            CurrentActivityCatalogueButton = response.DicituraCatalogo;
            CurrentMenuColors = response.menu_colors;
            MapText = response.DicituraMappa;
            HomeText = response.DicituraHome;
            ChiamaText = response.DicituraChiama;
            ChatText = response.DicituraChat;
            ChatTextAssistenza = response.DicituraChatAssistenza;
            IdAttivitaAssistenza = response.IdAttivitaAssistenza;
            AttivitaAssistenza = response.AttivitaAssistenza;
            DicituraCarrello = response.DicituraCarrello;
            DicituraOrdini = response.DicituraOrdini;
            IconCarrello = response.IconCarrello;
            DicituraScanMe = response.DicituraScanMe;
            DicituraLive = response.DicituraLive;
            HasLive = response.HasLive;
            HasCall = response.HasCall;
            OnlineLive = response.OnlineLive;
            TestoLive = response.TestoLive;
            Valuta = response.Valuta;
            Decimali = response.Decimali;
            Migliaia = response.Migliaia;
            FooterWww = response.FooterWww;
            FooterImage = response.FooterImage;
            TitoloLive = response.TitoloLive;
            ModeRicerca = response.ModeRicerca;
            UrlRicerca = response.UrlRicerca;
            HasExternalCart = response.HasExternalCart;
            UrlExternalCart = response.UrlExternalCart;
            Whitelabel = response.Whitelabel;
            AlertFilesTxt = response.AlertFilesTxt;
            QUATAREL = response.QUATAREL;
            ScadenzaText = response.DicituraScadenza;
            EvidenzaText = response.DicituraEvidenza;
            PromozioniText = response.DicituraPromozioni;
            GalleryText = response.DicituraGallery;
            VideoGalleryText = response.DicituraVideoGallery;
            DisplayForms = response.DisplayForms;
            CurrentActivityCategories = response.Categorie;
            ModalitaCatalogo = response.ModalitaCatalogo;
            MenuOrder = response.MenuOrder;
            _default_bg_color = response.DefaultBGColor;
            _admin_console_bg_color = response.AdminConsoleBGColor;
            RetailerAppName = response.RetailerAppName;


            PrivacyNew = response.PrivacyNew;
            CommunityPrivacy = response.CommunityPrivacy;

            CouponShare = response.CouponShare;
            CouponText = response.CouponText;
            CashbackRegister = response.CashbackRegister;
            CashbackOrder = response.CashbackOrder;
            CashbackOrderLimit = response.CashbackOrderLimit;
            PromoText = response.PromoText;
            HasTesseraAttiva = response.HasTesseraAttiva;
            HasCashBack = response.HasCashBack;
            HasCashBackMultilivello = response.HasCashBackMultilivello;



            GestioneAgenti = response.GestioneAgenti;
            if (response.CustomerOfTable != null)
                CustomerOfTable = response.CustomerOfTable;
            else
                CustomerOfTable = null;


            Community = response.Community;
            HasCommunity = response.HasCommunity;
            CommunityBgImage = response.CommunityBgImage;
            CommunityIntroduction = response.CommunityIntroduction;
            CommunityPopUpText = response.CommunityPopUpText;
            MaxCommunityPhotoNumber = response.MaxCommunityPhotoNumber;
            // InviteFriendText ignores null, so a response without the message keeps the previous
            // text.
            InviteFriendText = response.InviteFriendMessage;
            InviteClienteText = response.InviteClienteMessage;
            InviteAgenteText = response.InviteAgenteMessage;
            CacheValidity = response.CacheValidity;


            IdVetrina = response.IdVetrina;

            HpIframe = response.HpIframe;
            HpIframeTitle = response.HpIframeTitle;
            HpIframeUrl = response.HpIframeUrl;

            APPortaUrl = response.APPortaUrl;
            // Normalizes every writable string property of the dashboard colours before storing: a
            // missing "#" is added, so "abc123" becomes "#abc123", and a value Color.FromHex
            // rejects is replaced with "#333333". Null properties and non-string properties are
            // left as they are.
            if (response.DashboardColors != null)
            foreach (PropertyInfo info in response.DashboardColors.GetType().GetProperties())
            {
                object oVal = info.GetValue(response.DashboardColors, null);
                if (info.GetSetMethod() != null)
                {
                    var valString = oVal as string;
                    if (valString != null)
                    {
                        if (!valString.StartsWith("#", StringComparison.InvariantCultureIgnoreCase))
                        {
                            valString = "#" + valString;
                        }
                        try{
                            // The parsed colour is discarded; the call is there so an invalid
                            // value throws into the catch and gets the fallback.
                            var k = Color.FromHex(valString);
                            info.SetValue(response.DashboardColors, valString);
                        }
                        catch
                        {
                            info.SetValue(response.DashboardColors, "#333333");
                        }
                    }
                }
            }

            // Stored after normalization, so readers of DashboardColors get values that parse as
            // colours.
            DashboardColors = response.DashboardColors;

            // The user from the response is stored as is; GetCurrentUser, IsAdmin and the admin
            // properties read it from here on.
            SaveCurrentUser(response.CurrentLoggedUser);

            // A registered ConfigurationLoaded handler takes over refreshing; without one the
            // application's RefreshData is called directly.
            if (ConfigurationLoaded != null)
                ConfigurationLoaded.Invoke(null, new EventArgs());
            else
                ((IRefreshContentManager)Xamarin.Forms.Application.Current).RefreshData();
        }

        public async static void LoadOtherParams(bool skip = false)
        {
            // With skip false it only starts ShowcasePage.LoadActivityAsync and neither raises
            // SecondConfigurationLoaded nor sets LoadAtLeasOnce here; with skip true it raises the
            // event at once and records that the second part has loaded.
            if (!skip)
                Activity.ShowcasePage.LoadActivityAsync();
            else
            {
                if (SecondConfigurationLoaded != null)
                    SecondConfigurationLoaded.Invoke(null, new EventArgs());

                LoadAtLeasOnce = true;
            }
        }

        /// <summary>
        /// Adds default query params to an HTTP GET request
        /// </summary>
        /// <returns>The static http query parameters.</returns>
        /// <param name="queryParams">Query parameters.</param>
        public static Dictionary<string, string> AddStaticHttpQueryParams(Dictionary<string, string> queryParams = null, bool isCacheable = false)
        {
            // A null dictionary is replaced with a new one; otherwise the caller's dictionary is
            // filled in place and also returned.
            if (queryParams == null)
                queryParams = new Dictionary<string, string>();

            // Common fields sent with every request: the key, operating system, device id, the
            // language as "_" plus the code, and the app version twice under two names.
            queryParams["api_key"] = ApiKey;
            queryParams["sistema_operativo"] = Valsaria.Configs.DeviceOs;
            queryParams["device"] = Valsaria.Configs.DeviceId;
            queryParams["language"] = string.Format("_{0}", Valsaria.Configs.LanguageCode);
            queryParams["app_version"] = Valsaria.Configs.AppVersion;
            queryParams["app_release"] = Valsaria.Configs.AppVersion;

            // Outside appeal mode the request names the current app and the bundled source app; in
            // appeal mode app is simply "appeal" and no activity_id is added here.
            if (!IsAppeal)
            {
                queryParams["app"] = Configs.CurrentAppName;
                queryParams["source_app"] = Configs.AppId;
                queryParams["source_app_name"] = Configs.AppName;
                // tipo_cliente falls back to "0" when TipoCliente is null or empty.
                queryParams["tipo_cliente"] = string.IsNullOrEmpty(TipoCliente) ? "0" : TipoCliente;

                // A caller-supplied activity_id is kept unless blank; a missing or blank one
                // becomes CurrentAppId.
                if (queryParams.ContainsKey("activity_id"))
                {
                    if(string.IsNullOrWhiteSpace(queryParams["activity_id"]))
                    {
                        queryParams["activity_id"] = CurrentAppId;
                    }
                }
                else
                {
                    queryParams["activity_id"] = CurrentAppId;
                }
            }
            else
            {
                queryParams["app"] = "appeal";
            }

            // Coordinates are sent only when both lie in valid ranges; the 360 start values of Lat
            // and Lng fail the test, so nothing is sent until real positions are set.
            if(Lat <= 90 && Lat >= -90 && Lng <= 180 && Lng >= -180)
            {
                // Replacing "," keeps a decimal point when the current culture uses a comma: 45,5
                // becomes 45.5.
                queryParams["lat"] = Lat.ToString().Replace(",",".");
                queryParams["lng"] = Lng.ToString().Replace(",", ".");
            }

            var registrationId = UserPreferences.Get<string>("registration_id", null);
            // A stored registration id always wins. Without one, a non-blank value passed in by
            // the caller is removed, while a blank one is left in place.
            if (!string.IsNullOrWhiteSpace(registrationId))
            {
                queryParams["registration_id"] = UserPreferences.Get<string>("registration_id", null);
            }
            else
            {
                if (queryParams.ContainsKey("registration_id") && !string.IsNullOrWhiteSpace(queryParams["registration_id"]))
                {
                    queryParams.Remove("registration_id");
                }
            }

            var token = Configs.Token;
            // Same rule for the session token: Token wins when non-blank; otherwise a non-blank
            // token passed in by the caller is removed.
            if (!string.IsNullOrWhiteSpace(token))
            {
                queryParams["token"] = token;
            }
            else
            {
                if (queryParams.ContainsKey("token") && !string.IsNullOrWhiteSpace(queryParams["token"]))
                {
                    queryParams.Remove("token");
                }
            }

            if(!isCacheable)
            {
                // Non-cacheable requests get a timestamp down to ten-thousandths of a second, so
                // two such calls produce different query strings; cacheable ones omit it so
                // identical requests stay identical.
                queryParams["time"] = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }
            


            // Device details are added only when the platform registers IDeviceInfo; without it
            // the parameters go out without them.
            var device = Xamarin.Forms.DependencyService.Get<IDeviceInfo>();
            if (device != null)
            {
                queryParams["device_os"] = device.DeviceOs;
                queryParams["os_version"] = device.OSVersion;
                queryParams["device_height"] = device.ScreenHeight.ToString();
                queryParams["device_width"] = device.ScreenWidth.ToString();
            }

            return queryParams;
        }

        public static Entities.User GetCurrentUser()
        {
            // Deserializes the stored user on each call; with none stored it returns a new,
            // unsaved Guest user, so callers never see null.
            var currentUser = UserPreferences.JsonGet<Entities.User>("user", null);

            if (currentUser == null)
            {
                currentUser = new Entities.User();
                currentUser.nome = "Guest";
            }

            return currentUser;
        }

        public static void SaveCurrentUser(Entities.User currentUser)
        {
            // Overwrites the stored user; IsAdmin, AdminActivities, VisCarrelloAdmin and the
            // prompts all read what is saved here.
            UserPreferences.JsonSave<Entities.User>("user", currentUser);
        }


        /// <summary>
        /// Destroys the app token and current user
        /// </summary>
        public static void Logout()
        {
            // Removing "logged" makes IsUserLogged false at once; the token is then cleared under
            // its lock.
            UserPreferences.Remove("logged");
            Configs.Token = null;
            // The social login service from DependencyService is logged out as well, before the
            // stored user is removed and the application runs its own logout.
            DependencyService.Get<IFacebookLoginService>().Logout();
            // With the user removed, GetCurrentUser returns the Guest user from here on.
            UserPreferences.Remove("user");

            ((ILogoutManager)Xamarin.Forms.Application.Current).Logout();
        }
    }
}
