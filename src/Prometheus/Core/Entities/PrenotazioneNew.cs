/*
 * Defines three data classes whose settable properties hold raw values (mostly strings, nullable
 * numbers and lists) and whose computed getters turn those values into labels, colors, visibility
 * flags and parsed dates for Xamarin.Forms display. PrenotazioneNew is the order, and its getters
 * read prodotti, pagamenti, the totals and the consegna flag. Several of its getters build on each
 * other: Pending feeds the colors and opacity, Pagato reads saldato, and DataConsegna feeds
 * ParsedDataServizio. Candidatura derives its state text and button visibility from the two
 * accepted_cohost flags and stato. OpzioneConsegna splits semicolon-separated strings into lists.
 * No getter caches, so each read recomputes from the current property values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// The lowercase properties hold raw values and the PascalCase getters further down compute
    /// from them on every read. Setting a raw value changes the derived text at once, but the class
    /// raises no change notifications, so bound views refresh only when rebound.
    /// </summary>
    public class PrenotazioneNew
    {
        public bool IsLoader { get; set; }

        public double? anticipo { get; set; }

        public double? anticipo_iva { get; set; }

        public double? anticipo_totale { get; set; }

        public string archiviato { get; set; }

        public int? conto_prodotti { get; set; }

        public string costo_pagamento { get; set; }

        public string data_inserimento { get; set; }

        public string data_modifica { get; set; }

        public string data_richiesta { get; set; }

        public string gateway { get; set; }

        public string cliente { get; set; }

        public string cliente_figlio { get; set; }

        public string id { get; set; }

        public string id_attivita { get; set; }

        public string id_cliente { get; set; }

        public string id_pagamento { get; set; }

        public string id_room { get; set; }

        public bool is_editable { get; set; }
        public bool is_eraseable { get; set; }
        public bool is_pending { get; set; }
        public bool vis_prezzo_aggiuntivo { get; set; }
        public bool vis_coupon { get; set; }
        public string coupon { get; set; }
        public string image_coupon { get; set; }
        public bool vis_paybond { get; set; }
        public string paybond { get; set; }
        public string image_paybond { get; set; }

        public int opzioni_height { get; set; }
        public int opzioni_height_destinazione { get; set; }

        public double? iva { get; set; }

        public string last_insert { get; set; }

        public string last_modified { get; set; }

        public PaymentMethod metodo_pagamento { get; set; }

        public string metodo { get; set; }

        public List<PaymentMethod> metodi_pagamento { get; set; }

        public PaymentMethod pagamento_selezionato { get; set; }

        public string note { get; set; }

        public string notifica { get; set; }

        /// <summary>
        /// Compared with the string "1" by HasToPay, and any other value, including null, counts as
        /// unpaid there; Pagato does not read this field.
        /// </summary>
        public string pagato { get; set; }

        /// <summary>
        /// "1" means the advance is paid, both for HasToPay and for PagatoAnticipo; any other value
        /// means it is not.
        /// </summary>
        public string pagato_anticipo { get; set; }

        public double? prezzo { get; set; }

        public List<ProdottoPrenotazione> prodotti { get; set; }

        public List<Portata> portate { get; set; }

        /// <summary>
        /// Typed as object and inserted into Title through string.Format, so a null value prints as
        /// nothing.
        /// </summary>
        public object progressivo { get; set; }

        public double? saldo { get; set; }

        public double? sconto { get; set; }

        public string sconto_note { get; set; }

        public string stato { get; set; }

        public string tipologia { get; set; }

        /// <summary>
        /// Gates most payment text: SummaryTitle, Summary, FaPagato and PayedLblText add their
        /// totals part only when this is above zero. A null total compares as not above zero.
        /// </summary>
        public double? totale { get; set; }

        public string costo_spedizione_peso { get; set; }

        public bool show_notify_checkbox { get; set; }

        public string notifica_prezzo_changed { get; set; }

        public List<MissingField> campi { get; set; }
        public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }

        public List<Opzioni> opzioni { get; set; }
        public List<Opzioni> opzioni_destinazione { get; set; }

        public string titolo_edit { get; set; }
        public string testo_edit { get; set; }

        public double? valore_buono_spesa { get; set; }
        public int buono_spesa_denied { get; set; }
        public double crediti { get; set; }
        public double? buono_spesa { get; set; }

        public bool invita_partecipanti { get; set; }

        public bool da_confermare { get; set; }

        public string portata { get; set; }

        public bool open_cart { get; set; }

        public string tavolo { get; set; }

        public int iva_pagato { get; set; }

        public int prezzo_pagato { get; set; }

        public string sconto_primo_acquisto { get; set; }

        public string sessione_cliente { get; set; }

        public string sessione_tavolo { get; set; }

        public int success { get; set; }

        public double totale_dapagare { get; set; }

        public double totale_dapagare_siva { get; set; }

        public double totale_iva { get; set; }

        public double totale_coupon { get; set; }

        public double totale_dapagare_netto { get; set; }

        public double totale_dapagare_netto_agg { get; set; }

        public double prezzo_aggiuntivo_totale { get; set; }

        public double? sconto_coupon_netto { get; set; }

        public int? sconto_coupon { get; set; }

        public double? importo_coupon { get; set; }

        public double? sconto_paybond { get; set; }

        public int totale_pagato { get; set; }

        public bool vis_anticipo { get; set; }

        public bool vis_prezzo_differito { get; set; }

        public bool vis_prezzo { get; set; }
        public bool vis_prezzo_nascosto { get; set; }

        public bool app_skip_cart { get; set; }

        public string ombrellone { get; set; }

        public double shipping { get; set; }

        public double shipping_real { get; set; }

        public bool importo_zero { get; set; }
        /// <summary>
        /// Only a negative value is shown: SummaryTitle adds "Sconto" and Summary adds its absolute
        /// value with a minus prefix, so -5 becomes "- " followed by the formatted 5.
        /// </summary>
        public double correttivo { get; set; }

        /// <summary>
        /// The value 1 switches the order to home delivery. ConsegnaVisible, DataServizioLbl and
        /// ParsedDataServizio then use data_consegna instead of the per-product service dates.
        /// </summary>
        public int consegna { get; set; }

        public string data_consegna { get; set; }

        public string destinatario_consegna { get; set; }

        public string indirizzo_consegna { get; set; }

        public string cap_consegna { get; set; }

        public string nazione_consegna { get; set; }

        public string provincia_consegna { get; set; }

        public string comune_consegna { get; set; }

        public string note_consegna { get; set; }

        public string tipo { get; set; }

        public bool reload { get; set; }

        public bool omaggio { get; set; }

        public double minimo_prenotazione { get; set; }

        public string consegna_disclaimer { get; set; }

        public bool pagato_satispay { get; set; }

        /// <summary>
        /// Prefixes the raw value with a fixed label, so "12" gives "Ombrellone: 12". A null, empty
        /// or whitespace-only value gives an empty string, the same test OmbrelloneVisible uses.
        /// </summary>
        public string Ombrellone
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ombrellone))
                {
                    return string.Format("{0}: {1}", "Ombrellone", ombrellone);
                }
                return "";
            }
        }

        public bool OmbrelloneVisible
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ombrellone))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so a whitespace-only tavolo counts as present here and in TavoloLbl,
        /// unlike ombrellone, which uses IsNullOrWhiteSpace.
        /// </summary>
        public bool TavoloVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(tavolo))
                    return true;
                return false;
            }
        }
        public string TavoloLbl
        {
            get
            {
                if (!string.IsNullOrEmpty(tavolo))
                    return "Tavolo " + tavolo;
                return "";
            }
        }
        public bool ConsegnaVisible
        {
            get
            {
                if (consegna == 1)
                    return true;
                return false;
            }
        }
        public string ConsegnaLbl
        {
            get
            {
                return "Consegna a domicilio";
            }
        }
        /// <summary>
        /// Builds one line per product from quantity and name, after a leading blank line, so two
        /// products give "\n\n - n.2 A\n - n.1 B". A service date is appended when it is set and
        /// not "0000-00-00". DateTime.Parse uses the current culture, and with no try here an
        /// unparseable date throws out of the getter.
        /// </summary>
        public string ProdList
        {
            get
            {
                var prodList = "";
                if (prodotti == null || prodotti.Count <= 0)
                    return prodList = "";

                prodList += "\n";

                foreach (ProdottoPrenotazione prod in prodotti)
                {
                    prodList += "\n - n." + prod.qta + " " + prod.nome;

                    if (!string.IsNullOrWhiteSpace(prod.data_servizio) && prod.data_servizio != "0000-00-00")
                        prodList += " in data " + DateTime.Parse(prod.data_servizio).ToString("dd/MM/yyyy HH:mm");
                }

                return prodList;
            }
        }

        /// <summary>
        /// Returns false whatever the order state is.
        /// </summary>
        public bool DataServizioVisible { get { return false; } }
        /// <summary>
        /// The label switches to the delivery wording only when consegna is 1, matching the branch
        /// ParsedDataServizio takes.
        /// </summary>
        public string DataServizioLbl
        {
            get
            {
                var Data = "Data servizio: ";

                if (consegna == 1)
                    Data = "Data Consegna: ";

                return Data;
            }
        }

        /// <summary>
        /// Falls back to today's date when data_consegna is null or unparseable, so
        /// ParsedDataServizio never sees a parse exception from here.
        /// </summary>
        public DateTime DataConsegna
        {
            get
            {
                try
                {
                    return DateTime.Parse(data_consegna);
                }
                catch (Exception)
                {
                    return DateTime.Today;
                }
            }
        }

        /// <summary>
        /// Delivery orders format data_consegna only when it is non-blank and not the all-zero
        /// timestamp. Other orders read the products' service dates, and the time is shown only
        /// when the product's orario is non-blank. Every other case returns null. That includes a
        /// null prodotti, because its Count throws and the catch turns the exception into null.
        /// </summary>
        public string ParsedDataServizio
        {
            get
            {
                try
                {
                    if (consegna == 1)
                    {
                        if (!string.IsNullOrWhiteSpace(data_consegna) && data_consegna != "0000-00-00 00:00:00")
                        {
                            string format = "";

                            format = "dd/MM/yyyy alle HH:mm";

                            return DataConsegna.ToString(format);
                        }
                    }
                    else
                    {
                        // With several products the loop returns at the first product that has a
                        // usable date and appends " e altre date". For products [blank, set, set],
                        // the second product's date is used with the suffix, whether or not the
                        // later products have dates.
                        if (prodotti.Count > 1)
                        {
                            foreach (ProdottoPrenotazione prod in prodotti)
                            {
                                if (!string.IsNullOrWhiteSpace(prod.data_servizio) && prod.data_servizio != "0000-00-00")
                                {
                                    string format = "";

                                    if (!string.IsNullOrWhiteSpace(prod.orario))
                                        format = "dd/MM/yyyy alle HH:mm";
                                    else
                                        format = "dd/MM/yyyy";

                                    return prod.DataServizio.ToString(format) + " e altre date";
                                }
                            }
                        }
                        else if (prodotti.Count > 0)
                        {
                            if (!string.IsNullOrWhiteSpace(prodotti[0].data_servizio) && prodotti[0].data_servizio != "0000-00-00")
                            {
                                string format = "";
                                if (!string.IsNullOrWhiteSpace(prodotti[0].orario))
                                    format = "dd/MM/yyyy alle HH:mm";
                                else
                                    format = "dd/MM/yyyy";

                                return prodotti[0].DataServizio.ToString(format);
                            }
                        }
                    }

                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns true as soon as any product has a non-null rating_popup. A null or empty product
        /// list gives false.
        /// </summary>
        public bool DaVotare
        {
            get
            {
                var rating = false;

                if (prodotti != null && prodotti.Count > 0)
                {
                    foreach (ProdottoPrenotazione prod in prodotti)
                    {
                        if (prod.rating_popup != null)
                            return true;
                    }
                }

                return rating;
            }
        }

        /// <summary>
        /// Lifted comparisons on null are false, so a null anticipo or totale never marks the order
        /// as settled. With anticipo 20 and pagato_anticipo "1" the result is false even if pagato
        /// is "0". With totale 0 and pagato "1" the result is true, because neither branch matches.
        /// </summary>
        public bool HasToPay
        {
            get
            {
                if (anticipo > 0 && pagato_anticipo == "1")
                    return false;
                if (totale > 0 && pagato == "1")
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Joins the product ids in list order, so ids 4 and 9 give "4,9". Without products the
        /// result is an empty string. A null id becomes an empty entry, as string.Join treats null
        /// as empty.
        /// </summary>
        public string AllProdIds
        {
            get
            {
                var allids = "";
                if (prodotti != null && prodotti.Count > 0)
                {
                    var ids = new List<string>();
                    foreach (ProdottoPrenotazione prod in prodotti)
                    {
                        ids.Add(prod.id);
                    }

                    allids = string.Join(",", ids);
                }
                return allids;
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison: only the string "pending" counts.
        /// </summary>
        public bool Pending
        {
            get { return stato == "pending"; }
        }

        /// <summary>
        /// 1 makes the bound element visible only for pending orders and 0 hides it otherwise.
        /// </summary>
        public double OpacityPending
        {
            get { return Pending ? 1 : 0; }
        }

        /// <summary>
        /// open_cart is checked first, so an open cart gets its color even when the order is also
        /// pending.
        /// </summary>
        public Color CellBackgroundColor
        {
            get
            {
                if (open_cart)
                {
                    return Color.FromHex("#dbffdf");
                }
                if (Pending)
                    return Color.FromHex("#F8F8FA");
                return Color.White;
            }
        }

        public Color CellPrimaryColor
        {
            get
            {
                if (Pending)
                    return Color.FromHex("#0f0f0f");
                return Color.FromHex("#008a10");
            }
        }

        public Color CellSummaryColor
        {
            get
            {
                return Color.Black;
            }
        }

        /// <summary>
        /// Reads the saldato flag, not the pagato string. FaPagato, PagatoColor and PayedLblText
        /// therefore follow saldato, while HasToPay follows pagato.
        /// </summary>
        public bool Pagato
        {
            get
            {
                return saldato;
            }
        }

        public bool PagatoAnticipo{
            get{
                return (pagato_anticipo == "1");
            }
        }

        /// <summary>
        /// For example, progressivo 7, id_cliente 3 and id_attivita 12 give "Ordine #7-3-12".
        /// </summary>
        public string Title
        {
            get
            {
                return string.Format("Ordine #{0}-{1}-{2}", progressivo, id_cliente, id_attivita);
            }
        }

        /// <summary>
        /// These getters return fixed glyph strings with their spacing. Only FaPagato varies: it
        /// chooses between two glyphs by Pagato and returns an empty string when totale is not
        /// above zero.
        /// </summary>
        public string FaOrario
        {
            get
            {
                return "\uF017 ";
            }
        }

        public string FaRating
        {
            get
            {
                return "\uF123";
            }
        }

        public string FaCarrello
        {
            get
            {
                return "  \uF07A ";
            }
        }

        public string FaPagato
        {
            get
            {
                if (totale > 0)
                {
                    if (Pagato)
                        return "\uF00C ";
                    return "\uF00D ";
                }
                return "";
            }
        }

        public Color PagatoColor
        {
            get
            {
                if (Pagato)
                    return Color.FromHex("#169900");
                return Color.FromHex("#d30504");
            }
        }

        /// <summary>
        /// Builds the label column of the order summary. Its conditions and their order mirror
        /// Summary one line for one line, so keep both in step when editing either. For example,
        /// totale 50, sconto 5 and shipping 3 give "TOTALE: \nSconto 1° Acquisto: \nCosti
        /// Spedizione: ".
        /// </summary>
        public string SummaryTitle
        {
            get
            {
                string text = "";
                if (totale > 0)
                {
                    text = "TOTALE: ";

                    if (prezzo_aggiuntivo_totale > 0)
                    {
                        text += "\nCosti Extra: ";
                    }

                    if (sconto > 0)
                    {
                        text += "\nSconto 1° Acquisto: ";
                    }

                    if (sconto_coupon_netto > 0)
                    {
                        text += "\nSconto Coupon: ";
                    }

                    if (sconto_paybond > 0)
                    {
                        text += "\nPaybond: ";
                    }

                    if (shipping > 0)
                    {
                        text += "\nCosti Spedizione: ";
                    }

                    // When vis_pagamenti is true, pagamenti must not be null or the foreach
                    // throws. Only entries with a positive costo_metodo add a line, labelled with
                    // their metodo.
                    if (vis_pagamenti)
                    {
                        foreach (PrenotazioniPagamenti payment in pagamenti)
                        {
                            if (payment.costo_metodo > 0)
                            {
                                text += "\n" + payment.metodo + ": ";
                            }
                        }
                    }

                    if (buono_spesa > 0)
                    {
                        // The label comes from the string resources under the key "buono_spesa",
                        // not from a literal.
                        text += "\n" + global::Prometheus.Resources.Strings.Get("buono_spesa", null) + ": ";
                    }

                    if (correttivo < 0)
                    {
                        text += "\nSconto: ";
                    }

                    if(totale_dapagare_netto_agg > 0)
                    {
                        text += "\nTOTALE DA PAGARE: ";
                    }
                }

                // The advance lines are added even when totale is not above zero. The separating
                // newline is added only when earlier text exists, so an order with only an advance
                // starts directly with "ANTICIPO".
                if (vis_anticipo)
                {
                    if (!string.IsNullOrWhiteSpace(text))
                        text += "\n";
                    text += "ANTICIPO: \nSALDO: ";
                }

                return text;
            }
        }

        /// <summary>
        /// Builds the amounts column that pairs with SummaryTitle. Its first line shows
        /// totale_dapagare, not totale, even though totale decides whether the block appears.
        /// Discounts carry a "- " prefix and the other amounts are indented with three spaces.
        /// </summary>
        public string Summary
        {
            get
            {
                string text = "";
                if (totale > 0)
                {
                    text = "   " + Prometheus.NumberFormat(totale_dapagare, true);

                    if (vis_prezzo_differito)
                    {
                        text += " (a partire da)";
                    }

                    if (prezzo_aggiuntivo_totale > 0)
                    {
                        text += "\n   " + Prometheus.NumberFormat(prezzo_aggiuntivo_totale, true);
                    }

                    if (sconto > 0)
                    {
                        text += "\n- " + Prometheus.NumberFormat(sconto, true);
                    }

                    if (sconto_coupon_netto > 0)
                    {
                        text += "\n- " + Prometheus.NumberFormat(sconto_coupon_netto, true);
                    }

                    if (sconto_paybond > 0)
                    {
                        text += "\n- " + Prometheus.NumberFormat(sconto_paybond, true);
                    }

                    if (shipping > 0)
                    {
                        text += "\n   " + Prometheus.NumberFormat(shipping, true);
                    }

                    if (vis_pagamenti)
                    {
                        foreach (PrenotazioniPagamenti payment in pagamenti)
                        {
                            if (payment.costo_metodo > 0)
                            {
                                text += "\n   " + Prometheus.NumberFormat(payment.costo_metodo, true);
                            }
                        }
                    }

                    if (buono_spesa > 0)
                    {
                        text += "\n- " + Prometheus.NumberFormat(buono_spesa, true);
                    }

                    if (correttivo < 0)
                    {
                        text += "\n- " + Prometheus.NumberFormat(Math.Abs(correttivo), true);
                    }

                    if (totale_dapagare_netto_agg > 0)
                    {
                        text += "\n   " + Prometheus.NumberFormat(totale_dapagare_netto_agg, true);
                    }
                }

                if (vis_anticipo)
                {
                    if (!string.IsNullOrWhiteSpace(text))
                        text += "\n";

                    // Each of the two lines ends with a newline, so the " (a partire da)" suffix
                    // that follows begins its own line below the saldo amount.
                    text += Prometheus.NumberFormat(anticipo, true) + "\n";
                    text += Prometheus.NumberFormat(saldo, true) + "\n";

                    if (vis_prezzo_differito && saldo > 0)
                    {
                        text += " (a partire da)";
                    }
                }

                return text;
            }
        }

        /// <summary>
        /// Counts the products, returning 0 instead of throwing when prodotti is null.
        /// </summary>
        public int num_prodotti
        {
            get
            {
                if (prodotti != null)
                {
                    return prodotti.Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// Only a count of exactly 1 gives the singular text. Any other count, including 0, uses
        /// the plural word, so 3 gives "3 richieste".
        /// </summary>
        public string ProdottiStr
        {
            get
            {
                if (num_prodotti == 1)
                {
                    return "1 prodotto";
                }
                return num_prodotti.ToString() + " richieste";
            }
        }

        /// <summary>
        /// Returns an empty string when totale is null or not above zero; otherwise the text
        /// follows Pagato, which reads saldato.
        /// </summary>
        public string PayedLblText
        {
            get
            {
                string text = "";
                if (totale > 0)
                {
                    if (Pagato)
                        text = "pagamento completo";
                    else
                        text = "pagamento incompleto";
                }

                return text;
            }
        }

        /// <summary>
        /// Any parse failure, including a null data_richiesta, gives the fixed placeholder text
        /// instead of an exception.
        /// </summary>
        public string ParsedDataRichiesta
        {
            get
            {
                try
                {
                    var parsed = DateTime.Parse(data_richiesta);
                    return parsed.ToString("dd/MM/yyyy HH:mm");
                }
                catch
                {
                    return "Nessuna data...";
                }
            }
        }

        public int accettate { get; set; }
        public string data_richiesta_format { get; set; }
        public int evase { get; set; }
        public int inviate { get; set; }
        public string letto { get; set; }
        public List<PrenotazioniPagamenti> pagamenti { get; set; }
        public int pending { get; set; }
        public int rifiutate { get; set; }
        /// <summary>
        /// Backing flag for Pagato and, through it, for the paid icon, color and label.
        /// </summary>
        public bool saldato { get; set; }
        public double totale_pagamenti_netto { get; set; }
        /// <summary>
        /// When true, SummaryTitle and Summary walk pagamenti to add payment method costs.
        /// </summary>
        public bool vis_pagamenti { get; set; }

        public OpzioneConsegna opzioni_consegna { get; set; }

    }

    /// <summary>
    /// Most getters here depend on one test: whether either accepted_cohost1 or accepted_cohost2
    /// equals "1". Stato, StatoColor and the button and label visibility all branch on it.
    /// </summary>
    public class Candidatura
    {
        public string id { get; set; }
        public string progressivo { get; set; }
        public string id_cliente { get; set; }
        public string id_attivita { get; set; }
        public string stato { get; set; }
        public string accepted_cohost1 { get; set; }
        public string accepted_cohost2 { get; set; }
        public string data { get; set; }
        public string data_servizio { get; set; }
        public string data_servizio_fine { get; set; }
        public string cap { get; set; }
        public string comune { get; set; }
        public string sigla { get; set; }
        public bool switch_cohost { get; set; }
        public string data_switch { get; set; }

        public Page page { get; set; }

        /// <summary>
        /// Null parts concatenate as empty, so a missing progressivo with id_cliente 3 and
        /// id_attivita 12 gives "#-3-12".
        /// </summary>
        public string NCandidatura
        {
            get
            {
                return "#" + progressivo + "-" + id_cliente + "-" + id_attivita;
            }
        }
        public Color CellPrimaryColor
        {
            get
            {
                return Color.FromHex("#0f0f0f");
            }
        }
        /// <summary>
        /// When neither flag is accepted, data must match "yyyy-MM-dd HH:mm:ss" exactly. ParseExact
        /// with a null provider uses the current culture, and a null or differently shaped value
        /// throws out of this getter.
        /// </summary>
        public string Stato
        {
            get
            {
                if(accepted_cohost1 == "1" || accepted_cohost2 == "1")
                {
                    return "ACCETTATA";
                }else
                {
                    var format = "dd/MM/yyyy";
                    DateTime start = DateTime.ParseExact(data, "yyyy-MM-dd HH:mm:ss", null);
                    return "INVIATA IL " + start.ToString(format);
                }
            }
        }
        public Color StatoColor
        {
            get
            {
                if(accepted_cohost1 == "1" || accepted_cohost2 == "1")
                {
                    return Color.FromHex("#5d9e00");
                }else
                {
                    return Color.FromHex("#b5a004");
                }
            }
        }
        /// <summary>
        /// Both dates must be exactly "yyyy-MM-dd". There is no try, so a null or differently
        /// shaped value throws to the binding.
        /// </summary>
        public string ParsedPeriodo
        {
            get
            {
                string format = "dd/MM/yyyy";
                DateTime start = DateTime.ParseExact(data_servizio, "yyyy-MM-dd", null);
                DateTime end = DateTime.ParseExact(data_servizio_fine, "yyyy-MM-dd", null);

                return " dal " + start.ToString(format) + " al " + end.ToString(format);
            }
        }
        /// <summary>
        /// For example, cap "1", comune "A" and sigla "B" give " 1 A (B)", with the leading space
        /// part of the result.
        /// </summary>
        public string ParsedLocalita
        {
            get
            {
                return " " + cap + " " + comune + " (" + sigla + ")";
            }
        }

        /// <summary>
        /// The exact inverse of the accepted test used by Stato.
        /// </summary>
        public bool BtnDeclinaVisibile
        {
            get
            {
                if(accepted_cohost1 == "1" || accepted_cohost2 == "1")
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// For an accepted record exactly one of BtnGestioneVisibile and LblStatoVisible is true,
        /// split by whether stato is "inviata" or "rifiutata". For a record that is not accepted,
        /// both are false.
        /// </summary>
        public bool BtnGestioneVisibile
        {
            get
            {
                if(accepted_cohost1 == "1" || accepted_cohost2 == "1")
                {
                    if(stato != "inviata" && stato != "rifiutata")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool LblSwitchVisible
        {
            get
            {
                if (switch_cohost)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// When switch_cohost is set, data_switch must be "yyyy-MM-dd HH:mm:ss" or ParseExact
        /// throws. When it is not set, the empty string matches LblSwitchVisible being false.
        /// </summary>
        public string LblSwitch
        {
            get
            {
                if (switch_cohost)
                {
                    var format = "dd/MM/yyyy";
                    DateTime start = DateTime.ParseExact(data_switch, "yyyy-MM-dd HH:mm:ss", null);
                    return "Switch Cohost effettuato il " + start.ToString(format);
                }
                else
                    return "";
            }
        }

        public bool LblStatoVisible
        {
            get
            {
                if(accepted_cohost1 == "1" || accepted_cohost2 == "1")
                {
                    if (stato == "inviata" || stato == "rifiutata")
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Any stato other than the two known values gives an empty string. LblStatoVisible is true
        /// only for those two values.
        /// </summary>
        public string LblStato
        {
            get
            {
                if(stato == "inviata")
                {
                    return "Ordine in attesa di accettazione";
                }else if(stato == "rifiutata")
                {
                    return "Ordine rifiutato";
                }
                return "";
            }
        }
    }

    public class OpzioneConsegna
    {
        public string id { get; set; }
        public string festivita { get; set; }
        public int scelta_consegna { get; set; }
        public string gg_settimana { get; set; }
        public List<FasciaOraria> fasce_orarie { get; set; }

        public string gg_ammessi { get; set; }

        public string message { get; set; }

        /// <summary>
        /// Splits on ';' and builds one Festivita per non-blank piece, so "a;;b" yields two entries
        /// built from "a" and "b". Pieces are not trimmed. When nothing is found the getter returns
        /// null rather than an empty list, so callers must check for null.
        /// </summary>
        public List<Festivita> ParsedFestivita
        {
            get
            {
                var festivitaList = new List<Festivita>();
                if (!string.IsNullOrWhiteSpace(festivita))
                {
                    var elements = festivita.Split(';');

                    foreach(var element in elements)
                    {
                        if(!string.IsNullOrWhiteSpace(element))
                        {
                            var festivitaObj = new Festivita(element);
                            festivitaList.Add(festivitaObj);
                        }
                    }
                }

                if(festivitaList.Count == 0)
                    return null;
                return festivitaList;
            }
        }

        /// <summary>
        /// Each piece goes through DateTime.Parse with the current culture, and pieces that fail
        /// are dropped silently. The result is null when no piece parses.
        /// </summary>
        public List<DateTime> ParsedGiorniAmmessi
        {
            get
            {
                var parsedList = new List<DateTime>();
                if (!string.IsNullOrWhiteSpace(gg_ammessi))
                {
                    var elements = gg_ammessi.Split(';');

                    foreach(var element in elements)
                    {
                        if(!string.IsNullOrWhiteSpace(element))
                        {
                            try
                            {
                                DateTime parsed = DateTime.Parse(element);
                                parsedList.Add(parsed);
                            }
                            catch(Exception)
                            {
                            }

                        }
                    }
                }
                if(parsedList.Count == 0)
                    return null;
                return parsedList;
            }
        }

        /// <summary>
        /// Returns the non-blank pieces as untrimmed strings, or null when there are none, like the
        /// other two parsers.
        /// </summary>
        public List<string> ParsedGiorniSettimena
        {
            get
            {
                var parsedList = new List<string>();
                if (!string.IsNullOrWhiteSpace(gg_settimana))
                {
                    var elements = gg_settimana.Split(';');

                    foreach(var element in elements)
                    {
                        if(!string.IsNullOrWhiteSpace(element))
                        {
                            parsedList.Add(element);
                        }
                    }
                }
                if(parsedList.Count == 0)
                    return null;
                return parsedList;
            }
        }
    }

}
