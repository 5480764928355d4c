/*
 * View model for the showcase page that exposes chat, phone and check-in commands. On its first
 * appearance it fetches the activity profile into the shared Configs.CurrentActivity. When
 * instantiation completes, BindingObject is set from any activity already cached in Configs. It is
 * replaced later by the server copy when that copy differs. The phone command resolves a venue and
 * dials its first non-empty number: a picker popup for several venues, the only venue directly.
 */
using System;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Prometheus.Core.IViewModels;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.HttpResponses.Converters;
using System.Windows.Input;
using Prometheus.Core.EventsArgs;
using Prometheus.Core.Utils;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Valsaria.Utils;
using Valsaria.UI.Themes;
using Valsaria.Services;
using Valsaria.UI.Pages;
using Valsaria.UI.Pages.ViewModels;
using Prometheus.Resources;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.Activity.ViewModels
{
    public class ShowcasePageViewModel : BaseViewModel, IShowcasePageViewModel
    {
        public ICommand ChatButtonCommand { get; }
        public ICommand PhoneButtonCommand { get; }
        public ICommand CheckinButtonCommand { get; }

        /// <summary>
        /// Starts true so the first OnAppearing triggers a load. It is cleared once LoadActivity
        /// has been called, so later appearances don't fetch again, even after a failed load.
        /// </summary>
        private bool ReloadFlag { get; set;  } = true;

        public ShowcasePageViewModel()
        {
            Title = Resources.Strings.Get("Showcase");
            
            ChatButtonCommand = new Command(() => {
                if (Configs.CurrentActivity == null) return;
                ChatHelper.LoadChatPage(Configs.CurrentActivity.Sedi);
            });
            
            PhoneButtonCommand = new Command(() => {
                IPhoneService phoneService = DependencyService.Get<IPhoneService>();
            
                if (phoneService == null) return;
                
                // More than one venue shows a picker popup, exactly one is dialed directly, and
                // none or no current activity gives a generic error.
                if (Configs.CurrentActivity != null && Configs.CurrentActivity.Sedi != null && Configs.CurrentActivity.Sedi.Count > 1) {
                    IPopupForResult<Sede> popup = Instantiator.GetThemedPopupForResult<VenueSelectPopup, Sede>(Configs.CurrentActivity.Sedi);
                    popup.OnResult += (o, resultEventArgs) => {
                        // Prefers telefono_1, falls back to telefono_2, and shows an alert when
                        // both are null or empty. The single-venue branch below applies the same
                        // rule.
                        if (resultEventArgs.Result.telefono_1 != null && resultEventArgs.Result.telefono_1 != "") {
                            phoneService.DialNumber(resultEventArgs.Result.telefono_1);
                        } else if (resultEventArgs.Result.telefono_2 != null && resultEventArgs.Result.telefono_2 != "") {
                            phoneService.DialNumber(resultEventArgs.Result.telefono_2);
                        } else {
                            global::Prometheus.Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), Resources.Strings.Get("NoPhoneNumber"), Strings.Get("Close"), AlertKind.Generic);
                        }
                    };
                    ControllerPage.ShowPopup(popup);
                } else if (Configs.CurrentActivity != null && Configs.CurrentActivity.Sedi != null && Configs.CurrentActivity.Sedi.Count > 0) {
                    OnPopupResultEventArgs<Sede> resultEventArgs = new OnPopupResultEventArgs<Sede>();
                    resultEventArgs.Result = Configs.CurrentActivity.Sedi[0];
                    if (resultEventArgs.Result.telefono_1 != null && resultEventArgs.Result.telefono_1 != "") {
                        phoneService.DialNumber(resultEventArgs.Result.telefono_1);
                    } else if (resultEventArgs.Result.telefono_2 != null && resultEventArgs.Result.telefono_2 != "") {
                        phoneService.DialNumber(resultEventArgs.Result.telefono_2);
                    } else {
                        global::Prometheus.Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), Resources.Strings.Get("NoPhoneNumber"), Strings.Get("Close"), AlertKind.Generic);
                    }
                } else {
                    global::Prometheus.Prometheus.DisplayUnknownError();
                }
            });
            
            CheckinButtonCommand = new Command(() => {
            });
            
            OnAppearingCommand = new Command(() =>
            {
                if (ReloadFlag) {
                    LoadActivity();
                    ReloadFlag = false;
                }
            });
            
            PropertyChanged += (sender, e) => {
            };

            InstantiationComplete += (sender, e) => {
                // Nothing is bound when no activity is cached yet. BindingObject then waits for
                // LoadActivity to set it.
                if (Configs.CurrentActivity != null) {
                    BindingObject = Configs.CurrentActivity;
                }
            };
        }

        private void LoadActivity()
        {
            HttpHelper httpHelper = new HttpHelper();
            // Unlike ShowcasePage.LoadActivityAsync, no converter is passed and the blocks are not
            // stored.
            httpHelper.Get<ActivityHttpResponse>("api_activity_profile.php", null);
            httpHelper.OnResult += (sender, e) =>
            {
                // Exceptions while reading the response are swallowed. A failed load leaves
                // Configs and BindingObject unchanged, and a Success other than 1 does nothing.
                try
                {
                    HttpHelperEventArgs<ActivityHttpResponse> eventArgs = (HttpHelperEventArgs<ActivityHttpResponse>) e;
                    ActivityHttpResponse response = eventArgs.response;

                    if (response.Success == 1)
                    {
                        // With a cached activity, the new one and the site gallery are stored, and
                        // BindingObject is replaced only when Equals reports a difference. With
                        // none cached, the activity is stored and bound, but the gallery is left
                        // as it was.
                        if (Configs.CurrentActivity != null && response.Activity != null)
                        {
                            // Compared before the overwrite below, since afterwards both sides
                            // would be the same object.
                            bool reloadMenu = !Configs.CurrentActivity.Equals(response.Activity);

                            Configs.CurrentActivity = response.Activity;
                            Configs.SiteGalleryElements = response.galleria_sito;

                            if (reloadMenu)
                            {
                                BindingObject = response.Activity;
                            }
                        }
                        else if (response.Activity != null)
                        {
                            Configs.CurrentActivity = response.Activity;
                            BindingObject = response.Activity;
                        }
                    }
                }
                catch {
                }
            };
            // Transport errors are ignored, so the page keeps whatever BindingObject it already
            // has.
            httpHelper.OnError += (sender, e) => {

            };
        }
    }
}
