/*
 * Shows one order in detail, loading it from the server by id when the order object is not passed
 * in, and lets the user remove items and pay an unpaid instalment. The constructor stores the
 * order or its id, and each appearance either builds the view at once or calls Refresh, which
 * fetches the order from api_order_list.php and then calls LoadView. LoadView rebuilds the product
 * list, the summary and the payment section. For an unpaid instalment the user may pay now, it
 * builds a radio list of allowed methods and stores the label-to-method map and the chosen method
 * in fields that HandlePayment later reads. HandlePayment asks for confirmation, calls
 * api_do_payment.php and then either reloads the order or opens the gateway page named in the
 * reply. Removing the last item leaves the page through PopAndRefresh, which flags the previous
 * page to reload.
 */
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Xamarin.Forms;
using Prometheus.Core.Utils;
using Valsaria.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product.Core;
using System.Collections.Generic;
using Prometheus.Navigation;
using Valsaria.UI.Widgets;
using Prometheus.Core;
using System.Linq;
using System;
using Prometheus.Resources;
using Prometheus.Product.Payments;
using Prometheus.Product;
using System.Threading.Tasks;

namespace Prometheus.FirstTheme.Product {
    public partial class OrderDetailPage : LoadingPage, IRefreshablePage {

        /// <summary>
        /// Gates the reload done in the DidAppear handler; while true, every appearance of the page
        /// rebuilds or refetches the order.
        /// </summary>
        private bool _refresh = true;
        /// <summary>
        /// When set before the page appears, the view is built from this object with no request;
        /// Refresh replaces it with the first order returned by the server.
        /// </summary>
        public global::Prometheus.Core.Entities.PrenotazioneNew CurrentPrenotazione { get; set; }
        /// <summary>
        /// The page that opened this one, if any; PopAndRefresh sets its ReloadFlag so it reloads
        /// after this page closes.
        /// </summary>
        NewOrderPage FromPage { get; set; }
        string IdOrder { get; set; }
        /// <summary>
        /// Makes the payment success alert show on the first appearance only, because the DidAppear
        /// handler resets it before awaiting the alert.
        /// </summary>
        bool DisplaySuccessAlert { get; set; } = false;
        /// <summary>
        /// Sent to the server as from_satispay and, when the server finds no order, makes Refresh
        /// open an empty cart page as the new root instead of showing an error.
        /// </summary>
        bool FromSatispay { get; set; } = false;
        /// <summary>
        /// Chooses how PopAndRefresh closes the page: as a modal page when true, by popping the
        /// navigation stack otherwise.
        /// </summary>
        public bool isModal { get; set; } = false;
        /// <summary>
        /// Set by the payment radio list's ValueChanged handler; HandlePayment does nothing while
        /// it is null.
        /// </summary>
        public PaymentMethod SelectedPaymentMethod { get; set; }
        /// <summary>
        /// Maps each radio label to its payment method; a label that occurs twice keeps only the
        /// method added last.
        /// </summary>
        Dictionary<string, PaymentMethod> PaymentDictionary { get; set; }
        RadioButtonView PaymentRadioView { get; set; }

        /// <summary>
        /// Reply of api_do_payment.php; pagamento names the gateway to open next, and an empty
        /// value means no gateway page is needed and the order is reloaded.
        /// </summary>
        public class PaymentHttpResponse : HttpResponse {

            public string pagamento { get; set; }
        }
        /// <summary>
        /// Either currentPrenotazione or idOrder must identify the order; with neither, the first
        /// appearance shows an unknown error.
        /// </summary>
        public OrderDetailPage(global::Prometheus.Core.Entities.PrenotazioneNew currentPrenotazione, NewOrderPage fromPage, string idOrder = null, bool displaySuccessAlert = false, bool fromSatispay = false) {
            InitializeComponent();
            // With Configs.DicituraOrdini empty the title uses the "OrderDetail" string; any other
            // text selects "OrderDetail2".
            Title = string.IsNullOrWhiteSpace(Configs.DicituraOrdini) ? Strings.Get("OrderDetail") : Strings.Get("OrderDetail2");
            CurrentPrenotazione = currentPrenotazione;
            FromPage = fromPage;
            DisplaySuccessAlert = displaySuccessAlert;
            FromSatispay = fromSatispay;

            // The passed order's id takes precedence over the idOrder argument, which is used only
            // when no order object is given.
            if (CurrentPrenotazione != null) {
                IdOrder = CurrentPrenotazione.id;
            } else {
                IdOrder = idOrder;
            }

            // Runs on every appearance, so coming back from a gateway page rebuilds the view or
            // refetches the order while _refresh stays true.
            DidAppear += async (sender, args) => {
                if (DisplaySuccessAlert) {
                    DisplaySuccessAlert = false;
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), Strings.Get("PaymentSuccess"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
                }

                // An order already in memory is drawn at once; otherwise a non-blank id is
                // fetched, and with neither the user sees an unknown error.
                if (_refresh) {
                    if (CurrentPrenotazione != null) {
                        LoadView();
                    } else if (!string.IsNullOrWhiteSpace(IdOrder)) {
                        Refresh();
                    } else {
                        await Prometheus.DisplayUnknownError();
                    }
                }
            };

            Prometheus.TrackEvent("Page: \"Orders Detail Page\" visited (OrderDetailPage)");
        }
        public void Refresh() {
            IsLoading = true;
            // from_satispay is sent as bool.ToString(), that is "True" or "False".
            Dictionary<string, string> parameters = new Dictionary<string, string> {
                { "id_prenotazione", IdOrder },
				{ "from_satispay", FromSatispay.ToString()}
            };
            HttpHelper helper = new HttpHelper();
            helper.Get<OrderListHttpResponse>("api_order_list.php", parameters, null, true);
            // The loading flag is cleared first so that every branch below, including the error
            // alerts, runs with the spinner hidden.
            helper.OnResult += async (sender, e) => {
                HttpHelperEventArgs<OrderListHttpResponse> args = (HttpHelperEventArgs<OrderListHttpResponse>)e;
                OrderListHttpResponse response = args.response;
                IsLoading = false;

                // Only the first order in the reply is shown, even when the server returns more
                // than one.
                if (response.Success == 1 && response.prenotazioni != null && response.prenotazioni.Count > 0) {
                    CurrentPrenotazione = response.prenotazioni[0];
                    LoadView();
                } else if (response.Success == 1) {
                    //variabile settata su true soltanto nei casi in cui la pagina viene mostrata dopo aver ultimato un pagamento con Satispay
                    //potrebbe accdadere che gli ordini non siano ancora stati censiti dal server PHP e se l'utente vi accede saremmo costretti a mostare un errore 
                    if(FromSatispay)
                        ControllerPage.PushNewRootPage(new NewCartPage((PrenotazioneNew)null));
                    else
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), "Non trovo la prenotazione desiderata...", Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    // For the "need_refresh" error code the request is repeated after the user
                    // closes the alert and a 200 ms pause, and it keeps repeating while the server
                    // returns that code.
                    if (response.ErrorCode == "need_refresh") {
                        await Task.Delay(200);
                        Refresh();
                    }
                }
            };
            // Transport failures clear the loading flag and show the generic error; the order is
            // not retried.
            helper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }
        /// <summary>
        /// Rebuilds the whole page from CurrentPrenotazione, so it can be called again after a
        /// delete or a refresh; the product and detail stacks are cleared first so items do not
        /// pile up, and a null order leaves them empty.
        /// </summary>
        private void LoadView() {
            ProdStack.Children.Clear();
            DetailStack.Children.Clear();
            if (CurrentPrenotazione == null)
                return;

            TitleView.BackgroundColor = Color.FromHex("#008a10");
            TitleLabel.TextColor = Color.White;
            // With progressivo 7, id_cliente 12 and id_attivita 3 the title reads "Ordine
            // #7-12-3"; a null progressivo yields null from ?.ToString(), which concatenation
            // treats as empty, giving "Ordine #-12-3".
            TitleLabel.Text = "Ordine #" + CurrentPrenotazione.progressivo?.ToString() + "-" + CurrentPrenotazione.id_cliente + "-" + CurrentPrenotazione.id_attivita;

            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.cliente_figlio)) {
                TitleLabel.Text += "\n" + CurrentPrenotazione.cliente_figlio;
            }

            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.titolo_edit)) {
                EditLabel.IsVisible = true;
                EditLabel.Text = CurrentPrenotazione.titolo_edit + "\n" + CurrentPrenotazione.testo_edit;
            }
            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.Ombrellone)) {
                ActivityName.IsVisible = true;
                ActivityName.Text = CurrentPrenotazione.Ombrellone;
            }

            Core.OrderView ov = new Core.OrderView(CurrentPrenotazione);
            DetailStack.Children.Add(ov);

            if (CurrentPrenotazione.prodotti != null) {
                // Each top-level product gets a view with a delete handler, then one view per
                // bundled product marked is_prodotto_box, and then a thin gray separator, so a
                // separator closes each product group.
                foreach (ProdottoPrenotazione prod in CurrentPrenotazione.prodotti) {
                    prod.is_prodotto_box = false;
                    PrenotazioneProdottoView ppv = new PrenotazioneProdottoView(prod, null, false, this, false, null, CurrentPrenotazione.campi);
                    
                       // The handler captures this iteration's prod, so deleting a row always
                       // passes the product that row shows.
                       ppv.ItemDeleted += (sender, args) => {
                        HandleItemDeleted(prod);
                    };
                    ProdStack.Children.Add(ppv);

                    if (prod.prodotti_box != null && prod.prodotti_box.Count > 0) {
                        foreach (ProdottoPrenotazione prod_box in prod.prodotti_box) {
                            prod_box.is_prodotto_box = true;
                            // Bundled product rows get no ItemDeleted handler, so only top-level
                            // products can trigger HandleItemDeleted.
                            PrenotazioneProdottoView ppv_box = new PrenotazioneProdottoView(prod_box, null, false, this, false, null, CurrentPrenotazione.campi);
                            ProdStack.Children.Add(ppv_box);
                        }
                    }

                    StackLayout sep = new StackLayout {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        HeightRequest = 0.5
                    };
                    ProdStack.Children.Add(sep);
                }
            }

            SummaryTitle.Text = CurrentPrenotazione.SummaryTitle.ToUpper();
            Summary.Text = CurrentPrenotazione.Summary;
            FaSpan.TextColor = CurrentPrenotazione.PagatoColor;
            FaSpan.Text = CurrentPrenotazione.FaPagato;
            TextSpan.TextColor = CurrentPrenotazione.PagatoColor;
            TextSpan.Text = CurrentPrenotazione.PayedLblText;

            // For three products the label reads "NUMERO PRODOTTI: 3".
            NumProdLbl.Text = "numero prodotti: ".ToUpper() + CurrentPrenotazione.num_prodotti.ToString();

            // The payment section is built only when the order allows payments to be shown and
            // lists at least one; otherwise both the list and its title are hidden.
            if (CurrentPrenotazione.vis_pagamenti && CurrentPrenotazione.pagamenti != null && CurrentPrenotazione.pagamenti.Count > 0) {
                PagamentiTitle.Text = "PAGAMENTI";
                PagamentiStk.Children.Clear();
                foreach (PrenotazioniPagamenti p in CurrentPrenotazione.pagamenti) {
                    StackLayout sp = new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 0,
                        Spacing = 0
                    };

                    // One string buffer is reused for both labels: it holds the instalment number
                    // for the bold label and is reset before the detail text is assembled.
                    string pagamentiLb = "";
                    if (!string.IsNullOrWhiteSpace(p.numero_rata)) {
                        Label lbl1 = new Label();
                        // The font family is chosen per platform; other platforms get null and
                        // keep the default font.
                        lbl1.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
                        lbl1.FontSize = 15;
                        lbl1.TextColor = Color.FromHex("#303030");
                        pagamentiLb += "Rata n. " + p.numero_rata + "    " + "\n";
                        lbl1.Text = pagamentiLb;
                        sp.Children.Add(lbl1);
                    }
                    Label lbl2 = new Label();
                    lbl2.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
                    lbl2.FontSize = 13;
                    lbl2.TextColor = Color.FromHex("#303030");
                    pagamentiLb = "";
                    if (!string.IsNullOrWhiteSpace(p.metodo)) {
                        pagamentiLb += p.metodo + "\n";
                    }

                    // The gateway name is added only when it is exactly "Paypal"; other gateways
                    // are not shown in this text.
                    if (!string.IsNullOrWhiteSpace(p.gateway) && p.gateway == "Paypal") {
                        pagamentiLb += p.gateway + "\n";
                    }

                    // The explanatory text is shown only for unpaid instalments (pagato "0").
                    if (p.pagato == "0" && !string.IsNullOrWhiteSpace(p.testo)) {
                        pagamentiLb += p.testo + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(p.tipo_carta)) {
                        pagamentiLb += p.tipo_carta + "\n";
                    }

                    if (!string.IsNullOrWhiteSpace(p.num_carta)) {
                        pagamentiLb += p.num_carta + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(p.scadenza_carta)) {
                        pagamentiLb += "scade il " + p.scadenza_carta + "\n";
                    }

                    if (p.CostoMetodo > 0) {
                        pagamentiLb += "Sovrapprezzo di + " + Prometheus.NumberFormat(p.CostoMetodo, true) + "\n";
                    }

                    // Each detail is placed on its own line, so an unpaid card instalment reads
                    // method, text, card type, card number, expiry, surcharge, amount and due
                    // date, each followed by a newline.
                    pagamentiLb += "Importo " + Prometheus.NumberFormat(p.importo, true) + "\n";

                    if (!string.IsNullOrWhiteSpace(p.ParsedScadenza)) {
                        pagamentiLb += "Scadenza " + p.ParsedScadenza + "\n";
                    }

                    pagamentiLb += "PAGATO: ";
                    // Only pagato "1" counts as paid; any other value prints "NO" and leaves out
                    // the payment date.
                    pagamentiLb += p.pagato == "1" ? "SI" + "\n" : "NO" + "\n";

                    if (p.pagato == "1") {
                        pagamentiLb += "pagamento effettuato il " + p.ParsedData + "\n";
                    }
                    lbl2.Text = pagamentiLb;
                    
                    sp.Children.Add(lbl2);
                    PagamentiStk.Children.Add(sp);

                    // The method chooser and pay button are added only for an instalment the user
                    // may settle now (choose "1") that is still unpaid.
                    if (p.choose == "1" && p.pagato == "0") {

                        Label payment_lbl = new Label {
                            Text = "COME VUOI PAGARE?",
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Padding = new Thickness(0, 10, 0, 5),
                            TextColor = Color.Black,
                            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null,
                            FontSize = 15
                        };
                        PagamentiStk.Children.Add(payment_lbl);

                        StackLayout cvc = new StackLayout() {
                            Orientation = StackOrientation.Horizontal,
                            Padding = 0,
                            Spacing = 0,
                            Margin = new Thickness(0, 0, 0, 20),
                            BackgroundColor = Color.Transparent
                        };
                        // The radio list goes into this horizontal stack, which is added to
                        // PagamentiStk after the list is filled.
                        StackLayout PaymentStack = cvc;

                        // selectIdx is a position among the methods actually shown, counted by
                        // radioIdx, so hidden methods do not shift it; it stays 0 when no shown
                        // method matches.
                        int selectIdx = 0;
                        int radioIdx = 0;

                        if (CurrentPrenotazione.metodi_pagamento != null) {

                            List<KeyValuePair<string, View>> myPaymentViews = new List<KeyValuePair<string, View>>();
                            // Recreated per choosable instalment, so with more than one such
                            // instalment these shared fields hold the map and radio list built
                            // last.
                            PaymentDictionary = new Dictionary<string, PaymentMethod>();
                            foreach (PaymentMethod m in CurrentPrenotazione.metodi_pagamento) {
                                StackLayout payment_stk = new StackLayout() {
                                    Margin = 10,
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };
                                // The label is the method name, with the gateway appended for
                                // e-commerce methods when the two differ, for example "Carta -
                                // Stripe".
                                string text = m.Method;
                                if (m.Ecommerce == "1") {
                                    payment_stk.Children.Add(Prometheus.GetCardsPreview(m.Gateway, true));
                                    payment_stk.Margin = 10;
                                    if (m.Method != m.Gateway) {
                                        text += " - " + m.Gateway;
                                    }
                                }

                                // A surcharge note is shown only for a non-blank effort other than
                                // "0" and "0.00".
                                if (!string.IsNullOrWhiteSpace(m.Effort) && m.Effort != "0" && m.Effort != "0.00") {
                                    
                                    payment_stk.Children.Add(
                                        new Label() {
                                            Text = "sovrapprezzo di "+Prometheus.NumberFormat(m.Effort, true),
                                            FontSize=12,
                                            TextColor=Color.Gray,
                                            FontAttributes=FontAttributes.Italic,
                                            Margin=new Thickness(30, 0, 0, 0)
                                        }
                                    );
                                }

                                // A method with neither card preview nor surcharge gets a null
                                // view, so its radio entry consists of the label alone.
                                if (payment_stk.Children.Count == 0) {
                                    payment_stk = null;
                                }

                                // Checks whether the method fits the order: without a table
                                // session, check-in methods are hidden. A method with checkin 0 is
                                // hidden during a table session when its pickup and delivery flags
                                // differ. It is also hidden when the order is a delivery (consegna
                                // 1) and the method lacks delivery, or the order is a pickup
                                // (consegna 0) and the method lacks pickup. For example, a
                                // delivery order with no session shows a checkin 0 method with
                                // consegna 1 and hides one with consegna 0.
                                bool selected = true;
                                if (string.IsNullOrEmpty(CurrentPrenotazione.sessione_tavolo) && m.checkin == 1) {
                                    selected = false;
                                } else if (m.checkin == 0) {
                                    if (!string.IsNullOrEmpty(CurrentPrenotazione.sessione_tavolo) && m.ritiro_in_sede != m.consegna) {
                                        selected = false;
                                    } else if (
                                        (CurrentPrenotazione.consegna == 1 && m.consegna == 0) || 
                                        (CurrentPrenotazione.consegna == 0 && m.ritiro_in_sede == 0)
                                    ) {
                                        selected = false;
                                    }
                                }

                                if (selected) {
                                    // The method whose id equals the first listed payment's id
                                    // becomes the preselected radio entry.
                                    if (CurrentPrenotazione.vis_pagamenti && CurrentPrenotazione.pagamenti != null && CurrentPrenotazione.pagamenti.Count > 0 && m.Id == CurrentPrenotazione.pagamenti[0].id) {
                                        selectIdx = radioIdx;
                                    }

                                    KeyValuePair<string, View> element =
                                        new KeyValuePair<string, View>(text, payment_stk);
                                    myPaymentViews.Add(element);
                                    PaymentDictionary[text] = m;
                                    radioIdx++;
                                }

                            }
                            RadioButtonView radioView = new RadioButtonView(myPaymentViews);
                            PaymentRadioView = radioView;
                            // The handler is attached before the initial Select below, so if that
                            // preselection raises ValueChanged it fills SelectedPaymentMethod; the
                            // lookup ignores labels missing from the map.
                            PaymentRadioView.ValueChanged += (object sender, System.EventArgs args) => {
                                if (PaymentDictionary != null && PaymentDictionary.ContainsKey(radioView.GetValueSelected())) {
                                    SelectedPaymentMethod = PaymentDictionary[radioView.GetValueSelected()];
                                }
                            };

                            // Preselection happens only when at least one method survived the
                            // filter; with none the radio list stays empty and nothing is
                            // selected.
                            if (myPaymentViews != null && myPaymentViews.Count > 0) {
                                PaymentRadioView.Select(myPaymentViews[selectIdx].Key);
                            }
                            PaymentStack.Children.Add(PaymentRadioView);
                            PagamentiStk.Children.Add(PaymentStack);

                            Xamarin.Forms.Button confirm_btn = new Xamarin.Forms.Button {
                                Text = "PAGA ORA",
                                TextColor = Color.White,
                                BackgroundColor = Color.FromHex("#008a10"),
                                BorderColor = Color.FromHex("#008a10"),
                                Padding = new Thickness(8, 0),
                                BorderWidth = 1,
                                FontSize = 15,
                                CornerRadius = 15,
                                Margin = new Thickness(15, 0, 15, 50),
                                VerticalOptions = LayoutOptions.EndAndExpand
                            };
                            // Captures this loop's instalment p, so the button pays that
                            // instalment with whatever method is selected when it is tapped.
                            confirm_btn.Clicked += (s, e) => {
                                HandlePayment(p);
                            };

                            PagamentiStk.Children.Add(confirm_btn);
                        }
                    }
                }
            } else {
                PagamentiStk.IsVisible = false;
                PagamentiStkTitle.IsVisible = false;
            }
            // The final section is revealed only after a non-null order has been drawn, because a
            // null order returns early.
            FinalStack.IsVisible = true;
        }
        /// <summary>
        /// Products not in "pending" state are kept but marked "cancellata" and made read-only,
        /// while pending ones are removed from the order. The view is rebuilt while the order still
        /// lists any product; once the list is empty, or the order or its product list is null, the
        /// page closes and the opener is told to reload.
        /// </summary>
        void HandleItemDeleted(ProdottoPrenotazione deletedProd) {
            IsLoading = false;
            if (CurrentPrenotazione != null && CurrentPrenotazione.prodotti != null) {
                if (deletedProd.stato != "pending") {
                    deletedProd.stato = "cancellata";
                    deletedProd.is_editable = false;
                } else if (CurrentPrenotazione.prodotti.Contains(deletedProd)) {
                    CurrentPrenotazione.prodotti.Remove(deletedProd);
                }

                if (CurrentPrenotazione.prodotti.Count > 0) {
                    LoadView();
                } else {
                    PopAndRefresh();
                }
            } else {
                PopAndRefresh();
            }
        }

        /// <summary>
        /// The opener's ReloadFlag is set before closing, so the page shown next knows the order
        /// changed.
        /// </summary>
        void PopAndRefresh() {
            if (FromPage != null) {
                FromPage.ReloadFlag = true;
            }
            if (isModal) {
                ControllerPage.ResetCustomControllerPage();
                ControllerPage.CloseModalPage();
            } else
                ControllerPage.PopBack(true);
        }
        /// <summary>
        /// Works out the amount to charge, asks the user to confirm, and then asks the server to
        /// start the payment.
        /// </summary>
        async void HandlePayment(global::Prometheus.Core.Entities.PrenotazioniPagamenti payment) {

            if (SelectedPaymentMethod == null) {
                return;
            }
            // The amount is parsed after turning a comma into a dot, with the invariant culture,
            // then the instalment's stored method cost is removed and the chosen method's effort
            // added; for example importo "12,50", costo_metodo 1.00 and effort "0,80" give 12.50 -
            // 1.00 + 0.80 = 12.30.
            double total = double.Parse(payment.importo.Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture) - payment.costo_metodo;

            double effort = 0;
            if (!string.IsNullOrEmpty(SelectedPaymentMethod.Effort)) {
                effort = double.Parse(SelectedPaymentMethod.Effort.Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture);
            }
            total += effort;
            var postText = SelectedPaymentMethod.Method;
            // The dialog title puts the gateway first, for example "Stripe - Carta", while the
            // radio label puts the method first.
            if (SelectedPaymentMethod.Method != SelectedPaymentMethod.Gateway) {
                postText = SelectedPaymentMethod.Gateway + " - " + SelectedPaymentMethod.Method;
            }
            var payBtn = await Prometheus.DisplayAlert($"Paga con {postText}", $"Totale {Prometheus.NumberFormat(total, true)}" + "\n\n" + SelectedPaymentMethod.Text, "Conferma", "Annulla", AlertKind.Undefined);
            if (payBtn) {
                // The app-wide loading flag stays on until the server replies or fails.
                Prometheus.AppIsLoading = true;
                Dictionary<string, string> parameters = new Dictionary<string, string> {
                    { "id_pagamento", payment.id },
                    { "id_metodo", SelectedPaymentMethod.Id },
                };
                HttpHelper helper = new HttpHelper();
                helper.Get<PaymentHttpResponse>("api_do_payment.php", parameters, null, true);
                helper.OnResult += async (sender, e) => {
                    HttpHelperEventArgs<PaymentHttpResponse> args = (HttpHelperEventArgs<PaymentHttpResponse>)e;
                    PaymentHttpResponse response = args.response;
                    if (response.Success == 1) {
                        Prometheus.AppIsLoading = false;
                        // An empty pagamento means no gateway step is needed, so the order is
                        // fetched again to show its new state.
                        if (string.IsNullOrEmpty(response.pagamento)) {
                            Refresh();
                        } else {

                            // Passed to the gateway page so that the finished payment can be tied
                            // to this instalment.
                            Dictionary<string, string> payedExtraData = new Dictionary<string, string> {
                                    { "id_pagamento", payment.id },
                                };

                            // Stripe, Satispay, PayPal and Braintree get the amount in cents,
                            // rounded: a total of 12.30 becomes 1230. A zero or negative price
                            // opens no page, and an unrecognised gateway name does nothing.
                            if (response.pagamento == "Stripe") {

                                //STRIPE
                                int price = (int)Math.Round(total * 100);
                                if (price > 0) {
                                    var paymentPage = new Stripe3DPage("order", price, "", "", payedExtraData);
                                    paymentPage.Invita = false;
                                    var page = paymentPage.GetThemedPage();
                                    await ControllerPage.PushNewPage(page);
                                }
                            } else if (response.pagamento == "Satispay") {
                                //Satispay
                                int price = (int)Math.Round(total * 100);
                                if (price > 0) {
                                    var paymentPage = new SatispayPage("order", price, "", "", payedExtraData);
                                    paymentPage.Invita = false;
                                    var page = paymentPage.GetThemedPage();
                                    await ControllerPage.PushNewPage(page);
                                }
                            } else if (response.pagamento == "Clearpay") {
                                // Clearpay gets the total truncated to whole units, not cents, and
                                // a minimum of 0; for a total of 12.30 the price is 12.
                                int price = (int)total;
                                if (price > 0) {
                                    //Clearpay
                                    double maxamount = 0;
                                    int minprice = (int)maxamount;
                                    var paymentPage = new ClearPayPaymentPage("order", price, minprice, "", "", payedExtraData);
                                    paymentPage.Invita = false;
                                    var page = paymentPage.GetThemedPage();
                                    await ControllerPage.PushNewPage(page);
                                }
                            } else if (response.pagamento == "Paypal") {
                                int price = (int)Math.Round(total * 100);
                                if (price > 0) {
                                    //PAYPAL
                                    var paymentPage = new PayPalPaymentPage("order", price, "", "", payedExtraData);
                                    paymentPage.Invita = false;
                                    var page = paymentPage.GetThemedPage();
                                    await ControllerPage.PushNewPage(page);
                                }
                            } else if (response.pagamento == "Braintree") {
                                //Braintree
                                int price = (int)Math.Round(total * 100);
                                if (price > 0) {
                                    var paymentPage = new Braintree3DPage("order", price, "", "", payedExtraData);
                                    paymentPage.Invita = false;
                                    var page = paymentPage.GetThemedPage();
                                    await ControllerPage.PushNewPage(page);
                                }
                            }
                        }

                    } else {
                        // A reply without success clears the loading flag and shows the server's
                        // error text; nothing is retried.
                        Prometheus.AppIsLoading = false;
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    }
                };
                // The caller's loading flag and Prometheus.AppIsLoading, set before the request,
                // are both cleared here.
                helper.OnError += async (sender, e) => {
                    Prometheus.AppIsLoading = false;
                    if (FromPage != null) {
                        FromPage.IsLoading = false;
                    }
                    await Prometheus.DisplayUnknownError(e);
                };
            }
        }
    }
}
