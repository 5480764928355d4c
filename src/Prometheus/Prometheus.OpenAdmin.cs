/*
 * Part of the Application class that opens the admin area and drives the loading overlay.
 * OpenAdmin asks for location only when the stored native-permission preference is false, then
 * starts locating the user. On a positive location event it pushes AdminPage as the new root and
 * turns on admin activities in the menu. Its task, backed by a TaskCompletionSource, yields true
 * half a second after the admin page appears, and false when the user declines or a location event
 * reports failure. SetProgressStatus shows or hides a UserDialogs loading mask.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.Navigation;
using Prometheus.Popups;
using Prometheus.Videocall;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using Xamarin.Forms;
using Prometheus.User;
using Newtonsoft.Json;
using Prometheus.Admin;
using Xamarin.Essentials;
using Valsaria.UI.Widgets;
using CalendarPage = Prometheus.FirstTheme.Product.CalendarPage;

namespace Prometheus {
    public partial class Prometheus : Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
    {
        public async Task<bool> OpenAdmin() {
            // TrySetResult is used throughout, so later callbacks do not throw once a result is
            // set.
            var tcs = new TaskCompletionSource<bool>();
            if (!UserPreferences.Get<bool>(Configs.KEY_PREF_HAS_NATIVE_LOCATION_PERMISSION)) {
                // A "No" answer ends with false without touching the location provider.
                var power = await UserDialogs.Instance.ConfirmAsync("Questa function needs localization. Do you want to start?", "Confirm", "Yes", "No");
                if (power) {
                    var locationProvider = DependencyService.Get<ILocationProvider>();
                    if (locationProvider != null) {
                        // Subscribed before StartLocatingUser is called, so an event raised as
                        // locating starts reaches this handler.
                        locationProvider.OnLocationChanged += async (flag) => {
                            if (flag) {
                                // Waits 700 ms after a positive event before building the page.
                                await Task.Delay(700);
                                var page = new AdminPage();
                                // Completes only after the page reports DidAppear plus 500 ms, so
                                // callers resume once it is on screen.
                                page.DidAppear += async (sender, ea) => {
                                    await Task.Delay(500);
                                    tcs.TrySetResult(true);
                                };
                                Navigation.ControllerPage.PushNewRootPage(page);
                                MenuPage.ShowAdminActivities = true;
                            } else {
                                tcs.TrySetResult(false);
                            }
                        };
                        locationProvider.StartLocatingUser();
                    }
                    else {
                        Valsaria.Utils.Debugger.Log("The App shouldn't be here.", Valsaria.Utils.Debugger.Tag.ViolentError);
                    }
                } else {
                    tcs.TrySetResult(false);
                }
            } else {
                // Permission is already recorded, so the same page push runs without asking.
                var page = new AdminPage();
                page.DidAppear += async (sender, ea) => {
                    await Task.Delay(500);
                    tcs.TrySetResult(true);
                };
                Navigation.ControllerPage.PushNewRootPage(page);
                MenuPage.ShowAdminActivities = true;
            }
            return await tcs.Task;
        }
        
        /// <summary>
        /// async void with no await; any exception from UserDialogs is caught and ignored here.
        /// </summary>
        async void SetProgressStatus(bool isLoading) {
            try {
                if (isLoading) {
                    UserDialogs.Instance.ShowLoading("Sto caricando", MaskType.Clear);
                }
                else {
                    UserDialogs.Instance.HideLoading();
                }
                
            }
            catch(Exception e) {
                
            }
        }

    }
}
