/*
 * Builds the cart's price summary for a PrenotazioneNew booking and works out the amount due in
 * DaPagareAgg. The constructor stores the booking, takes the first payment method and its cost,
 * then runs LoadView. Callers change public properties such as PrezzoAggiuntivo, ImportoZero,
 * Domicilio, CostoSpedizione or ShippingDHL and call LoadData to recompute. LoadView also writes
 * importo_zero and buono_spesa back onto the booking. UsoBuono asks whether to spend the shopping
 * voucher and reports the answer through OnUpdate.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;
namespace Prometheus.FirstTheme.Product.Core
{
    public partial class PrezziCarrelloView : ContentView
    {
        /// <summary>
        /// LoadView reads its totals from this booking and overwrites its importo_zero and
        /// buono_spesa fields.
        /// </summary>
        PrenotazioneNew CurrentPrenotazione { get; set; }
        /// <summary>
        /// Added to the net total before any discount, and shown as its own row when
        /// vis_prezzo_aggiuntivo is set.
        /// </summary>
        public double PrezzoAggiuntivo { get; set; }
        /// <summary>
        /// Added to shipping_real for home delivery; LoadView sets it to 0 once the free-shipping
        /// threshold is reached, so later reloads also see 0.
        /// </summary>
        public double CostoSpedizione { get; set; }
        /// <summary>
        /// Rebuilt on every LoadView, since every branch assigns it before ShippingDHL is added.
        /// </summary>
        public double Shipping { get; set; }
        public double ShippingDHL { get; set; }
        /// <summary>
        /// Free-shipping threshold; only a positive value has any effect.
        /// </summary>
        public double ImportoZero { get; set; }
        /// <summary>
        /// Payment-method surcharge, parsed from costo_pagamento in the constructor and added to
        /// the amount due.
        /// </summary>
        public double VariazioneMetodo { get; set; }
        public double VariazioneMetodoOrig { get; set; }

        /// <summary>
        /// Running amount due; LoadView resets it to 0 and then adds and subtracts each item in a
        /// fixed order.
        /// </summary>
        public double DaPagareAgg { get; set; }
        public bool Domicilio { get; set; }
        /// <summary>
        /// UsoBuono invokes this with a boxed int as sender: 1 when the voucher is declined, 0 when
        /// it is accepted.
        /// </summary>
        public EventHandler OnUpdate { get; set; }
        public PaymentMethod Metodo { get; set; }
        /// <summary>
        /// Raw cost string; the method-cost row is hidden when it is "0", "0.00" or blank.
        /// </summary>
        public string CostoMetodo { get; set; }
        private bool IsConfirmCart { get; set; }
        public List<string> SelectedOptions = new List<string>();

        public PrezziCarrelloView(PrenotazioneNew currentPrenotazione, bool isConfirmCart = false)
        {            
            InitializeComponent();
            CurrentPrenotazione = currentPrenotazione;
            IsConfirmCart = isConfirmCart;
            
            // Only the first payment method is used. double.Parse with the invariant culture reads
            // "1.50" as 1.5, and it throws when costo_pagamento is null or not a number.
            if (currentPrenotazione.metodi_pagamento != null && currentPrenotazione.metodi_pagamento.Count > 0)
            {
                Metodo = currentPrenotazione.metodi_pagamento[0];
                CostoMetodo = currentPrenotazione.costo_pagamento;
                VariazioneMetodo = double.Parse(CostoMetodo, System.Globalization.CultureInfo.InvariantCulture);
            }
            // Properties set by callers after construction take effect only through LoadData.
            LoadView();
        }
        public void LoadData()
        {
            LoadView();
        }
        private void LoadView()
        {
            // With no booking, the labels keep whatever they showed before.
            if (CurrentPrenotazione == null)
                return;
            DaPagareAgg = 0;

            // All computation sits inside this check; when neither flag is set, no label changes
            // and DaPagareAgg stays 0.
            if (CurrentPrenotazione.vis_prezzo || CurrentPrenotazione.vis_prezzo_nascosto)
            {
                // With VAT present, the amount without VAT is labelled as a subtotal with a
                // separate VAT row; otherwise the same amount is labelled as the total.
                if (CurrentPrenotazione.totale_iva > 0)
                {
                    Lbl1.Text = "SUBTOTALE: ";
                    Txt1.Text = CurrentPrenotazione.totale_dapagare_siva.NumberFormat();

                    Lbl1a.IsVisible = true;
                    Txt1a.IsVisible = true;
                    Lbl1a.Text = "I.V.A.";
                    Txt1a.Text = CurrentPrenotazione.totale_iva.NumberFormat();
                }
                else
                {
                    Lbl1a.IsVisible = false;
                    Txt1a.IsVisible = false;
                    Lbl1.Text = "TOTALE: ";
                    Txt1.Text = CurrentPrenotazione.totale_dapagare_siva.NumberFormat();
                }
                Txt1.TextColor = Configs.MainColors[0];

                // Base for the discounts, for example a net total of 100 plus an extra of 5 gives
                // 105.
                double daPagareTemp = CurrentPrenotazione.totale_dapagare_netto + PrezzoAggiuntivo;
                DaPagareAgg = daPagareTemp;

                // The first-purchase discount is only displayed; DaPagareAgg is not reduced here.
                if (CurrentPrenotazione.sconto_primo_acquisto != "0" && CurrentPrenotazione.sconto_primo_acquisto != "0.00" && !string.IsNullOrWhiteSpace(CurrentPrenotazione.sconto_primo_acquisto))
                {
                    Lbl2.IsVisible = true;
                    Txt2.IsVisible = true;
                    Lbl2.Text = "Sconto 1° Acquisto: ";
                    Txt2.Text = CurrentPrenotazione.sconto_primo_acquisto != null ? "- " + CurrentPrenotazione.sconto_primo_acquisto.NumberFormat() : null;
                    Txt2.TextColor = Configs.MainColors[0];
                }
                else
                {
                    Lbl2.IsVisible = false;
                    Txt2.IsVisible = false;
                }

                // A fixed coupon amount wins over a percentage coupon. Both assign DaPagareAgg
                // from daPagareTemp, so they must run before the subtractions below.
                if (CurrentPrenotazione.importo_coupon > 0)
                {
                    Lbl33.IsVisible = true;
                    Txt33.IsVisible = true;
                    Lbl33.Text = "Sconto Coupon:";
                    var importoCoupon = CurrentPrenotazione.importo_coupon.Value;
                    DaPagareAgg = daPagareTemp - importoCoupon;
                    Txt33.Text = "- " + importoCoupon.NumberFormat();
                    Txt33.TextColor = Configs.MainColors[0];
                }
                else if (CurrentPrenotazione.sconto_coupon > 0)
                {
                    Lbl33.IsVisible = true;
                    Txt33.IsVisible = true;
                    Lbl33.Text = "Sconto Coupon:";

                    // Percentage rounded to cents: 105 at 12.5% gives 13.125, then 1312.5, which
                    // Math.Round takes to 1312 with its default to-even rule, so 13.12 is shown
                    // and subtracted.
                    var importoCoupon = Math.Round(daPagareTemp * CurrentPrenotazione.sconto_coupon.Value / 100 * 100) / 100;
                    DaPagareAgg = daPagareTemp - importoCoupon;
                    Txt33.Text = "- " + importoCoupon.NumberFormat();
                    Txt33.TextColor = Configs.MainColors[0];
                }
                else
                {
                    Lbl33.IsVisible = false;
                    Txt33.IsVisible = false;
                }

                // Subtracted from the total after the coupon has been applied.
                if (CurrentPrenotazione.sconto_paybond > 0)
                {
                    ImgPaybond.IsVisible = true;
                    TxtPaybond.IsVisible = true;
                    ImgPaybond.Source = CurrentPrenotazione.image_paybond;
                    var paybondValue = CurrentPrenotazione.sconto_paybond.Value;
                    DaPagareAgg -= paybondValue;
                    TxtPaybond.Text = "- " + paybondValue.NumberFormat();
                    TxtPaybond.TextColor = Configs.MainColors[0];
                }
                else
                {
                    ImgPaybond.IsVisible = false;
                    TxtPaybond.IsVisible = false;
                }

                // Compared after coupon and paybond but before surcharge, credits and voucher.
                // With a threshold of 50 and 60 due, shipping becomes 0 and importo_zero is set to
                // true.
                if (this.ImportoZero > 0 && this.ImportoZero <= this.DaPagareAgg)
                {
                    this.CostoSpedizione = 0;
                    CurrentPrenotazione.importo_zero = true;
                    this.Shipping = 0;
                }
                else
                {
                    // Home delivery pays shipping_real plus CostoSpedizione; otherwise no shipping
                    // is charged.
                    if (this.Domicilio)
                    {
                        CurrentPrenotazione.importo_zero = false;
                        this.Shipping = CurrentPrenotazione.shipping_real + this.CostoSpedizione;
                    }
                    else
                    {
                        CurrentPrenotazione.importo_zero = false;
                        this.Shipping = 0;
                    }
                }

                // Added after the threshold check, so the surcharge never counts toward free
                // shipping.
                DaPagareAgg += this.VariazioneMetodo;

                if (CurrentPrenotazione.crediti > 0)
                {
                    LblCrediti.IsVisible = true;
                    TxtCrediti.IsVisible = true;
                    LblCrediti.Text = "Crediti";
                    TxtCrediti.Text = "- " + CurrentPrenotazione.crediti.NumberFormat(false);
                    TxtCrediti.TextColor = Configs.MainColors[0];

                    DaPagareAgg -= CurrentPrenotazione.crediti;
                }
                else
                {
                    LblCrediti.IsVisible = false;
                    TxtCrediti.IsVisible = false;
                }

                // The voucher is used unless the booking is still to be confirmed and has a table
                // session. It is capped at the amount due: with 30 due and a voucher worth 20,
                // buono_spesa becomes 20 and 10 remain; with 15 due, buono_spesa becomes 15 and
                // the total drops to 0.
                if (CurrentPrenotazione.buono_spesa > 0 && (!CurrentPrenotazione.da_confermare || string.IsNullOrEmpty(CurrentPrenotazione.sessione_tavolo)))
                {
                    Lbl3.IsVisible = true;
                    Txt3.IsVisible = true;
                    ButtonStack.IsVisible = true;
                    BuonoButton.Text = "Non usare il " + global::Prometheus.Resources.Strings.Get("buono_spesa");
                    Lbl3.Text = FirstTheme.Resources.Strings.Get("buono_spesa_");
                    if (DaPagareAgg > CurrentPrenotazione.valore_buono_spesa)
                    {
                        CurrentPrenotazione.buono_spesa = CurrentPrenotazione.valore_buono_spesa;
                        DaPagareAgg = DaPagareAgg - CurrentPrenotazione.valore_buono_spesa.Value;
                    }
                    else
                    {
                        CurrentPrenotazione.buono_spesa = DaPagareAgg;
                        DaPagareAgg = 0;
                    }
                    Txt3.Text = CurrentPrenotazione.buono_spesa != null ? "- " + CurrentPrenotazione.buono_spesa.NumberFormat() : null;
                    Txt3.TextColor = Configs.MainColors[0];
                }
                else if (CurrentPrenotazione.buono_spesa_denied == 1)
                {
                    Lbl3.IsVisible = false;
                    Txt3.IsVisible = false;
                    ButtonStack.IsVisible = true;
                    BuonoButton.Text = "Hai " + CurrentPrenotazione.valore_buono_spesa.NumberFormat() + " di " + global::Prometheus.Resources.Strings.Get("buono_spesa");
                }
                else
                {
                    Lbl3.IsVisible = false;
                    Txt3.IsVisible = false;
                    ButtonStack.IsVisible = false;
                }

                // Shipping is added after the voucher, so the voucher never covers it.
                Shipping += ShippingDHL;
                DaPagareAgg += Shipping;

                // This row is display only; the surcharge was already added through
                // VariazioneMetodo.
                if (CostoMetodo != "0" && CostoMetodo != "0.00" && !string.IsNullOrWhiteSpace(CostoMetodo))
                {
                    if (Metodo != null && !string.IsNullOrWhiteSpace(Metodo.Method))
                    {
                        Lbl4.Text = Metodo.Method + ":";
                    }
                    else
                    {
                        Lbl4.Text = "";
                    }
                    Txt4.Text = CostoMetodo != null ? CostoMetodo.NumberFormat() : null;
                    Txt4.TextColor = Configs.MainColors[0];
                    Lbl4.IsVisible = true;
                    Txt4.IsVisible = true;
                }
                else
                {
                    Lbl4.IsVisible = false;
                    Txt4.IsVisible = false;
                }

                // Display only; PrezzoAggiuntivo is already part of daPagareTemp.
                if (CurrentPrenotazione.vis_prezzo_aggiuntivo)
                {
                    LblExtra.IsVisible = true;
                    TxtExtra.IsVisible = true;
                    LblExtra.Text = FirstTheme.Resources.Strings.Get("costi_extra_");
                    TxtExtra.Text = PrezzoAggiuntivo.NumberFormat();
                    TxtExtra.TextColor = Configs.MainColors[0];
                }
                else
                {
                    LblExtra.IsVisible = false;
                    TxtExtra.IsVisible = false;
                }
                if (Shipping > 0)
                {
                    Lblsp.IsVisible = true;
                    Txtsp.IsVisible = true;
                    Lblsp.Text = FirstTheme.Resources.Strings.Get("spedizione_");
                    Txtsp.Text = Shipping.NumberFormat();
                    Txtsp.TextColor = Configs.MainColors[0];
                }
                else
                {
                    Lblsp.IsVisible = false;
                    Txtsp.IsVisible = false;
                }
                // Shows the final DaPagareAgg after every addition and subtraction above.
                Lbl5.Text = FirstTheme.Resources.Strings.Get("totale_da_pagare_");
                Txt5.Text = DaPagareAgg.NumberFormat();
                // A positive balance or deferred pricing shows the balance row, with 0 shown when
                // saldo is null. Deferred pricing also adds a final-invoice note.
                if ((CurrentPrenotazione.saldo != null && CurrentPrenotazione.saldo > 0) || CurrentPrenotazione.vis_prezzo_differito == true)
                {
                    Lbl6.Text = FirstTheme.Resources.Strings.Get("saldo_");
                    Txt6.Text = CurrentPrenotazione.saldo != null ? CurrentPrenotazione.saldo.NumberFormat() : "0".NumberFormat();
                    if (CurrentPrenotazione.vis_prezzo_differito == true)
                    {
                        Txt7.Text = FirstTheme.Resources.Strings.Get("importi_consuntivo");
                    }
                }
                else
                {
                    Lbl6.IsVisible = false;
                    Txt6.IsVisible = false;
                    Txt7.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Shows a confirmation dialog for the voucher. "No" sends 1 and "Sì" sends 0 through
        /// OnUpdate, and nothing is recomputed here.
        /// </summary>
        private async void UsoBuono(object sender, EventArgs e)
        {
            bool f = await Util.DisplayAlert("Hai un " + global::Prometheus.Resources.Strings.Get("buono_spesa") + " di " + CurrentPrenotazione.valore_buono_spesa.NumberFormat(), "Vuoi utilizzarlo per questo acquisto?", "Sì", "No, lo utilizzerò in un secondo momento", Valsaria.Utils.AlertKind.Success);
            var confirm = f;
            if (!confirm)
            {
                OnUpdate?.Invoke(1, null);
            }
            else
            {
                OnUpdate?.Invoke(0, null);
            }
        }
    }
}
