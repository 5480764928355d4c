/*
 * Shows the amount due and, on a Pay or PayPal tap, opens the server's Braintree payment page in a
 * modal web view, then asks the server whether the booking was paid. Both click handlers build one
 * query from GetParams plus PostParams, add booking fields when Mode is "carrello", push the modal
 * and then set _check_payment. The modal is closed when the web view's URL contains success.php or
 * error.php. CheckIfPaymentSuccess runs on a success URL or when this page appears again, and
 * sends the same GetParams with an action key to api_payment.php. It raises PaymentCompleted when
 * the server reports paid or an error, or when the request fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Resources;
using Prometheus.Resources;
using Prometheus.UtilityPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.FirstTheme.Product.Payments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Braintree3DPage : BaseContentPage
    {
        /// <summary>
        /// Gates CheckIfPaymentSuccess: it is set once a payment page has been opened and cleared
        /// while a check runs and after the server gives a final answer, so overlapping checks and
        /// later appearances of this page do not query again.
        /// </summary>
        private bool _check_payment;

        /// <summary>
        /// Amount in cents: BuildView shows it divided by 100, and in cart mode it is sent
        /// unchanged as "totale".
        /// </summary>
        public int AmmountToPayInCents { get; set; }
        /// <summary>
        /// Only the value "carrello" changes behaviour: it adds booking fields to the query and
        /// switches to the *_payment endpoints.
        /// </summary>
        public string Mode { get; set; }
        public string IdPrenotazione { get; set; }
        public string IdPrenotazionePagamento { get; set; }

        /// <summary>
        /// The payment page and the status check both use this query. The click handlers create it
        /// when null and otherwise change the caller's dictionary in place, so keys from one tap,
        /// including "action", stay for the next.
        /// </summary>
        public Dictionary<string, string> GetParams { get; set; }
        /// <summary>
        /// Copied key by key into GetParams before each payment page opens.
        /// </summary>
        public Dictionary<string, string> PostParams { get; set; }

        /// <summary>
        /// Raised after the server confirms payment, reports an error, or the check request fails;
        /// it is not raised while the server says the booking is not yet paid.
        /// </summary>
        public EventHandler PaymentCompleted { get; set; }

        /// <summary>
        /// getParams and postParams may be null; the click handlers replace null with empty
        /// dictionaries.
        /// </summary>
        public Braintree3DPage(string mode, int ammountToPayInCents, string idPrenotazione, string idPrenotazionepagamento, Dictionary<string, string> getParams = null, Dictionary<string, string> postParams = null)
        {
            InitializeComponent();

            AmmountToPayInCents = ammountToPayInCents;
            IdPrenotazione = idPrenotazione;
            GetParams = getParams;
            PostParams = postParams;
            IdPrenotazionePagamento = idPrenotazionepagamento;
            Mode = mode;

            BuildView();

            // Every appearance of this page triggers a status check, but the check returns at once
            // unless a payment tap has set _check_payment.
            this.DidAppear += (sender, e) =>
            {
                CheckIfPaymentSuccess();
            };

            Title = "Pagamento";
        }

        /// <summary>
        /// True from a payment tap until the modal's Chiudi button is pressed; a tap while it is
        /// true runs a status check before opening a new payment page.
        /// </summary>
        private bool _paymentInProgress { get; set; }

        private void PayClicked(object sender, EventArgs e)
        {
            // A check is forced first for the earlier payment page, and the method then still goes
            // on to open a new one.
            if (_paymentInProgress)
            {
                _check_payment = true;
                CheckIfPaymentSuccess();
            }

            _paymentInProgress = true;

            if (GetParams == null)
            {
                GetParams = new Dictionary<string, string>();
            }

            if (PostParams == null)
            {
                PostParams = new Dictionary<string, string>();
            }

            // PostParams wins for a key present in both, e.g. "x" in both ends with the PostParams
            // value.
            foreach (var p in PostParams.Keys)
            {
                GetParams[p] = PostParams[p];
            }

            var url = "/braintree_do_payment.php";
            // Cart mode sends the booking ids and the cents total, e.g. 1999 cents as totale=1999,
            // and targets /braintree_payment.php instead of /braintree_do_payment.php.
            if (Mode == "carrello")
            {
                GetParams["id_prenotazione"] = IdPrenotazione;
                GetParams["id_prenotazioni_pagamenti"] = IdPrenotazionePagamento;
                GetParams["totale"] = AmmountToPayInCents.ToString();
                GetParams["gateway"] = "paypal";

                url = "/braintree_payment.php";
            }

            // The returned dictionary replaces GetParams, so the later status check sends the same
            // static keys.
            GetParams = Configs.AddStaticHttpQueryParams(GetParams);

            var composedUrl = Valsaria.Utils.HttpHelper.ComposeQueryUrl($"{Configs.BaseUrl}{url}", GetParams);

            var page = new WebViewPage("Carta di Credito", composedUrl, false, false, false);
            // Chiudi is the only shown path that clears _paymentInProgress; _check_payment stays
            // set, so the check still runs when this page appears again.
            page.ToolbarItems.Add(new ToolbarItem("Chiudi", null, () =>
            {
                _paymentInProgress = false;
                this.Navigation.PopModalAsync();
            }));

            // Matched by substring, so any URL containing success.php or error.php closes the
            // modal; this handler starts no check itself and leaves it to DidAppear.
            page.CurrentUrlChanged += (s, args) =>
            {
                if (!string.IsNullOrWhiteSpace(page.CurrentUrl))
                {
                    if (page.CurrentUrl.Contains("success.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                    else if (page.CurrentUrl.Contains("error.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                }
            };

            // Second URL notification, where the sender's ToString is the URL; on success it
            // closes the modal and starts the check directly.
            page.CurrentUrlChanged2 += (s, args) =>
            {
                if (!string.IsNullOrWhiteSpace(s.ToString()))
                {
                    if (s.ToString().Contains("success.php"))
                    {
                        this.Navigation.PopModalAsync();
                        CheckIfPaymentSuccess();
                    }
                    else if (s.ToString().Contains("error.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                }
            };

            var navPage = new Valsaria.UI.Pages.NavigationPage(page)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };

            // Set only after the modal is requested, so appearances of this page before any tap do
            // not query the server.
            this.Navigation.PushModalAsync(navPage);

            _check_payment = true;
        }

        /// <summary>
        /// Same flow as PayClicked with the PayPal endpoints and page title; here both URL handlers
        /// start the check on success.
        /// </summary>
        private void PayPalClicked(object sender, EventArgs e)
        {
            if (_paymentInProgress)
            {
                _check_payment = true;
                CheckIfPaymentSuccess();
            }

            _paymentInProgress = true;

            if (GetParams == null)
            {
                GetParams = new Dictionary<string, string>();
            }

            if (PostParams == null)
            {
                PostParams = new Dictionary<string, string>();
            }

            foreach (var p in PostParams.Keys)
            {
                GetParams[p] = PostParams[p];
            }

            var url = "/braintree_do_payment_paypal.php";
            if (Mode == "carrello")
            {
                GetParams["id_prenotazione"] = IdPrenotazione;
                GetParams["id_prenotazioni_pagamenti"] = IdPrenotazionePagamento;
                GetParams["totale"] = AmmountToPayInCents.ToString();
                GetParams["gateway"] = "paypal";

                url = "/braintree_payment_paypal.php";
            }

            GetParams = Configs.AddStaticHttpQueryParams(GetParams);

            var composedUrl = Valsaria.Utils.HttpHelper.ComposeQueryUrl($"{Configs.BaseUrl}{url}", GetParams);

            var page = new WebViewPage("PayPal", composedUrl, false, false, false);
            page.ToolbarItems.Add(new ToolbarItem("Chiudi", null, () =>
            {
                _paymentInProgress = false;
                this.Navigation.PopModalAsync();
            }));

            page.CurrentUrlChanged += (s, args) =>
            {
                if (!string.IsNullOrWhiteSpace(page.CurrentUrl))
                {
                    if (page.CurrentUrl.Contains("success.php"))
                    {
                        this.Navigation.PopModalAsync();
                        CheckIfPaymentSuccess();
                    }
                    else if (page.CurrentUrl.Contains("error.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                }
            };

            page.CurrentUrlChanged2 += (s, args) =>
            {
                if (!string.IsNullOrWhiteSpace(s.ToString()))
                {
                    if (s.ToString().Contains("success.php"))
                    {
                        this.Navigation.PopModalAsync();
                        CheckIfPaymentSuccess();
                    }
                    else if (s.ToString().Contains("error.php"))
                    {
                        this.Navigation.PopModalAsync();
                    }
                }
            };

            var navPage = new Valsaria.UI.Pages.NavigationPage(page)
            {
                BarBackgroundColor = Configs.MainColors[0],
                BarTextColor = Configs.TextColors[0]
            };

            this.Navigation.PushModalAsync(navPage);

            _check_payment = true;
        }

        private void BuildView()
        {
            // Cents to a two-decimal string, e.g. 1999 gives 19.99; Replace turns a culture's
            // comma separator into a dot, so "19,99" becomes "19.99".
            var strAmmount = ((double) AmmountToPayInCents / 100.0).ToString("F2").Replace(",", ".");

            var span1 = new Span {Text = $"TOT. {Configs.Valuta}", FontSize = 20d, TextColor = Color.FromHex("#333333")};
            // Device.OnPlatform gives the thin Helvetica face on iOS and null, the default font,
            // on Android and Windows Phone.
            span1.FontFamily = Device.OnPlatform("HelveticaNeue-Thin", null, null);

            var span2 = new Span
                {Text = strAmmount, FontSize = 45d, TextColor = Color.FromHex("#333333")};
            span2.FontFamily = Device.OnPlatform("HelveticaNeue-Thin", null, null);

            // Currency text first, then the amount in the larger font, shown together in one
            // label.
            var ft = new FormattedString();
            ft.Spans.Add(span1);
            ft.Spans.Add(span2);

            AmmountLabel.FormattedText = ft;
        }

        /// <summary>
        /// async void, so callers do not wait for it; the outcome arrives only through the OnResult
        /// and OnError handlers below.
        /// </summary>
        private async void CheckIfPaymentSuccess()
        {
            if (!_check_payment)
            {
                return;
            }

            // Cleared before the delay, so a second call during the wait or the request returns at
            // the guard.
            _check_payment = false;
            Prometheus.AppIsLoading = true;
            await Task.Delay(500);

            var helper = new global::Prometheus.Core.Utils.HttpHelper();

            // Written into the shared GetParams, so the query also carries every payment key built
            // by the last tap.
            GetParams["action"] = "check_if_paypal_payment_success";

            helper.OnResult += async (s, ev) =>
            {
                // The cast relies on the helper passing results typed as the response type given
                // to Get.
                var evt = (HttpHelperEventArgs<PaymentBraintree3DHttpResponse>)ev;
                var response = evt.response;

                Prometheus.AppIsLoading = false;

                // Success == 1 with pagato false sets _check_payment again, so the next DidAppear
                // or Pay tap asks again.
                if (response.Success == 1)
                {
                    if (response.pagato)
                    {
                        // Runs on the main thread: the success alert is awaited first, and any
                        // exception from PopModalAsync is ignored so PaymentCompleted is still
                        // raised after the user closes the alert.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Prometheus.DisplayAlert(Strings.Get("Great"),
                                global::Prometheus.FirstTheme.Resources.Strings.Get("PaymentSuccess"),
                                Strings.Get("Close"),
                                AlertKind.Success);

                            try
                            {
                                await this.Navigation.PopModalAsync();
                            }
                            catch { }

                            PaymentCompleted?.Invoke(this, new EventArgs());
                        });

                        _check_payment = false;

                    }
                    else
                    {
                        _check_payment = true;
                    }
                }
                else
                {
                    // Any Success value other than 1 is a final answer: the error is shown,
                    // PaymentCompleted is raised, and later appearances make no more checks.
                    await Prometheus.DisplayError(response.Error);
                    PaymentCompleted?.Invoke(this, new EventArgs());
                    _check_payment = false;
                }
            };

            // A failed request ends the flow the same way as a server error and clears
            // _check_payment.
            helper.OnError += async (s, ev) =>
            {
                Prometheus.AppIsLoading = false;

                await Prometheus.DisplayUnknownError(ev);
                PaymentCompleted?.Invoke(this, new EventArgs());
                _check_payment = false;
            };

            // Not awaited; the handlers must be attached before this call, since results come only
            // through them.
            helper.Get<PaymentBraintree3DHttpResponse>($"api_payment.php", GetParams);
        }
    }

    /// <summary>
    /// Status-check reply; pagato is the paid flag read in OnResult.
    /// </summary>
    public class PaymentBraintree3DHttpResponse : HttpResponse
    {
        public bool pagato { get; set; }
    }
}
