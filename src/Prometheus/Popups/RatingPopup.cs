/*
 * Builds a themed popup that asks the user to rate an activity. Each configured Button becomes a
 * MyBorderedButton that either submits the star value or raises dismiss, and these are handed to
 * the FirstTheme RatingPopup together with a title built from the activity name. At click time the
 * submit handler reads Rating from PopUpReturned, which GetThemedPopup has already stored.
 * SendRating calls api_rating.php with the "rate" action, and on success it closes the popup
 * through OnDismiss.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Prometheus.FirstTheme.Popups;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Resources;
using Valsaria.Errors;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Popups
{
    public class RatingPopup : IThemedPopup
    {
        #region Properties
        public IList<Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }
        public Core.Entities.Activity ReceivedActivity { get; set; }
        public int Priority { get; set; }
        #endregion

        #region Constructors
        public RatingPopup(int Priority, IList<Button> Buttons, Core.Entities.Activity ReceivedActivity)
        {
            this.Priority = Priority;
            this.Buttons = Buttons;
            this.ReceivedActivity = ReceivedActivity;
        }
        #endregion

        #region Methods
        /// <summary>
        /// args and the theme value are ignored. Every call creates new buttons and overwrites
        /// PopUpReturned.
        /// </summary>
        public IPopup GetThemedPopup(params object[] args)
        {
            int theme = Configs.CurrentTheme;
            List<MyBorderedButton> mybuttonlist = new List<MyBorderedButton>();

            // Buttons must not be null. Its entries become MyBorderedButtons one to one, in order.
            for (int i = 0; i < Buttons.Count; i++)
            {
                MyBorderedButton btn = new MyBorderedButton();

                btn.Text = Buttons[i].Text;
                btn.IdProd = Buttons[i].ProdId;

                switch (Buttons[i].Action)
                {
                    case "send_rating":
                        btn.Clicked += (sender, e) =>
                        {
                            // The cast relies on PopUpReturned being the
                            // FirstTheme.Popups.RatingPopup assigned later in this method, before
                            // any click can occur.
                            FirstTheme.Popups.RatingPopup PopUp = (FirstTheme.Popups.RatingPopup)PopUpReturned;
                            // The rating is a double, so fractional values such as 3.5 are passed
                            // on unchanged.
                            double Rating = PopUp.Rating;
                            // Zero means nothing was selected. The user gets the RateError alert
                            // and the popup remains.
                            if (Rating > 0)
                                SendRating(Rating);
                            else
                                Prometheus.DisplayAlert(Strings.Get("Attention"), Strings.Get("RateError"), "OK", AlertKind.Error);
                        };

                        break;
                    case "dismiss":
                        btn.Clicked += (sender, e) =>
                        {
                            // Here the dismiss passes a new EventArgs rather than null.
                            if (PopUpReturned.OnDismiss != null)
                                PopUpReturned.OnDismiss(this, new EventArgs());
                        };

                        break;
                    default:
                        // An unrecognised action aborts the build of the whole popup.
                        throw new NotSupportedException("Action bottone popup non supportata");
                }

                mybuttonlist.Add(btn);
            }

            // For example, an activity named "Spa" gives a localized "Rate", then " Spa!".
            string Title = Strings.Get("Rate") + " " + ReceivedActivity.Name + "!";

            PopUpReturned = new FirstTheme.Popups.RatingPopup(Priority, mybuttonlist, ReceivedActivity, Title);

            return PopUpReturned;
        }
        #endregion
        #region Ws_calls
        /// <summary>
        /// Not awaitable by callers. The two catch blocks handle exceptions thrown while setting up
        /// and starting the request, and later failures arrive through OnError.
        /// </summary>
        public async void SendRating(double Rating)
        {
            try
            {
                Dictionary<string, string> Params = new Dictionary<string, string>();
                // Formatted with the invariant culture, so a half star is always sent with a dot as
                // decimal separator.
                Params.Add("rating", Rating.ToString(CultureInfo.InvariantCulture));
                Params.Add("action", "rate");
                // The activity id is sent as id_attivita. No comment field is sent, unlike the
                // product rating.
                Params.Add("id_attivita", ReceivedActivity.Id);


                // The loading flag is cleared in the result and error handlers or in the catch blocks.
                Prometheus.FirstResponderIsLoading = true;
                HttpHelper helper = new HttpHelper();
                helper.OnError += (sender, e) =>
                {
                    Prometheus.FirstResponderIsLoading = false;
                    Prometheus.DisplayUnknownError();
                };
                helper.Get<HttpResponse>("api_rating.php", Params);

                helper.OnResult += (sender, e) =>
                {
                    Prometheus.FirstResponderIsLoading = false;
                    HttpHelperEventArgs<HttpResponse> args = (HttpHelperEventArgs<HttpResponse>)e;
                    HttpResponse response = args.response;

                    // If Success is anything but 1, the loading flag is cleared and nothing else
                    // happens, so the popup stays visible.
                    if (response.Success == 1)
                    {

                        // With no dismiss handler the popup could not be closed, so an unknown
                        // error is displayed.
                        if (PopUpReturned.OnDismiss != null)
                            PopUpReturned.OnDismiss(this, new EventArgs());
                        else
                            Prometheus.DisplayUnknownError();

                    }

                };



            }
            catch (HttpResponseException ex)
            {
                Prometheus.FirstResponderIsLoading = false;
                await Prometheus.DisplayError(ex.Message, ex);
            }
            catch (Exception ex)
            {
                Prometheus.FirstResponderIsLoading = false;
                await Prometheus.DisplayUnknownError(ex);
            }
        }
        #endregion

    }
}
