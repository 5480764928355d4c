/*
 * Shows a loading screen while configuration and the current activity load, then swaps in the
 * themed main page after asking for permissions. The constructor hooks static events into a chain:
 * the first configuration event loads further parameters, the second starts the activity load, and
 * the two activity events either replace the main page or put the page into a retry state. A
 * ten-second timer checks the same completion condition as a fallback. Leaving the page drops
 * those static subscriptions once loading has finished, so a later instance can hook them again.
 * Three animation methods cross-fade the loader, label and button between states.
 */
using Prometheus.Activity;
using Prometheus.Core;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prometheus.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Device = Xamarin.Forms.Device;

namespace Prometheus.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstLoadPage : ContentPage
    {
        /// <summary>
        /// Static so other code can learn when loading ends; the constructor sets it to null, so
        /// only handlers added after the latest page is built are raised. It fires right after
        /// ReplaceMainPage is called, and that call only queues the page swap, so it can run before
        /// the main page has changed.
        /// </summary>
        public static EventHandler LoadingOver { get; set; }
        /// <summary>
        /// Set once the main page has been swapped in; the fallback timer checks it so that it does
        /// not start another swap.
        /// </summary>
        private bool _permissionRequested = false;
        /// <summary>
        /// True while the page is in the retry state after an activity load error; the retry click
        /// handler checks and clears it, so one tap starts one reload.
        /// </summary>
        private bool _errorOccurred = false;

        public FirstLoadPage(string PageText = null)
        {
            InitializeComponent();
            Valsaria.Configs.Initialize();
            LoadingOver = null;
            Title = Strings.Get("Loading");

            // Blank or whitespace text falls back to the localized default message.
            if (String.IsNullOrWhiteSpace(PageText))
                label.Text = Strings.Get("FirstLoadingMessage");
            else
                label.Text = PageText;

            // iOS gets the thin font on both views; other platforms set the font family to null,
            // which leaves the default font.
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    label.FontFamily = "HelveticaNeue-Thin";
                    button.FontFamily = "HelveticaNeue-Thin";
                    break;
                default:
                    label.FontFamily = null;
                    button.FontFamily = null;
                    break;
            }

            label.FontSize = 20;
            // Android enlarges the button text; other platforms push the label down with a 50-unit
            // top margin instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                button.FontSize = 20;
            }
            else
                label.Margin = new Thickness(0, 50, 0, 0);

            // Each static event is hooked only while it has no subscriber, so a new page adds
            // nothing while an earlier page's handlers are still attached; UnsuscribeAll nulls
            // them so a later instance can subscribe again.
            if (Configs.ConfigurationLoaded == null)
                Configs.ConfigurationLoaded += Configs_ConfigurationLoaded;
            if (Configs.SecondConfigurationLoaded == null)
                Configs.SecondConfigurationLoaded += Configs_SecondConfigurationLoaded;
            if (ShowcasePage.ActivityLoadedAsync == null)
                ShowcasePage.ActivityLoadedAsync += (sender, e) =>
                {
                    // A success after an earlier failure clears the retry state before the main
                    // page is swapped in.
                    _errorOccurred = false;
                    button.IsEnabled = true;
                    ReplaceMainPage();
                    LoadingOver?.Invoke(this, new EventArgs());
                };

            if (ShowcasePage.ActivityLoadedAsyncError == null)
            {
                ShowcasePage.ActivityLoadedAsyncError += (sender, e) =>
                {
                    ErrorAnimation();
                    _errorOccurred = true;
                    button.IsEnabled = true;
                    this.Title = "Ops...";
                    // A new Clicked handler is added on every load error, so after n failures one
                    // tap runs n handlers; the first one clears _errorOccurred, so a tap retries
                    // only once.
                    button.Clicked += (s,ev) => 
                    {
                        if (_errorOccurred)
                        {
                            _errorOccurred = false;
                            // Shows the spinner again, which ErrorAnimation faded out, and
                            // disables the button until the next result enables it.
                            loader.Opacity = 1;
                            ShowcasePage.LoadActivityAsync();
                            button.IsEnabled = false;
                        }
                    };
                };
            }
            
            // Fallback poll every 10 seconds: once configuration has loaded at least once and an
            // activity exists, the main page is shown if no load event has shown it yet. Returning
            // false stops the timer.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                var p = Configs.LoadAtLeasOnce && Configs.CurrentActivity != null;
                if (p && !_permissionRequested)
                    ReplaceMainPage();
                // Returning !p stops the timer at the first tick where loading is complete, even
                // when the swap already happened, so the poll calls ReplaceMainPage at most once.
                return !p;
            });
        }

        /// <summary>
        /// Swaps in the themed main page only after permissions are handled; it runs from the
        /// load-finished handler, or from the 10-second poll when that handler has not run.
        /// </summary>
        private async void ReplaceMainPage()
        {
            // Callers are event handlers or a timer callback, so the work is posted to the UI
            // thread that the page and view changes need; because the method only posts, it
            // returns before any of that work runs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The themed page is built before permissions are asked, and the same instance is
                // both shown and reused by the button handler below.
                var mnPage = (new ControllerPage().GetThemedPage());

                //IF IS IOS THE PERMISSION DIALOG WILL SHOW UP LATER
                //SO WE KEEP THE LOADING PAGE AS MAIN PAGE FOR ALL THE TIME
                //BEFORE ASKING THE USER TO GRANT PERMISSIONS LIKE IN ANDROID
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the permission prompt is requested through a platform service after a
                    // one-second wait; if no service is registered, that step is skipped and the
                    // swap goes on.
                    await Task.Delay(1000);
                    var ds = DependencyService.Get<IPermissionRequester>();
                    if(ds != null)
                    ds.RequestPermission();
                }
                else
                {
                    // Elsewhere the page first animates to its finished state, then waits for the
                    // permission requests to end before swapping.
                    SecondAnimation();
                    await GetPermissions();
                }

                Prometheus.StartLocationService();
                Application.Current.MainPage =  mnPage;
                _permissionRequested = true;

                // The button, relabelled by SecondAnimation on non-iOS platforms, shows the same
                // main page again if this page is displayed once more.
                button.Clicked += (s, args) =>
                {
                    Application.Current.MainPage = mnPage;
                };

            });
        }

        [Obsolete]
        public static async Task<bool> GetPermissions()
        {
            // Starts true, so an empty request list or an exception in either step reports
            // success.
            var permissionsGranted = true;

            var permissions = new List<Permission>
                {
                    Permission.Camera,
                    Permission.Microphone,
                    Permission.Location,
                    Permission.Storage,
                    Permission.MediaLibrary
                };

            var permissionsNeededList = new List<Permission>();
            // An exception while checking leaves the list with only the permissions checked before
            // it; the error is swallowed.
            try
            {
                foreach (var permission in permissions)
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

                    if (status != PermissionStatus.Granted)
                    {
                        permissionsNeededList.Add(permission);
                    }
                }
            }
            catch (Exception e)
            {
            }


            try
            {
                // Only the permissions not already granted are requested, all in one call.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permissionsNeededList.ToArray());

                foreach (var permission in permissionsNeededList)
                {
                    // A permission missing from the result map counts as Unknown, which is treated
                    // like Granted. Example: needed Camera and Location, results Camera=Granted
                    // and Location=Denied; Camera keeps true, Location sets false and the loop
                    // stops.
                    var status = PermissionStatus.Unknown;
                    if (results.ContainsKey(permission))
                        status = results[permission];

                    if (status == PermissionStatus.Granted || status == PermissionStatus.Unknown)
                    {
                        permissionsGranted = true;
                    }
                    else
                    {
                        permissionsGranted = false;
                        break;
                    }
                }
            } catch (Exception e)
            {

            }
            return permissionsGranted;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Configuration is initialized again each time the page appears, besides the
            // constructor's call.
            Configs.Initialize();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsuscribeAll();
        }


        void Animate()
        {
            var animation = new Animation();
            button.Text = Strings.Get("PermissionRequestQuestion");

            // Over 600 ms at 16 ms frames, the loader fades out in the first half and the button
            // fades in over the second; the label fades out by 240 ms, its text is swapped between
            // 270 and 294 ms while hidden, and it fades back in from 300 ms.
            Animation firstAnim = new Animation(d => loader.Opacity = d, 1, 0, Easing.Linear);
            Animation secondAnim = new Animation(d => button.Opacity = d, 0, 1, Easing.Linear);
            Animation initialTextDissapear = new Animation(d => label.Opacity = d, 1, 0, Easing.Linear);
            // The text callback ignores the eased value and sets the same text on every frame of
            // its short window.
            Animation textChange = new Animation(d => label.Text = Strings.Get("PermissionRequestMotivation"), 1, 0, Easing.Linear);
            Animation initialTextAppear = new Animation(d => label.Opacity = d, 0, 1, Easing.Linear);

            animation.Add(0, 0.5, firstAnim);
            animation.Add(0.5, 1, secondAnim);

            animation.Add(0, 0.4, initialTextDissapear);
            animation.Add(0.45, 0.49, textChange);
            animation.Add(0.5, 1, initialTextAppear);

            animation.Commit(this, "FirstAnimation", 16, 600);
        }

        void SecondAnimation()
        {
            // Both button and label fade out, get new text while hidden, then fade back in,
            // marking the finished state.
            Title = Strings.Get("Done") + "!";
            var animation = new Animation();
            Animation firstAnim = new Animation(d => button.Opacity = d, 1, 0, Easing.Linear);
            Animation buttonText = new Animation(d => button.Text = Strings.Get("GoToTheApp"), 1, 0, Easing.Linear);
            Animation secondAnim = new Animation(d => button.Opacity = d, 0, 1, Easing.Linear);
            Animation initialTextDissapear = new Animation(d => label.Opacity = d, 1, 0, Easing.Linear);
            Animation textChange = new Animation(d => label.Text = Strings.Get("AppSuccessfullyLoaded"), 1, 0, Easing.Linear);
            Animation initialTextAppear = new Animation(d => label.Opacity = d, 0, 1, Easing.Linear);

            animation.Add(0, 0.4, firstAnim);
            animation.Add(0.45, 0.49, buttonText);
            animation.Add(0.5, 1, secondAnim);

            animation.Add(0, 0.4, initialTextDissapear);
            animation.Add(0.45, 0.49, textChange);
            animation.Add(0.5, 1, initialTextAppear);

            animation.Commit(this, "SecondAnimation", 16, 600);
        }

        void ErrorAnimation()
        {
            // Same timing as Animate, but with the retry text and the error message; the spinner
            // hidden here is shown again by the retry handler.
            button.Text = Strings.Get("Retry");
            var animation = new Animation();
            Animation firstAnim = new Animation(d => loader.Opacity = d, 1, 0, Easing.Linear);
            Animation secondAnim = new Animation(d => button.Opacity = d, 0, 1, Easing.Linear);
            Animation initialTextDissapear = new Animation(d => label.Opacity = d, 1, 0, Easing.Linear);
            Animation textChange = new Animation(d => label.Text = Strings.Get("LoadingError"), 1, 0, Easing.Linear);
            Animation initialTextAppear = new Animation(d => label.Opacity = d, 0, 1, Easing.Linear);

            animation.Add(0, 0.5, firstAnim);
            animation.Add(0.5, 1, secondAnim);

            animation.Add(0, 0.4, initialTextDissapear);
            animation.Add(0.45, 0.49, textChange);
            animation.Add(0.5, 1, initialTextAppear);

            animation.Commit(this, "FirstAnimation", 16, 600);
        }

        void Configs_ConfigurationLoaded(object sender, EventArgs e)
        {
            // Runs when the first configuration stage finishes and moves on to loading the
            // remaining parameters.
            Configs.LoadOtherParams(true);
        }

        void Configs_SecondConfigurationLoaded(object sender, EventArgs e)
        {
            // Starts the activity load, the same call the retry button makes.
            ShowcasePage.LoadActivityAsync();
        }

        void UnsuscribeAll()
        {
            try
            {
                // Subscriptions are dropped only once loading has completed; if the page
                // disappears earlier they stay attached, so the load chain keeps running.
                if (Configs.LoadAtLeasOnce && Configs.CurrentActivity != null)
                {
                    Configs.SecondConfigurationLoaded -= Configs_SecondConfigurationLoaded;
                    // Setting each event to null after the removal also drops any other
                    // subscriber, which lets the constructor's null checks hook a new page's
                    // handlers.
                    Configs.SecondConfigurationLoaded = null;
                    Configs.ConfigurationLoaded -= Configs_ConfigurationLoaded;
                    Configs.ConfigurationLoaded = null;
                    ShowcasePage.ActivityLoadedAsyncError = null;
                    ShowcasePage.ActivityLoadedAsync = null;
                }
            } catch (Exception e)
            { }
        }
    }
}
