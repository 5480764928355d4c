/*
 * Builds a themed popup that asks the user to rate a booked product. GetThemedPopup turns each
 * configured Button into a MyBorderedButton whose click either sends the rating or raises dismiss,
 * then builds the FirstTheme popup around those buttons. The send handler reads Rating and Comment
 * from PopUpReturned when clicked, so it depends on GetThemedPopup having stored that popup first.
 * SendRating posts the rating to api_rating.php, and on success it closes the popup through
 * OnDismiss.
 */
using System;
using System.Collections.Generic;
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
    public class ProductRatingPopup : IThemedPopup
    {
        #region Properties
        public IList<Button> Buttons { get; set; }
        public IPopup PopUpReturned { get; set; }
        public ProdottoPrenotazione ReceivedProduct { get; set; }
        public int Priority { get; set; }
        #endregion

        #region Constructors
        public ProductRatingPopup(int Priority, IList<Button> Buttons, ProdottoPrenotazione ReceivedProduct)
        {
            this.Priority = Priority;
            this.Buttons = Buttons;
            this.ReceivedProduct = ReceivedProduct;
        }
        #endregion

        #region Methods
        /// <summary>
        /// args and the theme value are not used. Each call builds fresh buttons and replaces
        /// PopUpReturned.
        /// </summary>
        public IPopup GetThemedPopup(params object[] args)
        {
            int theme = Configs.CurrentTheme;
            List<MyBorderedButton> mybuttonlist = new List<MyBorderedButton>();

            // Buttons must be non-null. Each entry becomes one MyBorderedButton, in the same
            // order.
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
                            // PopUpReturned is assigned at the end of this method, so by the time
                            // a click happens it holds the FirstTheme popup that the cast expects.
                            FirstTheme.Popups.ProductRatingPopup PopUp = (FirstTheme.Popups.ProductRatingPopup)PopUpReturned;
                            int Rating = PopUp.Rating;
                            string Comment = PopUp.Comment;
                            // A rating of 0 or less means no star was chosen. An error alert is
                            // shown and the popup stays open.
                            if (Rating > 0)
                                SendRating(Rating, Comment);
                            else
                                Prometheus.DisplayAlert(Strings.Get("Attention"), Strings.Get("RateError"), "OK", AlertKind.Error);
                        };

                        break;
                    case "dismiss":
                        btn.Clicked += (sender, e) =>
                        {
                            // Unlike the successful send, this passes null event args.
                            if (PopUpReturned.OnDismiss != null)
                                PopUpReturned.OnDismiss(this, null);
                        };

                        break;
                    default:
                        // One unknown action makes the whole build fail, not just that button.
                        throw new NotSupportedException("Action bottone popup non supportata");
                }

                mybuttonlist.Add(btn);
            }

            // For example, with a localized "Rate" and a product named "Pizza", the title becomes
            // "Rate Pizza!".
            string Title = Strings.Get("Rate") + " " + ReceivedProduct.nome + "!";

            PopUpReturned = new FirstTheme.Popups.ProductRatingPopup(Priority, mybuttonlist, ReceivedProduct, Title);

            return PopUpReturned;
        }
        #endregion
        #region Ws_calls
        /// <summary>
        /// async void, so callers cannot await it. The catch blocks cover exceptions thrown while
        /// building and starting the request. Failures reported later go through OnError.
        /// </summary>
        public async void SendRating(int Rating, string Comment)
        {
            try
            {
                Dictionary<string, string> Params = new Dictionary<string, string>();
                Params.Add("rating", Rating.ToString());
                Params.Add("action", "rate_product");
                Params.Add("comment", Comment);
                // The server identifies the item by the product booking id, not by the product id
                // stored on the buttons.
                Params.Add("id_prod_pren", ReceivedProduct.id);


                // Uses AppIsLoading, not FirstResponderIsLoading as the venue popup does; it is
                // reset in the result and error handlers and in every catch.
                Prometheus.AppIsLoading = true;
                HttpHelper helper = new HttpHelper();
                helper.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError();
                };
                helper.Get<HttpResponse>("api_rating.php", Params);

                helper.OnResult += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    HttpHelperEventArgs<HttpResponse> args = (HttpHelperEventArgs<HttpResponse>)e;
                    HttpResponse response = args.response;

                    // Any Success value other than 1 only clears the loading flag. No message is
                    // shown and the popup stays open.
                    if (response.Success == 1)
                    {

                        // When a successful rating has no dismiss handler to close the popup, an
                        // unknown error is shown instead.
                        if (PopUpReturned.OnDismiss != null)
                            PopUpReturned.OnDismiss(this, new EventArgs());
                        else
                            Prometheus.DisplayUnknownError();

                    }

                };



            }
            catch (HttpResponseException ex)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayError(ex.Message, ex);
            }
            catch (Exception ex)
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(ex);
            }
        }
        #endregion

    }
}
