/*
 * Runs a PayPal payment in an embedded web form and confirms it with the server.
 * PaymentPaypalCheckHttpResponse adds the pagato flag to the check response. PayClicked builds the
 * form URL and opens it in a modal WebViewPage, whose URL changes close the modal on the success
 * or cancel paths. CheckIfPaymentSuccess asks api_payment.php whether the payment went through.
 * Three flags link these steps: _paymentInProgress marks an open form, _check_payment asks for a
 * check, and _checkingPayment blocks overlapping checks. PaymentCompleted is raised on a confirmed
 * payment and also on any error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Resources;
using Valsaria.Utils;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;

namespace Prometheus.FirstTheme.Product.Payments
{
    public class PaymentPaypalCheckHttpResponse : Valsaria.Utils.HttpResponse
    {
        /// <summary>
        /// Read only when Success is 1; true means the server reports the payment as made.
        /// </summary>
        public bool pagato { get; set; }

        public PaymentPaypalCheckHttpResponse() : base() { }
    }


    public partial class PayPalPaymentPage : BaseContentPage
    {
        public int AmmountToPayInCents { get; set; }
        public string Mode { get; set; }
        public string IdPrenotazione { get; set; }
        public string IdPrenotazionePagamento { get; set; }

        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        /// <summary>
        /// Set when the form opens and cleared by the form's Chiudi button; a second Pay tap while
        /// it is set triggers a check first.
        /// </summary>
        bool _paymentInProgress { get; set; }
        /// <summary>
        /// Requests a check; set after the form is pushed and cleared only once a check ends with a
        /// definite result.
        /// </summary>
        bool _check_payment = false;
        /// <summary>
        /// True while a check request is in flight, so DidAppear, the success URL and the Pay
        /// button cannot start a second one.
        /// </summary>
        bool _checkingPayment = false;

        public EventHandler PaymentCompleted { get; set; }

        public PayPalPaymentPage(string mode, int ammountToPayInCents, string idPrenotazione, string idPrenotazionepagamento, Dictionary<string, string> getParams = null, Dictionary<string, string> postParams = null)
        {
            InitializeComponent();

            AmmountToPayInCents = ammountToPayInCents;
            IdPrenotazione = idPrenotazione;
            GetParams = getParams;
            PostParams = postParams;
            IdPrenotazionePagamento = idPrenotazionepagamento;
            Mode = mode;

            BuildView();

            // The page reappears when the payment modal closes. The check runs then only if
            // _check_payment was set.
            DidAppear += (s, e) =>
            {
                CheckIfPaymentSuccess();
            };

            Title = "Pagamento";

        }

        void PayClicked(object sender, EventArgs e)
        {
            // A tap while a form is already open first triggers a check, then still goes on to
            // open a new form.
            if (_paymentInProgress)
            {
                _check_payment = true;
                CheckIfPaymentSuccess();
            }
            _paymentInProgress = true;

            if (GetParams == null)
                GetParams = new Dictionary<string, string>();

            if (PostParams == null)
                PostParams = new Dictionary<string, string>();

            // Post parameters are copied into the query string, and a key present in both takes
            // the post value.
            foreach (var key in PostParams.Keys)
            {
                GetParams[key] = PostParams[key];
            }

            // The default form is used for every mode except "carrello".
            string url = "/paypal/do_payment_form.php";

            // Cart mode sends the booking ids and the amount in cents (for example, 1250 is sent
            // as "1250"), and switches to the other form.
            if (Mode == "carrello")
            {
                GetParams["id_prenotazione"] = IdPrenotazione;
                GetParams["id_prenotazioni_pagamenti"] = IdPrenotazionePagamento;
                GetParams["totale"] = AmmountToPayInCents.ToString();
                GetParams["gateway"] = "paypal";
                url = "/paypal/payment_form.php";
            }

            // set static query params
            GetParams = Configs.AddStaticHttpQueryParams(GetParams, false);

            // Builds an absolute URL from Configs.BaseUrl with GetParams as the query string.
            string webUrl = Valsaria.Utils.HttpHelper.ComposeQueryUrl(Configs.BaseUrl + url, GetParams);

            var page = new global::Prometheus.UtilityPages.WebViewPage("Paga con PayPal", webUrl, false, false, false);

            page.ToolbarItems.Add(new ToolbarItem("Chiudi", null, () =>
            {
                // Closing by hand leaves _check_payment set, so the page's reappearance still
                // triggers a check.
                _paymentInProgress = false;
                this.Navigation.PopModalAsync();
            }, ToolbarItemOrder.Default));

            // Matches by substring: a URL containing /success.php closes the modal and starts a
            // check, one containing /cancelled.php only closes it.
            page.CurrentUrlChanged += (object s, EventArgs args) =>
            {
                if (!string.IsNullOrWhiteSpace(page.CurrentUrl))
                {
                    if (page.CurrentUrl.Contains("/success.php"))
                    {
                        this.Navigation.PopModalAsync();
                        CheckIfPaymentSuccess();
                    }
                    else if (page.CurrentUrl.Contains("/cancelled.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                }
            };

            // Does the same matching, but takes the URL from the sender's ToString instead of
            // page.CurrentUrl.
            page.CurrentUrlChanged2 += (object s, EventArgs args) =>
            {
                if (!string.IsNullOrWhiteSpace(s.ToString()))
                {
                    if (s.ToString().Contains("/success.php"))
                    {
                        this.Navigation.PopModalAsync();
                        CheckIfPaymentSuccess();
                    }
                    else if (s.ToString().Contains("/cancelled.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                }
            };

            // present modal
            var nav = new Valsaria.UI.Pages.NavigationPage(page)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };


            // The push is not awaited. _check_payment is set right after, so the check on
            // reappearance will run.
            this.Navigation.PushModalAsync(nav);
            _check_payment = true;
        }

        void BuildView()
        {

            // save and display ammount to pay
            string ammountString = (AmmountToPayInCents / 100d).ToString("F2").Replace(",", ".");

            var prefixSpan = new Span
            {
                Text = "TOT. " + Configs.Valuta,
                FontSize = 20,
                TextColor = Color.FromHex("#333333"),
                FontFamily = Device.OnPlatform<string>("HelveticaNeue-Thin", null, null)
            };

            var mainSpan = new Span
            {
                Text = ammountString,
                FontSize = 45,
                TextColor = Color.FromHex("#333333"),
                FontFamily = Device.OnPlatform<string>("HelveticaNeue-Thin", null, null)
            };

            var formattedString = new FormattedString();
            formattedString.Spans.Add(prefixSpan);
            formattedString.Spans.Add(mainSpan);

            AmmountLabel.FormattedText = formattedString;
        }

        void InfoClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.paypal.com/"));
        }

        private async void CheckIfPaymentSuccess()
        {
            // Returns when no check was requested or one is already running.
            if (!_check_payment || _checkingPayment)
                return;

            _checkingPayment = true;
            Prometheus.AppIsLoading = true;
            // Waits half a second before asking the server.
            await Task.Delay(500);
            var http = new global::Prometheus.Core.Utils.HttpHelper();
            // The check reuses GetParams, so it carries the same ids and static parameters. The
            // action key then stays in the dictionary for later requests.
            GetParams["action"] = "check_if_paypal_payment_success";

            http.OnResult += async (object sender, EventArgs e) =>
            {
                HttpHelperEventArgs<PaymentPaypalCheckHttpResponse> responseEventArgs = (HttpHelperEventArgs<PaymentPaypalCheckHttpResponse>)e;
                PaymentPaypalCheckHttpResponse response = responseEventArgs.response;
                Prometheus.AppIsLoading = false;
                _checkingPayment = false;

                // If Success is 1 but pagato is false, nothing is shown and _check_payment stays
                // set, so the next reappearance checks again.
                if (response.Success == 1)
                {
                    if (response.pagato)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Prometheus.DisplayAlert(Strings.Get("Great"), FirstTheme.Resources.Strings.Get("PaymentSuccess"), Strings.Get("Close"), AlertKind.Success);
                            try
                            {
                                // Any exception from popping is swallowed, so PaymentCompleted is
                                // still raised.
                                await this.Navigation.PopModalAsync();
                            }
                            catch
                            {
                            }
                            
                            PaymentCompleted?.Invoke(this, new EventArgs());
                        });
                        _check_payment = false;
                    }
                }
                else
                {
                    // A server error is shown and PaymentCompleted is still raised. Subscribers
                    // therefore cannot tell a failure from a success by the event alone.
                    await Prometheus.DisplayError(response.Error);
                    PaymentCompleted?.Invoke(this, new EventArgs());
                    _check_payment = false;
                }
            };

            // A transport failure is handled like a server error: loading stops, the error is
            // shown, PaymentCompleted fires, and checking ends.
            http.OnError += async (object s, Exception ev) =>
            {
                Prometheus.AppIsLoading = false;
                _checkingPayment = false;
                await Prometheus.DisplayUnknownError(ev);
                PaymentCompleted?.Invoke(this, new EventArgs());
                _check_payment = false;
            };

            // The request is sent only after both handlers are attached.
            http.Get<PaymentPaypalCheckHttpResponse>("api_payment.php", GetParams);
        }
    }
}
