/*
 * Posts a check-in code to the hotel check-in API and acts on the reply. GetThemedPage builds the
 * themed check-in page, stores it in CKPage and, once the login check passes, wires its
 * SendCheckin event to SendCheckIn. Depending on the reply, SendCheckIn shows an error, saves the
 * returned user and refreshes the page, shows a disclaimer popup, or resends with the accepted
 * flag set. SendCheckIn writes to CKPage, so GetThemedPage must run first.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Activity;
using Prometheus.Navigation;
using Prometheus.User.Popups;
using Xamarin.Forms;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Activity
{
    public class CheckinPage : IThemedPage
    {
        /// <summary>
        /// Check-in type sent as the "type" field of every post; the constructor defaults it to
        /// "room".
        /// </summary>
        string Type { get; set; }

        public CheckinPage(string type = "room")
        {
            Type = type;
        }

        public FirstTheme.Activity.CheckinPage CKPage { get; set; }

        public Page GetThemedPage(params object[] args)
        {
            var currentTheme = Core.Configs.CurrentTheme;

            var page = new FirstTheme.Activity.CheckinPage(Type);

            // The send handler is attached only inside the first callback of CheckLogin; the other
            // callback sends navigation back to the root page.
            Helpers.GenericHelpers.CheckLogin(() =>
            {
                page.SendCheckin += (s, ev) =>
                {
                    if (page.CheckInCode != null && page.CheckInCode != "")
                        SendCheckIn(page.CheckInCode);
                    else
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), Resources.Strings.Get("EmptyCheckinFieldMessage"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                };
            }, true, () => { ControllerPage.ReturnToRootPage(); });

            CKPage = page;

            return page;
        }

        public async void SendCheckIn(string checkinCode, bool Accepted = false)
        {
            var dicPost = new Dictionary<string, string>();
            // Convert.ToInt32 maps the flag to 1 or 0, so an accepted resend posts "1" and a first
            // attempt posts "0".
            dicPost["accepted"] = Convert.ToInt32(Accepted).ToString();
            dicPost["code"] = checkinCode;
            dicPost["type"] = Type;

            // These catch blocks cover exceptions thrown while the post is being started; anything
            // thrown later inside the OnResult handler is outside this try.
            try
            {
                CKPage.IsLoading = true;

                var http = new Core.Utils.HttpHelper();

                http.JsonPost<CheckinHttpResponse>("api_hotel_checkin.php", new Dictionary<string, string>(), dicPost);
                http.OnResult += async (s, e) =>
                {
                    var response = ((HttpHelperEventArgs<CheckinHttpResponse>)e).response;

                    CKPage.IsLoading = false;
                    // An error is shown only for a failed reply to an accepted resend; a failed
                    // first attempt falls through to the checks below.
                    if (Accepted && response.Success == 0)
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "OK", AlertKind.Error);
                    else if (response.checkin_effettuato == 1)
                    {
                        Configs.SaveCurrentUser(response.user);
                        await Prometheus.DisplayAlert(Resources.Strings.Get("Great"), Resources.Strings.Get("CheckinSuccessMessage"), "OK", AlertKind.Success);
                        CKPage.Refresh();
                    }
                    else if (!String.IsNullOrWhiteSpace(response.disclaimer))
                    {
                        var disclaimerPopup = Instantiator.GetThemedPopup<DisclaimerPopup, bool>(response.disclaimer);
                        disclaimerPopup.OnResult += (s1, ar) =>
                        {
                            if (ar.Result)
                            {
                                SendCheckIn(checkinCode, true);
                            }
                            else
                            {
                                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), Resources.Strings.Get("DeclineDisclaimerMessage"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                                return;
                            }
                        };

                        ControllerPage.ShowPopup(disclaimerPopup);
                    }
                    else
                        SendCheckIn(checkinCode, true);
                };
            }
            catch (HttpResponseException ex)
            {
                CKPage.IsLoading = false;
                await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), ex.Message, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
            }
            catch (Exception)
            {
                CKPage.IsLoading = false;
            }
        }
    }
}
