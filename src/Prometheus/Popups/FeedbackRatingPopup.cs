/*
 * Collects a star rating and a comment for an agent and submits them to the rating API.
 * GetThemedPopup builds a send and a close button, creates the FirstTheme rating popup with the
 * username and stores it in PopUpReturned. The send handler reads Rating and Comment from that
 * popup when clicked. SendRating sets Prometheus.AppIsLoading and sends the rating, comment and
 * agent id as a GET request; on success it closes the popup through OnDismiss.
 */
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme;
using Prometheus.FirstTheme.Popups;
using System;
using System.Collections.Generic;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Popups
{
    public class FeedbackRatingPopup : IThemedPopup
    {
        public IList<Core.Entities.Button> Buttons { get; set; }

        public IPopup PopUpReturned { get; set; }
        public string Username { get; set; }
        public string IdUsername { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// idusername is the agent id sent as id_agente; username is passed only to the themed
        /// popup.
        /// </summary>
        public FeedbackRatingPopup(string username,string idusername)
        {
            Username = username;
            IdUsername = idusername;
        }

        public IPopup GetThemedPopup(params object[] args)
        {
            var theme = Configs.CurrentTheme;
            var list = new List<FirstTheme.Popups.MyBorderedButton>();

            var btnok = new FirstTheme.Popups.MyBorderedButton();
            btnok.Text = "Invia";
            btnok.Clicked += delegate (object sender, EventArgs e)
            {
                var rating = ((FirstTheme.Popups.FeedbackRatingPopup)this.PopUpReturned).Rating;
                var comment = ((FirstTheme.Popups.FeedbackRatingPopup)this.PopUpReturned).Comment;
                // A rating of zero or below gets an alert and nothing is sent; 1 or more goes to
                // SendRating.
                if (rating > 0)
                {
                    SendRating(rating, comment);
                }
                else
                {
                    Prometheus.DisplayAlert(Resources.Strings.Get("Attention"), Resources.Strings.Get("RateError"), "OK", AlertKind.Error);
                }
            };
            list.Add(btnok);

            var btncancel = new FirstTheme.Popups.MyBorderedButton();
            btncancel.Text = "Chiudi";
            btncancel.Clicked += delegate (object sender, EventArgs e)
            {
                if (this.PopUpReturned.OnDismiss != null)
                {
                    // This handler passes null as the EventArgs, so subscribers cannot rely on a
                    // non-null argument.
                    this.PopUpReturned.OnDismiss(this, null);
                }
            };
            list.Add(btncancel);

            PopUpReturned = new FirstTheme.Popups.FeedbackRatingPopup(list, Username);
            return PopUpReturned;
        }

        /// <summary>
        /// Results arrive through the helper's events, not as a return value, and callers cannot
        /// await this method.
        /// </summary>
        public async void SendRating(int Rating, string Comment)
        {
            // avvia chiamate
            try
            {
                var param = new Dictionary<string, string>();
                // The rating is sent as its decimal string, so 4 becomes "4".
                param["rating"] = Rating.ToString();
                param["action"] = "rate_agente";
                param["comment"] = Comment;
                param["id_agente"] = IdUsername;
                // The loading flag is cleared in OnResult, in OnError and in the catch blocks.
                Prometheus.AppIsLoading = true;
                var helper = new HttpHelper();
                helper.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError();
                };
                helper.Get<Valsaria.Utils.HttpResponse>("api_rating.php", param, null, true);
                
                helper.OnResult += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    var a = (HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e;
                    var resp = a.response;
                    // Any Success other than 1 only clears the loading flag; the popup stays open
                    // and no message is shown.
                    if (resp.Success == 1)
                    {
                        if(this.PopUpReturned.OnDismiss != null)
                        {
                            this.PopUpReturned.OnDismiss.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // Reached when the server accepted the rating but nothing is
                            // subscribed to OnDismiss.
                            Prometheus.DisplayUnknownError();
                        }
                    }

                };
            }
            catch (HttpResponseException x)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(x.Message, x);
            }
            catch (Exception x)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(x);
            }
        }

    }
}
