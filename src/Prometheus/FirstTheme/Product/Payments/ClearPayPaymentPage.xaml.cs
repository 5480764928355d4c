/*
 * Shows the amount due and opens the server's Clearpay payment page in a modal web view, then asks
 * the server whether the booking was paid. PayClicked builds the query from GetParams and
 * PostParams, adds booking fields and shipping when Mode is "carrello", pushes the modal and sets
 * _check_payment. Either URL handler closes the modal on success.php or cancel.php and starts the
 * check on success, and DidAppear starts it too. The check uses _checkRunning to block overlapping
 * requests and keeps _check_payment set until the server reports paid or an error.
 * PaymentCompleted is raised on such a final answer or a failed request.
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
    public partial class ClearPayPaymentPage : BaseContentPage
    {
        /// <summary>
        /// Set by a payment tap and kept while the server reports unpaid, so later appearances
        /// query again; cleared on paid, a server error or a request failure.
        /// </summary>
        private bool _check_payment;
        /// <summary>
        /// True from the start of a check until OnResult or OnError runs; a call meanwhile returns
        /// at once.
        /// </summary>
        private bool _checkRunning;

        public int AmmountToPayInCents { get; set; }
        public string Mode { get; set; }
        /// <summary>
        /// Sent as "shipping" only in cart mode.
        /// </summary>
        public int Shipping { get; set; }
        public string IdPrenotazione { get; set; }
        public string IdPrenotazionePagamento { get; set; }

        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }

        public EventHandler PaymentCompleted { get; set; }

        /// <summary>
        /// Same parameters as the Braintree page plus shipping; PayClicked replaces null
        /// dictionaries with empty ones.
        /// </summary>
        public ClearPayPaymentPage(string mode, int ammountToPayInCents, int shipping, string idPrenotazione, string idPrenotazionepagamento, Dictionary<string, string> getParams = null, Dictionary<string, string> postParams = null)
        {
            InitializeComponent();

            AmmountToPayInCents = ammountToPayInCents;
            Shipping = shipping;
            IdPrenotazione = idPrenotazione;
            GetParams = getParams;
            PostParams = postParams;
            IdPrenotazionePagamento = idPrenotazionepagamento;
            Mode = mode;

            BuildView();

            this.DidAppear += (sender, e) =>
            {
                CheckIfPaymentSuccess();
            };

            Title = "Pagamento";
        }

        /// <summary>
        /// Set by a tap and cleared only by Chiudi; a tap while it is true first runs a status
        /// check.
        /// </summary>
        private bool _paymentInProgress { get; set; }

        private void PayClicked(object sender, EventArgs e)
        {
            // The earlier flow is checked first, and a new payment page is still opened
            // afterwards.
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

            // PostParams values override GetParams values for matching keys.
            foreach (var p in PostParams.Keys)
            {
                GetParams[p] = PostParams[p];
            }

            var url = "/clearpay_do_payment.php";
            // Cart mode adds the booking ids, total, shipping and gateway, and switches to
            // /clearpay_payment.php.
            if (Mode == "carrello")
            {
                GetParams["id_prenotazione"] = IdPrenotazione;
                GetParams["id_prenotazioni_pagamenti"] = IdPrenotazionePagamento;
                GetParams["totale"] = AmmountToPayInCents.ToString();
                GetParams["shipping"] = Shipping.ToString();
                GetParams["gateway"] = "clearpay";

                url = "/clearpay_payment.php";
            }

            GetParams = Configs.AddStaticHttpQueryParams(GetParams);

            var composedUrl = Valsaria.Utils.HttpHelper.ComposeQueryUrl($"{Configs.BaseUrl}{url}", GetParams);

            var page = new WebViewPage("Pagamento", composedUrl, false, false, false);
            // Chiudi clears _paymentInProgress but leaves _check_payment set, so the next
            // appearance still checks.
            page.ToolbarItems.Add(new ToolbarItem("Chiudi", null, () =>
            {
                _paymentInProgress = false;
                this.Navigation.PopModalAsync();
            }));

            // Both URL handlers act the same way; the second reads the URL from the sender's
            // ToString.
            page.CurrentUrlChanged += (s, args) =>
            {
                if (!string.IsNullOrWhiteSpace(page.CurrentUrl))
                {
                    if (page.CurrentUrl.Contains("success.php"))
                    {
                        this.Navigation.PopModalAsync();
                        CheckIfPaymentSuccess();
                    }
                    else if (page.CurrentUrl.Contains("cancel.php"))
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
                    else if (s.ToString().Contains("cancel.php"))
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
            // Two decimals with a dot separator, e.g. 25 becomes "25.00" even where the culture
            // would write "25,00".
            var strAmmount = ((double)AmmountToPayInCents).ToString("F2").Replace(",", ".");

            var span1 = new Span { Text = $"TOT. {Configs.Valuta} ", FontSize = 20d, TextColor = Color.FromHex("#333333") };
            span1.FontFamily = Device.OnPlatform("HelveticaNeue-Thin", null, null);

            var span2 = new Span
            { Text = strAmmount, FontSize = 45d, TextColor = Color.FromHex("#333333") };
            span2.FontFamily = Device.OnPlatform("HelveticaNeue-Thin", null, null);

            var ft = new FormattedString();
            ft.Spans.Add(span1);
            ft.Spans.Add(span2);

            AmmountLabel.FormattedText = ft;
        }

        /// <summary>
        /// _check_payment says a check is wanted, and _checkRunning blocks a second request until
        /// the current one answers.
        /// </summary>
        private async void CheckIfPaymentSuccess()
        {
            if (!_check_payment || _checkRunning)
            {
                return;
            }

            _checkRunning = true;

            Prometheus.AppIsLoading = true;
            await Task.Delay(500);

            var helper = new global::Prometheus.Core.Utils.HttpHelper();

            // Written into the shared GetParams, so the key also stays for later taps.
            GetParams["action"] = "check_if_paypal_payment_success";

            helper.OnResult += async (s, ev) =>
            {
                var evt = (HttpHelperEventArgs<ClearPayCheckHttpResponse>)ev;
                var response = evt.response;

                Prometheus.AppIsLoading = false;
                _checkRunning = false;

                // Success 1 with pagato false leaves _check_payment set, so the next appearance
                // asks again.
                if (response.Success == 1)
                {
                    if (response.pagato)
                    {
                        // The success alert is awaited first; any exception from PopModalAsync is
                        // ignored so PaymentCompleted is still raised.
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
                }
                else
                {
                    // Any other Success value ends the flow: the error is shown, PaymentCompleted
                    // is raised and no more checks run.
                    await Prometheus.DisplayError(response.Error);
                    PaymentCompleted?.Invoke(this, new EventArgs());
                    _check_payment = false;
                }
            };

            helper.OnError += async (s, ev) =>
            {
                Prometheus.AppIsLoading = false;
                // Clearing _checkRunning here matters: if it stayed true, every later check would
                // return at the guard.
                _checkRunning = false;

                await Prometheus.DisplayUnknownError(ev);
                PaymentCompleted?.Invoke(this, new EventArgs());
                _check_payment = false;
            };

            // Not awaited; results come only through the handlers attached above.
            helper.Get<ClearPayCheckHttpResponse>($"api_payment.php", GetParams);
        }
    }

    /// <summary>
    /// pagato is the server's paid flag read in OnResult.
    /// </summary>
    public class ClearPayCheckHttpResponse : HttpResponse
    {
        public bool pagato { get; set; }
    }
}
