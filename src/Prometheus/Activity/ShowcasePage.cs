/*
 * Builds the themed showcase page for an activity and wires its events to chat, phone dialing,
 * gallery modals, check-in and favourite toggling. GetThemedPage picks the title and creates the
 * FirstTheme page. Its handlers read the shared Configs.CurrentActivity, and the load-success
 * handler overwrites that activity and refreshes the menu when it changed. LoadActivityAsync
 * separately fetches the activity profile and stores the activity, blocks and site gallery in
 * Configs. It then reports through the static ActivityLoadedAsync or ActivityLoadedAsyncError
 * handlers. SetFavourite flips the page's favourite flag at once and flips it back on any failure.
 */
using System;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.HttpResponses.Converters;
using Xamarin.Forms;
using Prometheus.FirstTheme.Activity;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Valsaria.UI.Themes;
using Valsaria.UI.Pages;
using Prometheus.Helpers;
using Prometheus.Media;
using Valsaria.Services;
using Prometheus.Resources;
using Valsaria.Utils;

namespace Prometheus.Activity
{
    public class ShowcasePage : IThemedPage
    {
        /// <summary>
        /// Activity passed to the constructor and handed on to the themed page. SetFavourite reads
        /// its Id, so favourite toggling needs it set.
        /// </summary>
        private Core.Entities.Activity ReferenceActivity { get; set; }

        public ShowcasePage(Core.Entities.Activity referenceActivity = null) {
            ReferenceActivity = referenceActivity;
        }
        
        public Page GetThemedPage(params object[] args) {
            string title = Strings.Get("Showcase");
            // The configured activity name replaces the localized default title only when it has
            // visible text and appeal mode is off.
            if (!string.IsNullOrWhiteSpace(Configs.CurrentActivityName) && !Configs.IsAppeal)
            {
                title = Configs.CurrentActivityName;
            }
            int theme = Configs.CurrentTheme;
            
            FirstTheme.Activity.ShowcasePage showcasePage = new FirstTheme.Activity.ShowcasePage(ReferenceActivity)
            {
                Title = title
            };
            showcasePage.ChatButtonClicked += (sender, e) => {
                if (Configs.CurrentActivity == null) return;
                ChatHelper.LoadChatPage(Configs.CurrentActivity.Sedi);
            };
            showcasePage.PhoneButtonClicked += (sender, eventArgs) => {
                IPhoneService phoneService = DependencyService.Get<IPhoneService>();
            
                if (phoneService == null) return;
                
                // With more than one venue, the user picks one in a popup. With exactly one, it is
                // dialed directly. With no current activity or no venues, a generic error is
                // shown.
                if (Configs.CurrentActivity != null && Configs.CurrentActivity.Sedi != null && Configs.CurrentActivity.Sedi.Count > 1) {
                    IPopupForResult<Sede> popup = Instantiator.GetThemedPopupForResult<VenueSelectPopup, Sede>(Configs.CurrentActivity.Sedi);
                    popup.OnResult += (o, resultEventArgs) => {
                        // Dials telefono_1 when it is non-empty, otherwise telefono_2, and alerts
                        // when both are null or empty.
                        if (resultEventArgs.Result.telefono_1 != null && resultEventArgs.Result.telefono_1 != "") {
                            phoneService.DialNumber(resultEventArgs.Result.telefono_1);
                        } else if (resultEventArgs.Result.telefono_2 != null && resultEventArgs.Result.telefono_2 != "") {
                            phoneService.DialNumber(resultEventArgs.Result.telefono_2);
                        } else {
                            global::Prometheus.Prometheus.DisplayAlert(Strings.Get("Attention"), Strings.Get("NoPhoneNumber"), Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                        }
                    };
                    ControllerPage.ShowPopup(popup);
                } else if (Configs.CurrentActivity != null && Configs.CurrentActivity.Sedi != null && Configs.CurrentActivity.Sedi.Count > 0) {
                    // The single venue is wrapped in the same args type as a popup result so the
                    // branch below can repeat the popup handler's number checks.
                    OnPopupResultEventArgs<Sede> resultEventArgs = new OnPopupResultEventArgs<Sede>();
                    resultEventArgs.Result = Configs.CurrentActivity.Sedi[0];
                    if (resultEventArgs.Result.telefono_1 != null && resultEventArgs.Result.telefono_1 != "") {
                        phoneService.DialNumber(resultEventArgs.Result.telefono_1);
                    } else if (resultEventArgs.Result.telefono_2 != null && resultEventArgs.Result.telefono_2 != "") {
                        phoneService.DialNumber(resultEventArgs.Result.telefono_2);
                    } else {
                        global::Prometheus.Prometheus.DisplayAlert(Strings.Get("Attention"), Strings.Get("NoPhoneNumber"), Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
                    }
                } else {
                    global::Prometheus.Prometheus.DisplayUnknownError();
                }
            };
            showcasePage.LogoImageClicked += (sender, eventArgs) => {
                // The logo opens a modal gallery of the element's Images, while a gallery tap
                // opens its Gallery list.
                ControllerPage.OpenModalPage(Instantiator.GetThemedPage<GalleryPage>(eventArgs.Element.Images));
            };
            showcasePage.GalleryImageClicked += (sender, eventArgs) => {
                ControllerPage.OpenModalPage(Instantiator.GetThemedPage<GalleryPage>(eventArgs.Element.Gallery));
            };
            // Any exception here is swallowed, so a failed cast leaves
            // Configs unchanged and FirstResponderIsLoading still set.
            showcasePage.SuccessfullyLoadActivity += (sender, eventArgs) => {
                try
                {
                    // The menu decision is computed before CurrentActivity is overwritten, because
                    // comparing afterwards would always find them equal. object.Equals copes with
                    // a null current activity. In appeal mode the menu is never reloaded.
                    bool reloadMenu = !Configs.IsAppeal && !object.Equals(Configs.CurrentActivity, ((ActivityEventArgs)eventArgs).Activity);

                    Configs.CurrentActivity = ((ActivityEventArgs)eventArgs).Activity;
                    
                    if (reloadMenu)
                    {
                        ControllerPage.RefreshMenu();
                    }

                    // The global loading flag is cleared only after the new activity is stored and
                    // the menu refreshed.
                    global::Prometheus.Prometheus.FirstResponderIsLoading = false;
                }catch(Exception){}
            };

            showcasePage.CheckinButtonClicked += (sender, e) => {
                // The flag is set on the showcase page before the check-in page is pushed on top
                // of it.
                showcasePage.ReloadOnAppearingFlag = true;
                ControllerPage.PushNewPage((new CheckinPage("room")).GetThemedPage());
            };
            showcasePage.FavButtonClicked += (sender, e) => {
                SetFavourite(showcasePage);
            };

            return showcasePage;
        }

        /// <summary>
        /// Static handlers shared by every caller. Assigning one replaces the earlier subscriber,
        /// and both are invoked with a null sender.
        /// </summary>
        public static EventHandler ActivityLoadedAsync { get; set; }
        public static EventHandler ActivityLoadedAsyncError { get; set; }
        
        public static void LoadActivityAsync()
        {
            HttpHelper httpHelper = new HttpHelper();
            httpHelper.Get<ActivityHttpResponse>("api_activity_profile.php", null, new HomePageElementConverter());
            httpHelper.OnResult += (sender, e) =>
            {
                try
                {
                    // A result of another type, or a null response, throws here and is reported
                    // through ActivityLoadedAsyncError by the catch below.
                    HttpHelperEventArgs<ActivityHttpResponse> eventArgs = (HttpHelperEventArgs<ActivityHttpResponse>) e;
                    ActivityHttpResponse response = eventArgs.response;

                    // Only Success == 1 counts as success. The activity, blocks and site gallery
                    // are all stored in Configs before ActivityLoadedAsync is raised.
                    if (response.Success == 1)
                    {
                        Configs.CurrentActivity = response.Activity;
                        Configs.Blocchi = response.blocchi;
                        Configs.SiteGalleryElements = response.galleria_sito;

                        ActivityLoadedAsync?.Invoke(null, new EventArgs());
                    }
                    else
                    {
                        ActivityLoadedAsyncError?.Invoke(null, new EventArgs());
                    }
                }
                catch (Exception exception)
                {
                    ActivityLoadedAsyncError?.Invoke(null, new EventArgs());
                }
            };
            // Transport errors reach listeners through the same error handler as failed or
            // unreadable responses.
            httpHelper.OnError += (sender, e) => {
                ActivityLoadedAsyncError?.Invoke(null, new EventArgs());
            };
        }

        /// <summary>
        /// Optimistic toggle: the flag flips first and the action sent matches the new state. Every
        /// failure path flips it back and shows an error. Example: IsFavourite false becomes true
        /// and action=create is sent. A reply with Success 0 restores false.
        /// </summary>
        public void SetFavourite(FirstTheme.Activity.ShowcasePage page)
        {
            page.IsFavourite = !page.IsFavourite;

            HttpHelper httpHelper = new HttpHelper();

            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            if (page.IsFavourite)
                parameters["action"] = "create";
            else
                parameters["action"] = "delete";

            // The server identifies the activity by the reference activity's Id, so this page must
            // have been built with one.
            parameters["activity_id"] = ReferenceActivity.Id;

            httpHelper.Get<HttpResponse>("api_favourites.php", parameters);
            httpHelper.OnResult += (sender, e) =>
            {
                try
                {
                    HttpResponse response = ((HttpHelperEventArgs<HttpResponse>)e).response;
                    if (response.Success != 1)
                    {
                        page.IsFavourite = !page.IsFavourite;
                        global::Prometheus.Prometheus.DisplayUnknownError();
                    }
                }
                catch (Exception ex)
                {
                    page.IsFavourite = !page.IsFavourite;
                    global::Prometheus.Prometheus.DisplayUnknownError(ex);
                }
            };
            httpHelper.OnError += (sender, e) => {
                page.IsFavourite = !page.IsFavourite;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
