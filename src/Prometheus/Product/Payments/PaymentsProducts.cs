/*
 * Wraps theme-specific payment pages behind IThemedPage, so callers get a page without knowing the
 * active theme. Each GetThemedPage switches on Configs.CurrentTheme: only the first theme produces
 * a page, and any other value returns null. The four gateway wrappers pass the amount, mode,
 * reservation ids and optional request parameters to the themed page. When that page raises
 * PaymentCompleted, they may show a thank-you alert, then make a new order page the navigation
 * root and refresh the notification badge. ChoosePaymentMethod lists the methods and either opens
 * a gateway page or records a payment without online checkout through a server call.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product.Payments;
using Valsaria.UI.Themes;
using Valsaria.UI.Pages;
using Xamarin.Forms;
using Prometheus.Core;
using Prometheus.Resources;
using System;
using Prometheus.Core.Utils;
using Valsaria.Utils;
using Prometheus.Navigation;

namespace Prometheus.Product.Payments {
    /// <summary>
    /// Holds the data for a ClearPay checkout. Unlike the other wrappers, it also carries a
    /// shipping amount, which is passed through to the themed page.
    /// </summary>
    public class ClearPayPaymentPage : IThemedPage {
        public int AmmountToPayInCents { get; set; }
        public string Mode { get; set; }
        public int Shipping { get; set; }
        public string IdPrenotazione { get; set; } = "9999";
        public string IdPrenotazionePagamento { get; set; }
        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        /// <summary>
        /// The constructor does not set this. The completion handler reads it when the payment
        /// finishes, so a caller can set it any time before then to get the invitation alert.
        /// </summary>
        public bool Invita { get; set; }

        public ClearPayPaymentPage(
            string mode,
            int ammountToPayInCents,
            int shipping,
            string idPrenotazione,
            string idPrenotazionePagamento = "",
            Dictionary<string, string> getParams = null,
            Dictionary<string, string> postParams = null) {
            AmmountToPayInCents = ammountToPayInCents;
            Shipping = shipping;
            IdPrenotazione = idPrenotazione;
            IdPrenotazionePagamento = idPrenotazionePagamento;
            GetParams = getParams;
            PostParams = postParams;
            Mode = mode;
        }

        /// <summary>
        /// The args are ignored. Every call builds a new themed page and attaches a new completion
        /// handler.
        /// </summary>
        public Page GetThemedPage(params object[] args) {
            switch (Configs.CurrentTheme) {
                case (int)Themes.FIRST_THEME:
                    // The themed page receives the current property values. Reassigning Mode, the
                    // amount or the ids afterwards does not change a page that has already been
                    // returned.
                    var earlyPayPal = new FirstTheme.Product.Payments.ClearPayPaymentPage(Mode, AmmountToPayInCents, Shipping, IdPrenotazione, IdPrenotazionePagamento, GetParams, PostParams);
                    // Any alert is awaited first, so the root page changes only after the user
                    // closes it.
                    earlyPayPal.PaymentCompleted += async (sender, e) => {
                        if (Invita) {
                            await Prometheus.DisplayAlert(
                                Valsaria.Resources.Strings.Get("ThankYou"),
                                Strings.Get("InvitaPartecipanti"),
                                Valsaria.Resources.Strings.Get("Close"),
                                Valsaria.Utils.AlertKind.Success);
                        }

                        Page page = new NewOrderPage(false, false).GetThemedPage();
                        ControllerPage.PushNewRootPage(page);
                        NotificationManager.UpdateBadge();
                    };
                    return earlyPayPal;
            }
            return null;
        }
    }

    /// <summary>
    /// Satispay variant of the same wrapper, without a shipping amount. Its completion flow matches
    /// the ClearPay one.
    /// </summary>
    public class SatispayPage : IThemedPage {
        public int AmmountToPayInCents { get; set; }
        public string Mode { get; set; }
        public string IdPrenotazione { get; set; } = "9999";
        public string IdPrenotazionePagamento { get; set; }
        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        public bool Invita { get; set; }

        public SatispayPage(
            string mode,
            int ammountToPayInCents,
            string idPrenotazione,
            string idPrenotazionePagamento = "",
            Dictionary<string, string> getParams = null,
            Dictionary<string, string> postParams = null) {
            AmmountToPayInCents = ammountToPayInCents;
            IdPrenotazione = idPrenotazione;
            IdPrenotazionePagamento = idPrenotazionePagamento;
            GetParams = getParams;
            PostParams = postParams;
            Mode = mode;
        }

        public Page GetThemedPage(params object[] args) {

            switch (Configs.CurrentTheme) {
                case (int)Themes.FIRST_THEME:
                    var earlyPayPal = new FirstTheme.Product.Payments.SatispayPage(Mode, AmmountToPayInCents, IdPrenotazione, IdPrenotazionePagamento, GetParams, PostParams);
                    earlyPayPal.PaymentCompleted += async (sender, e) => {

                        if (Invita) {
                            await Prometheus.DisplayAlert(
                                Valsaria.Resources.Strings.Get("ThankYou"),
                                Strings.Get("InvitaPartecipanti"),
                                Valsaria.Resources.Strings.Get("Close"),
                                Valsaria.Utils.AlertKind.Success);
                        }

                        Page page = new NewOrderPage(false, false).GetThemedPage();
                        ControllerPage.PushNewRootPage(page);

                        NotificationManager.UpdateBadge();

                    };
                    return earlyPayPal;
            }
            return null;
        }
    }

    /// <summary>
    /// Stripe variant. ChoosePaymentMethod also opens it, with mode "order", when a method's
    /// gateway is Stripe.
    /// </summary>
    public class Stripe3DPage : IThemedPage {
        public int AmmountToPayInCents { get; set; }
        public string Mode { get; set; }
        public string IdPrenotazione { get; set; } = "9999";
        public string IdPrenotazionePagamento { get; set; }
        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        public bool Invita { get; set; }

        public Stripe3DPage(
            string mode,
            int ammountToPayInCents,
            string idPrenotazione,
            string idPrenotazionePagamento = "",
            Dictionary<string, string> getParams = null,
            Dictionary<string, string> postParams = null) {
            AmmountToPayInCents = ammountToPayInCents;
            IdPrenotazione = idPrenotazione;
            IdPrenotazionePagamento = idPrenotazionePagamento;
            GetParams = getParams;
            PostParams = postParams;
            Mode = mode;
        }

        public Page GetThemedPage(params object[] args) {

            switch (Configs.CurrentTheme) {
                case (int)Themes.FIRST_THEME:
                    var earlyPayPal = new FirstTheme.Product.Payments.Stripe3DPage(Mode, AmmountToPayInCents, IdPrenotazione, IdPrenotazionePagamento, GetParams, PostParams);
                    earlyPayPal.PaymentCompleted += async (sender, e) => {

                        if (Invita) {
                            await Prometheus.DisplayAlert(
                                Valsaria.Resources.Strings.Get("ThankYou"),
                                Strings.Get("InvitaPartecipanti"),
                                Valsaria.Resources.Strings.Get("Close"),
                                Valsaria.Utils.AlertKind.Success);
                        }

                        Page page = new NewOrderPage(false, false).GetThemedPage();
                        ControllerPage.PushNewRootPage(page);

                        NotificationManager.UpdateBadge();

                    };
                    return earlyPayPal;
            }
            return null;
        }
    }

    /// <summary>
    /// Lets the user pick one of the given payment methods and acts on the choice. GetThemedPage
    /// must run first, because it creates ThemedPage, which HandleMethodSelected later switches
    /// between loading and idle.
    /// </summary>
    public class ChoosePaymentMethod : IThemedPage {

        private List<PaymentMethod> PaymentMethods { get; set; }
        private int AmmountToPay { get; set; }
        /// <summary>
        /// Typed as LoadingPage so that the non-ecommerce flow can show a loading state over the
        /// method list.
        /// </summary>
        public LoadingPage ThemedPage { get; set; }


        private string IdPrenotazione { get; set; }
        private string IdPrenotazionePagamento { get; set; }

        /// <summary>
        /// The payment id defaults to null here and is forwarded unchanged to the gateway wrappers.
        /// </summary>
        public ChoosePaymentMethod(List<PaymentMethod> paymentMethods, int ammountToPay, string idPrenotazione, string idPrenotazionePagamento = null) {
            PaymentMethods = paymentMethods;
            AmmountToPay = ammountToPay;
            IdPrenotazione = idPrenotazione;
            IdPrenotazionePagamento = idPrenotazionePagamento;
        }

        public Page GetThemedPage(params object[] args) {
            switch (Configs.CurrentTheme) {
                case (int)Themes.FIRST_THEME:
                    ThemedPage = new FirstTheme.Product.Payments.ChoosePaymentMethod(PaymentMethods);
                    var myFirstThemePage = ThemedPage as FirstTheme.Product.Payments.ChoosePaymentMethod;
                    // The themed list raises MethodChoosen with the chosen PaymentMethod as the
                    // sender, not in the event args.
                    myFirstThemePage.MethodChoosen += (sender, e) => {
                        var met = (PaymentMethod)sender;
                        HandleMethodSelected(met);
                    };
                    return ThemedPage;
            }

            return null;
        }

        /// <summary>
        /// Declared async void because it runs from an event handler. Nothing awaits it, so the
        /// raiser does not wait for the alert, the navigation or the request.
        /// </summary>
        private async void HandleMethodSelected(PaymentMethod met) {


            // Methods with online checkout go straight to a gateway page, with no confirmation. A
            // gateway name other than Stripe or Braintree falls through, and nothing happens.
            if (met.HasEcommerce) {
                switch (met.Gateway) {
                    case "Stripe":
                        // Both gateways get mode "order" and the stored amount, which the gateway
                        // wrappers take as their amount-in-cents argument.
                        var page = new Stripe3DPage("order", AmmountToPay, IdPrenotazione, IdPrenotazionePagamento).GetThemedPage();
                        await ControllerPage.PushNewPage(page);
                        break;
                    case "Braintree":
                        var page2 = new Braintree3DPage("order", AmmountToPay, IdPrenotazione, IdPrenotazionePagamento).GetThemedPage();
                        await ControllerPage.PushNewPage(page2);
                        break;
                }
                return;
            }

            // Methods without online checkout need explicit confirmation. Cancelling returns
            // before any request is sent.
            bool prosegui = await Prometheus.DisplayAlert(
                met.Method,
                "Sei sicuro di voler proseguire con questo metodo di pagamento?",
                "Prosegui",
                "Annulla",
                AlertKind.Undefined);

            if (!prosegui)
                return;

            // The loading state is cleared again in both the result handler and the error handler.
            ThemedPage.IsLoading = true;

            // The chosen method id and the reservation id go in one dictionary, and the action
            // name goes in the other.
            var param = new Dictionary<string, string>();
            param.Add("payment_id", met.Id);
            param.Add("id_prenotazione", IdPrenotazione);


            var helper = new HttpHelper();
            helper.Post<HttpResponse>("api_payment.php", new Dictionary<string, string> {
                {"action", "pay_without_ecommerce" }
            },param);

            helper.OnResult += async (sender, e) => {
                ThemedPage.IsLoading = false;

                // The event args are cast to the HttpResponse-typed args to reach the parsed
                // response.
                var param = ( HttpHelperEventArgs<HttpResponse> )e;

                var result = param.response;

                // A Success value of 1 means the payment was recorded, and any other value shows
                // the server's error text. On success, the alert shows the chosen method's text,
                // and the order page becomes the new root.
                if (result.Success == 1) {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great") + "!", global::Prometheus.Resources.Strings.Get("OrderToPayMessage") + ":\n\n" + met.Text, Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);

                    Page page = new NewOrderPage(false, false).GetThemedPage();
                    ControllerPage.PushNewRootPage(page);
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), result.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            // When the helper reports an error, loading ends and a generic error is shown.
            helper.OnError += (sender, e) => {
                ThemedPage.IsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }
    }

    /// <summary>
    /// PayPal variant with the same fields and completion flow as the Satispay wrapper.
    /// </summary>
    public class PayPalPaymentPage : IThemedPage {
        public int AmmountToPayInCents { get; set; }
        public string Mode { get; set; }
        public string IdPrenotazione { get; set; } = "9999";
        public string IdPrenotazionePagamento { get; set; }
        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        public bool Invita { get; set; }

        public PayPalPaymentPage(
            string mode,
            int ammountToPayInCents, 
            string idPrenotazione, 
            string idPrenotazionePagamento = "",
            Dictionary<string, string> getParams = null,
            Dictionary<string, string> postParams = null) {
            AmmountToPayInCents = ammountToPayInCents;
            IdPrenotazione = idPrenotazione;
            IdPrenotazionePagamento = idPrenotazionePagamento;
            GetParams = getParams;
            PostParams = postParams;
            Mode = mode;
        }

        public Page GetThemedPage(params object[] args) {

            switch (Configs.CurrentTheme) {
                case (int)Themes.FIRST_THEME:
                    var earlyPayPal = new FirstTheme.Product.Payments.PayPalPaymentPage(Mode, AmmountToPayInCents, IdPrenotazione, IdPrenotazionePagamento, GetParams, PostParams);
                    earlyPayPal.PaymentCompleted += async (sender, e) => {

                        if (Invita) {
                            await Prometheus.DisplayAlert(
                                Valsaria.Resources.Strings.Get("ThankYou"),
                                Strings.Get("InvitaPartecipanti"),
                                Valsaria.Resources.Strings.Get("Close"),
                                Valsaria.Utils.AlertKind.Success);
                        }

                        Page page = new NewOrderPage(false, false).GetThemedPage();
                        ControllerPage.PushNewRootPage(page);

                        NotificationManager.UpdateBadge();

                    };

                    return earlyPayPal;
            }
            return null;
        }
    }
}
