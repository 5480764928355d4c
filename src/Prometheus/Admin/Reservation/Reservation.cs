/*
 * Holds one reservation as a plain data object whose fields are mostly strings, numbers and nested
 * lists, with read-only properties that turn those raw values into display text, colors and
 * visibility flags for Xamarin.Forms list cells. The read flag `letto`, the delivery flag
 * `consegna`, and the price gates `show_price` and `totale` each drive several of these
 * properties. SummaryTitle and Summary build a label column and a value column line by line from
 * the same conditions, so they only line up when both are changed together. The nested classes
 * describe product lines, custom fields, options, tracking entries, files, beach-umbrella slots
 * and users. ReservationProduct and ReservationUser also add their own display helpers.
 */
using System;
using System.Collections.Generic;
using Prometheus.Admin.Customers;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Resources;


namespace Prometheus.Admin.Reservation
{
    /// <summary>
    /// Carries the raw reservation values in snake_case fields. The PascalCase properties below are
    /// computed on every read and store nothing.
    /// </summary>
    public class Reservation
    {
        public bool IsLoader { get; set; } = false;
        public string anticipo { get; set; }
        public string anticipo_iva { get; set; }
        public string anticipo_totale { get; set; }
        public string archiviato { get; set; }
        public string categoria { get; set; }
        public List<ReservationField> campi { get; set; }
        public List<MissingField> campi_edit { get; set; }
        public List<ValoreCondizionaleCampo> valori_condizionali_campi_edit { get; set; }
        public List<ReservationOpzioni> opzioni { get; set; }
        public List<ReservationTracking> tracking { get; set; }
        public List<StatiPrenotazione> stati_prenotazione { get; set; }
        public string cognome { get; set; }
        public string costo_pagamento { get; set; }
        public string data_inserimento { get; set; }
        public string data_modifica { get; set; }
        public string data_richiesta { get; set; }
        public string gateway { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string id_cliente { get; set; }
        public string id_pagamento { get; set; }
        public string id_room { get; set; }
        public string iva { get; set; }
        public string last_insert { get; set; }
        public string last_modified { get; set; }
        public int link { get; set; }
        public string metodo { get; set; }
        public string nome { get; set; }
        public string note { get; set; }
        public string notifica { get; set; }
        public int num_prodotti { get; set; }
        public string pagato { get; set; }
        public string pagato_anticipo { get; set; }
        public string prezzo { get; set; }
        public List<ReservationProduct> prodotti { get; set; }
        public string progressivo { get; set; }
        public object room { get; set; }
        public string coupon { get; set; }
        public string paybond { get; set; }
        /// <summary>
        /// Remaining balance. Summary prints it under the advance amount when vis_anticipo is true.
        /// </summary>
        public double saldo { get; set; }
        public double prezzo_aggiuntivo_totale { get; set; }
        /// <summary>
        /// The nullable discount fields compare false against zero when they are null, so a null
        /// value simply drops its line from SummaryTitle and Summary.
        /// </summary>
        public double? sconto_coupon_netto { get; set; }
        public int? sconto_coupon { get; set; }
        public double? sconto_paybond { get; set; }
        public double? sconto { get; set; }
        public double? valore_buono_spesa { get; set; }
        public double? buono_spesa { get; set; }
        public string sconto_note { get; set; }
        public double shipping { get; set; }
        /// <summary>
        /// Summary only shows correction values below zero, printed as a deduction of their
        /// absolute value. Positive values add no line.
        /// </summary>
        public double correttivo { get; set; }
        public string stato { get; set; }
        public string stato_testo { get; set; }
        public string tipologia { get; set; }
        /// <summary>
        /// Nullable total. Every `totale &gt; 0` test is false when it is null, which hides all the
        /// price lines and payment markers that depend on it.
        /// </summary>
        public double? totale { get; set; }
        /// <summary>
        /// The first figure in Summary, shown whenever the total is positive. It is shown even when
        /// it is zero.
        /// </summary>
        public double totale_dapagare { get; set; }
        /// <summary>
        /// Adds the last line of the total block, but only when it is positive.
        /// </summary>
        public double totale_dapagare_netto_agg { get; set; }
        /// <summary>
        /// When true, SummaryTitle and Summary walk `pagamenti`, so that list must be non-null
        /// whenever this flag is set.
        /// </summary>
        public bool vis_pagamenti { get; set; }
        /// <summary>
        /// Adds the advance and balance block to the summary columns. This block is added even when
        /// the total is not positive.
        /// </summary>
        public bool vis_anticipo { get; set; }
        public bool vis_prezzo_differito { get; set; }
        public bool saldato { get; set; }
        public bool edit_tracking { get; set; }
        public string titolo_edit { get; set; }
        public string testo_edit { get; set; }
        public List<PrenotazioniPagamenti> pagamenti { get; set; }
        public ReservationUser last_modify_user { get; set; }
        public ReservationUser insert_by_user { get; set; }
        public Clienti iscritto { get; set; }
        public Clienti inserito_da { get; set; }
        public Clienti iscritto_figlio { get; set; }
        /// <summary>
        /// Colour code without a leading '#'. TitleColor adds the prefix. Compare
        /// background_colore, which CellBackgroundColor1 passes to FromHex as is.
        /// </summary>
        public string background_color { get; set; }
        public string text_color { get; set; }
        public string attivita_nome { get; set; }
        public List<ReservationUser> utenti { get; set; }

        /// <summary>
        /// Read by Ombrellone and OmbrelloneVisible. A null or whitespace value hides the umbrella
        /// label.
        /// </summary>
        public string ombrellone { get; set; }
        /// <summary>
        /// The value 1 switches the date label and the date source to delivery (data_consegna). Any
        /// other value uses the product service dates.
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
        /// <summary>
        /// Separate from background_color. This one reaches FromHex unchanged, with no '#' added
        /// and no fallback.
        /// </summary>
        public string background_colore { get; set; }
        public int cambio_stato { get; set; }
        /// <summary>
        /// Read flag kept as text. Only the exact string "1" counts as read.
        /// </summary>
        public string letto { get; set; }
        /// <summary>
        /// An exact ordinal match against "1". Values such as "true", "01" or null all count as
        /// unread.
        /// </summary>
        public Boolean Letto
        {
            get
            {
                return letto == "1";
            }
        }
        /// <summary>
        /// Read rows get opacity 0 and unread rows get 1. For example, letto = "1" gives 0, which
        /// hides whatever element binds to this.
        /// </summary>
        public double OpacityLetto
        {
            get
            {
                return Letto ? 0 : 1;
            }
        }

        /// <summary>
        /// Gate for all price text. When false, SummaryTitle, Summary, FaPagato and PayedLblText
        /// all return empty strings. PriceVisible, PagatoColor and PagatoLblColor do not check it.
        /// </summary>
        public bool show_price { get; set; }

        public string tipo { get; set; }
        public string motivazione { get; set; }
        public string data_inizio { get; set; }
        public string data_fine { get; set; }


        #region Edit Field Personalized
        public bool can_edit_campi { get; set; }
        public bool can_edit_campi_final { get; set; }
        #endregion

        public int is_agente { get; set; }

        #region Android e iOS

        /// <summary>
        /// Unread rows get a fixed tint and read rows get plain white, so this flips as soon as
        /// `letto` becomes "1".
        /// </summary>
        public Xamarin.Forms.Color CellBackgroundColor
        {
            get
            {
                if (!Letto)
                {
                    return Xamarin.Forms.Color.FromHex("#F8F8FA");
                }
                return Xamarin.Forms.Color.White;
            }
        }

        /// <summary>
        /// Unlike TitleColor, this has no try/catch and no '#' prefix. Whatever FromHex does with
        /// the raw background_colore value is passed straight to the binding.
        /// </summary>
        public Xamarin.Forms.Color CellBackgroundColor1
        {
            get
            {
                return Xamarin.Forms.Color.FromHex(background_colore);
            }
        }

        /// <summary>
        /// Unread rows use a fixed near-black hex code and read rows use Color.Black. The shade
        /// differs slightly between the two states.
        /// </summary>
        public Xamarin.Forms.Color CellPrimaryColor
        {
            get
            {
                if (!Letto)
                {
                    return Xamarin.Forms.Color.FromHex("#0f0f0f");
                }
                return Xamarin.Forms.Color.Black;
            }
        }

        public Xamarin.Forms.Color CellSummaryColor
        {
            get
            {
                return Xamarin.Forms.Color.Black;
            }
        }
        /// <summary>
        /// Turns null or whitespace-only categories into an empty string so that bound labels never
        /// receive null.
        /// </summary>
        public string Categoria
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(categoria))
                {
                    return categoria;
                }
                return "";
            }
        }

        /// <summary>
        /// Uses the same whitespace test as Categoria, so the label is visible exactly when
        /// Categoria is non-empty.
        /// </summary>
        public Boolean CategoriaVisible
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(categoria))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The singular key is used only for exactly one product. Zero and negative counts use the
        /// plural, so 0 gives "0 " followed by the text for the "prodotti" key.
        /// </summary>
        public string ProdottiStr
        {
            get
            {
                if (num_prodotti == 1)
                {
                    return "1 " + Strings.Get("prodotto");
                }
                else
                {
                    return num_prodotti + " " + Strings.Get("prodotti");
                }
            }
        }

        /// <summary>
        /// True only when consegna is exactly 1. It uses the same test that switches
        /// DataServizioLbl and ParsedDataServizio to delivery mode.
        /// </summary>
        public Boolean ConsegnaVisible
        {
            get
            {
                if (consegna == 1)
                {
                    return true;
                }
                return false;
            }
        }

        public string ConsegnaLbl
        {
            get
            {
                return Strings.Get("consegna_domicilio");
            }
        }

        /// <summary>
        /// DateTime.Parse uses the current culture. Null or unparseable text throws, and the
        /// exception is caught and turned into the "no_data" text. Successful values are rendered
        /// as day/month/year with 24-hour time.
        /// </summary>
        public string ParsedInizioBlocco
        {
            get
            {
                try
                {
                    DateTime d = DateTime.Parse(data_inizio);
                    return d.ToString("dd/MM/yyyy HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        /// <summary>
        /// Same parse-or-"no_data" pattern as ParsedInizioBlocco, applied to data_fine.
        /// </summary>
        public string ParsedFineBlocco
        {
            get
            {
                try
                {
                    DateTime d = DateTime.Parse(data_fine);
                    return d.ToString("dd/MM/yyyy HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        /// <summary>
        /// Same pattern again for data_richiesta, so an unparseable request date shows "no_data"
        /// instead of raising an exception in the binding.
        /// </summary>
        public string ParsedDataRichiesta
        {
            get
            {
                try
                {
                    DateTime d = DateTime.Parse(data_richiesta);
                    return d.ToString("dd/MM/yyyy HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        /// <summary>
        /// Hard-wired to false, so any view bound to it stays hidden whatever the reservation data
        /// is.
        /// </summary>
        public Boolean DataServizioVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Chooses the label to match the source ParsedDataServizio uses: the delivery label when
        /// consegna is 1, otherwise the service-date label.
        /// </summary>
        public string DataServizioLbl
        {
            get
            {
                if (consegna == 1)
                {
                    return Strings.Get("data_consegna_");
                }
                return Strings.Get("data_servizio");
            }
        }

        /// <summary>
        /// Falls back to today's date at midnight when parsing fails. Callers must filter out empty
        /// and placeholder values first or they will show today by mistake. ParsedDataServizio does
        /// this.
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
        /// Delivery mode formats data_consegna. The all-zero timestamp is rejected before parsing
        /// because DataConsegna would otherwise quietly return today. In the format string, the
        /// word between the date and the time is copied literally because none of its letters is a
        /// date format specifier. Without delivery, the date comes from the products. Any
        /// exception, including one from a null `prodotti`, is caught and yields null, and the
        /// bound label then shows nothing.
        /// </summary>
        public string ParsedDataServizio
        {
            get
            {
                try
                {
                    if (consegna == 1)
                    {
                        if (!String.IsNullOrWhiteSpace(data_consegna) && data_consegna != "0000-00-00 00:00:00")
                        {
                            string dateString = "";
                            dateString = "dd/MM/yyyy alle HH:mm";
                            return DataConsegna.ToString(dateString);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // With several products, the first one that has a usable service date
                        // wins, and the "e_altre_date" text is appended. The suffix is added even
                        // if that is the only dated product.
                        if (prodotti.Count > 1)
                        {
                            foreach (ReservationProduct prod in prodotti)
                            {

                                // Product dates use the date-only all-zero placeholder, unlike the
                                // delivery timestamp. Only a non-empty `orario` adds the time part
                                // to the format.
                                if (!String.IsNullOrWhiteSpace(prod.data_servizio) && prod.data_servizio != "0000-00-00")
                                {

                                    string dateString = "";
                                    if (!String.IsNullOrWhiteSpace(prod.orario))
                                    {
                                        dateString = "dd/MM/yyyy HH:mm";
                                    }
                                    else
                                    {
                                        dateString = "dd/MM/yyyy";
                                    }

                                    return prod.DataServizio.ToString(dateString) + " " + Strings.Get("e_altre_date");
                                }
                            }
                            // None of the products had a usable service date.
                            return null;
                        }
                        else if (prodotti.Count > 0)
                        {
                            if (!String.IsNullOrWhiteSpace(prodotti[0].data_servizio) && prodotti[0].data_servizio != "0000-00-00")
                            {
                                string dateString = "";
                                if (!String.IsNullOrWhiteSpace(prodotti[0].orario))
                                {
                                    dateString = "dd/MM/yyyy HH:mm";
                                }
                                else
                                {
                                    dateString = "dd/MM/yyyy";
                                }

                                return prodotti[0].DataServizio.ToString(dateString);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // An empty product list has no date to show.
                            return null;
                        }
                    }
                }
                catch
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Builds the order code from three IDs after the localized label. For example, progressivo
        /// "12", id_cliente "5" and id_attivita "3" give the label followed by " #12-5-3". Null
        /// parts become empty, which gives " #--".
        /// </summary>
        public string Title
        {
            get
            {
                return string.Format(Strings.Get("ordine_") + " #{0}-{1}-{2}", progressivo, id_cliente, id_attivita);
            }
        }

        /// <summary>
        /// Prefixes the umbrella value with its localized label, and uses the same whitespace test
        /// as OmbrelloneVisible.
        /// </summary>
        public string Ombrellone
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ombrellone))
                {
                    return String.Format("{0}: {1}", Strings.Get("ombrellone_"), ombrellone);
                }
                return "";
            }
        }

        public Boolean OmbrelloneVisible
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ombrellone))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Fixed escape character followed by a space, placed in front of text in the cell.
        /// FaOrario and FaCarrello follow the same pattern, and FaCarrello also adds two leading
        /// spaces.
        /// </summary>
        public string FaActivity
        {
            get
            {
                return "\uf1ad"+" ";
            }
        }

        public string FaOrario
        {
            get
            {
                return "\uf017"+" ";
            }
        }

        public string FaCarrello
        {
            get
            {
                return "  \uf07a" + " ";
            }
        }

        /// <summary>
        /// Shows a payment marker only when prices are allowed and the total is non-null and
        /// positive. The checks run in priority order: fully settled (saldato), then advance paid
        /// (pagato_anticipo "1"), then unpaid. Each case returns its own character plus a space.
        /// </summary>
        public string FaPagato
        {
            get
            {

                if (show_price && totale!=null)
                {
                    if (totale > 0)
                    {
                        if (Pagato == true)
                        {
                            return "\uf00c" + " ";
                        }
                        else if (PagatoAnticipo == true)
                        {
                            return "\uf06a" + " ";
                        }
                        else
                        {
                            return "\uf00d" + " ";
                        }
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Same priority order as FaPagato, with one fixed colour per state. It is not gated by
        /// show_price or totale, so it returns a colour even when FaPagato is empty.
        /// </summary>
        public Xamarin.Forms.Color PagatoColor
        {
            get
            {
                if (Pagato)
                {
                    return Xamarin.Forms.Color.FromHex("#169900");
                }
                else
                {
                    if (PagatoAnticipo)
                    {
                        return Xamarin.Forms.Color.FromHex("#eec000");
                    }
                    else
                    {
                        return Xamarin.Forms.Color.FromHex("#d30504");
                    }
                }


            }
        }

        /// <summary>
        /// Builds the label column that pairs line by line with Summary. Each condition and its
        /// order must match Summary exactly, or labels will sit next to the wrong amounts. For
        /// example, with show_price true, totale 100, sconto 10 and nothing else set, this gives
        /// the total label, a newline, then the first-purchase-discount label. Summary gives the
        /// indented total to pay, a newline, then "- " and the formatted 10.
        /// </summary>
        public string SummaryTitle
        {
            get
            {
                string dapagare = "";
                if (show_price)
                {
                    if (totale > 0)
                    {
                        dapagare = Strings.Get("totale_") + " ";
                        if (prezzo_aggiuntivo_totale > 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("costi_extra_") + " ";
                        }
                        if (sconto > 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("sconto_1_acquisto_") + " ";
                        }
                        if (sconto_coupon_netto > 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("sconto_coupon_") + " ";
                        }
                        if (sconto_paybond > 0)
                        {
                            dapagare = dapagare + "\n" + "Paybond ";
                        }
                        if (shipping > 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("spedizione_") + " ";
                        }


                        // One label per payment whose method cost is positive, using the method
                        // name itself. Summary adds the matching cost lines in the same order.
                        if (vis_pagamenti)
                        {
                            foreach (PrenotazioniPagamenti pag in pagamenti)
                            {
                                if (pag.costo_metodo > 0)
                                {
                                    dapagare = dapagare + "\n" + pag.metodo + ": ";
                                }
                            }
                        }
                        if (buono_spesa > 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("buono_spesa_") + " ";
                        }
                        // A correction is listed only when it is negative, which mirrors the
                        // deduction line in Summary.
                        if (correttivo < 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("sconto_") + " ";
                        }
                        if (totale_dapagare_netto_agg > 0)
                        {
                            dapagare = dapagare + "\n" + Strings.Get("totale_da_pagare_") + " ";

                        }
                    }

                    // Adds a newline separator only when earlier lines exist, so a reservation
                    // with only an advance does not start with a blank line. The advance and
                    // balance labels then take two lines.
                    if(vis_anticipo)
                    {
                        if (!string.IsNullOrWhiteSpace(dapagare))
                        {
                            dapagare += "\n";
                        }

                        dapagare = dapagare + Strings.Get("anticipo_") + ": \n" + Strings.Get("saldo_") + ": ";
                    }
                }

                return dapagare;

            }
        }

        /// <summary>
        /// Builds the value column for SummaryTitle. Additive amounts are indented with three
        /// spaces and deductions start with "- ", so the signs line up under the labels. The number
        /// formatting is delegated to Prometheus.NumberFormat, which receives doubles, nullable
        /// doubles and, for the advance, a string.
        /// </summary>
        public string Summary
        {
            get
            {
                string dapagare = "";
                if (show_price)
                {
                    if (totale > 0)
                    {
                        // The first line uses totale_dapagare, not totale. The positive totale
                        // only decides whether the block appears at all.
                        dapagare = "   " + Prometheus.NumberFormat(totale_dapagare);
                        if (vis_prezzo_differito == true)
                        {
                            // When the price is deferred, a literal phrase is appended to the same
                            // line. It adds no line, so the alignment with SummaryTitle is kept.
                            dapagare = dapagare + " (a partire da)";
                        }

                        if (prezzo_aggiuntivo_totale > 0)
                        {
                            dapagare = dapagare + "\n   " + Prometheus.NumberFormat(prezzo_aggiuntivo_totale);

                        }
                        if (sconto > 0)
                        {
                            dapagare = dapagare + "\n- " + Prometheus.NumberFormat(sconto);
                        }
                        if (sconto_coupon_netto > 0)
                        {
                            dapagare = dapagare + "\n- " + Prometheus.NumberFormat(sconto_coupon_netto);
                        }
                        if (sconto_paybond > 0)
                        {
                            dapagare = dapagare + "\n- " + Prometheus.NumberFormat(sconto_paybond);
                        }
                        if (shipping > 0)
                        {
                            dapagare = dapagare + "\n   " + Prometheus.NumberFormat(shipping);
                        }

                        if (vis_pagamenti)
                        {
                            foreach (PrenotazioniPagamenti pag in pagamenti)
                            {
                                if (pag.costo_metodo > 0)
                                {
                                    dapagare = dapagare + "\n   " + Prometheus.NumberFormat(pag.costo_metodo);
                                }
                            }
                        }
                        if (buono_spesa > 0)
                        {
                            dapagare = dapagare + "\n- " + Prometheus.NumberFormat(buono_spesa);
                        }

                        if (correttivo < 0)
                        {
                            // The negative correction is printed as its absolute value after "- ".
                            // For example, correttivo -5 becomes "- " followed by the formatted 5.
                            dapagare = dapagare + "\n- " + Prometheus.NumberFormat(Math.Abs(correttivo));
                        }
                        if (totale_dapagare_netto_agg > 0)
                        {
                            dapagare = dapagare + "\n   " + Prometheus.NumberFormat(totale_dapagare_netto_agg) + "";

                        }
                    }

                    // Mirrors the advance block in SummaryTitle. Each of the two amounts ends with
                    // a newline, and the "start_from" text is added after the balance only when
                    // the price is deferred and the balance is positive.
                    if (vis_anticipo == true)
                    {
                        if (!string.IsNullOrWhiteSpace(dapagare))
                        {
                            dapagare += "\n";
                        }

                        dapagare = dapagare + Prometheus.NumberFormat(anticipo) + "\n";
                        dapagare = dapagare + Prometheus.NumberFormat(saldo) + "\n";
                        if (vis_prezzo_differito == true && saldo > 0)
                        {
                            dapagare = dapagare + Strings.Get("start_from") + " ";
                        }
                    }
                }
                return dapagare;

            }
        }
        /// <summary>
        /// Adds the '#' that background_color lacks. Any exception thrown while building the colour
        /// is caught, and the title falls back to black.
        /// </summary>
        public Xamarin.Forms.Color TitleColor
        {
            get
            {
                try
                {
                    return Xamarin.Forms.Color.FromHex("#" + background_color);
                }
                catch
                {
                    return Xamarin.Forms.Color.Black;
                }
            }
        }
        /// <summary>
        /// Same prefix-and-fallback pattern for text_color, with white as the fallback.
        /// </summary>
        public Xamarin.Forms.Color TitleTextColor
        {
            get
            {
                try
                {
                    return Xamarin.Forms.Color.FromHex("#" + text_color);
                }
                catch
                {
                    return Xamarin.Forms.Color.White;
                }
            }
        }
        /// <summary>
        /// A child subscriber takes precedence over the main subscriber, and each uses differently
        /// named name fields. The format puts the surname first, so nome "N" and cognome "C" render
        /// as "C N". A null subscriber throws on member access, and that exception is caught and
        /// returns an empty string.
        /// </summary>
        public string ClienteNome
        {
            get
            {
                try
                {
                    if (iscritto_figlio != null)
                    {
                        return String.Format("{1} {0}", iscritto_figlio.nome, iscritto_figlio.cognome);
                    }
                    return String.Format("{1} {0}", iscritto.nome_utente, iscritto.cognome_utente);
                }
                catch
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Surname-first name of the person who entered the reservation. A null inserito_da ends in
        /// the catch and returns an empty string.
        /// </summary>
        public string InseritoDa
        {
            get
            {
                try
                {
                    return String.Format("{1} {0}", inserito_da.nome_utente, inserito_da.cognome_utente);
                }
                catch
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Ordinal string comparison. The label shows when last_insert differs from the customer
        /// ID, and when both are null it stays hidden.
        /// </summary>
        public Boolean InseritoDaVisible
        {
            get
            {
                if (id_cliente != last_insert)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reflects only the saldato boolean. The string field `pagato` is not consulted here.
        /// </summary>
        public Boolean Pagato
        {
            get
            {
                return saldato;
            }
        }

        /// <summary>
        /// Exact match against "1", like Letto. Any other text counts as no advance paid.
        /// </summary>
        public Boolean PagatoAnticipo
        {
            get
            {
                return pagato_anticipo == "1";
            }
        }
        /// <summary>
        /// Only two states, settled or not, with no advance state, unlike FaPagato. It uses the
        /// same show_price and positive-total gate, so it is empty whenever FaPagato is empty.
        /// </summary>
        public string PayedLblText
        {
            get
            {

                if (show_price && totale!=null)
                {
                    if (totale > 0)
                    {

                        if (saldato == true)
                        {
                            return Strings.Get("pagamento_si");
                        }
                        else
                        {
                            return Strings.Get("pagamento_no");
                        }
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Colour for PayedLblText with the same two states. It is not gated, so a colour is
        /// returned even when the label text is empty.
        /// </summary>
        public Xamarin.Forms.Color PagatoLblColor
        {
            get
            {
                if (saldato == true)
                {
                    return Xamarin.Forms.Color.FromHex("#169900");
                }
                else
                {
                    return Xamarin.Forms.Color.FromHex("#d30504");
                }
            }
        }

        /// <summary>
        /// Only the exact text "0.00" counts as a zero advance. Values such as "0" or "0,00" still
        /// make the price visible. A null totale fails its comparison. show_price is not checked
        /// here.
        /// </summary>
        public Boolean PriceVisible
        {
            get
            {
                if ((!string.IsNullOrWhiteSpace(anticipo) && anticipo != "0.00") || (totale > 0))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts with one newline, and each product line then begins with another, so the list
        /// opens with a blank line. The service date here is parsed with no try/catch, so it needs
        /// parseable text beyond the empty and all-zero checks. A table entry ends with a newline,
        /// which leaves a blank line before the next product. A null or empty list gives the
        /// "no_product" text.
        /// </summary>
        public string ProdList
        {
            get
            {
                string proddesc = "";
                if (prodotti != null && prodotti.Count > 0)
                {
                    proddesc += "\n";
                    foreach (ReservationProduct prod in prodotti)
                    {
                        proddesc += "\n - n." + prod.qta + " " + prod.nome;

                        if (!String.IsNullOrWhiteSpace(prod.data_servizio) && prod.data_servizio != "0000-00-00")
                        {
                            proddesc += " in data " + DateTime.Parse(prod.data_servizio).ToString("dd/MM/yyyy HH:mm");
                        }
                        if (!String.IsNullOrWhiteSpace(prod.tavolo))
                        {
                            proddesc += "\t" + Strings.Get("tavolo_") + " " + prod.tavolo + "\n";
                        }
                    }
                }
                else
                {
                    proddesc = Strings.Get("no_product");
                }
                return proddesc;
            }
        }
        #endregion
    }

    /// <summary>
    /// One custom field attached to a reservation, with its answer in `risposta` and the accepted
    /// values listed in `valori_ammissibili`.
    /// </summary>
    public class ReservationField
    {
        public string campo { get; set; }
        public string campo_logico { get; set; }
        public string campo_ro { get; set; }
        public string campo_ru { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string obbligatorio { get; set; }
        public string oggetto { get; set; }
        public string risposta { get; set; }
        public string tipo { get; set; }
        public string tipo_ricerca { get; set; }
        public List<string> valori_ammissibili { get; set; }



        public IList<global::Prometheus.Core.Entities.ElencoFiles> files { get; set; }  
    }

    public class ReservationOpzioni
    {
        public bool has_colore { get; set; }
        public string id { get; set; }
        public string obbligatorio { get; set; }
        public string opzione { get; set; }
        public string selezione { get; set; }
        public string valore { get; set; }
        public double prezzo { get; set; }
        public double prezzo_siva { get; set; }
        public List<OpzioniValori> valori { get; set; }
        public string verifica_disponibilita { get; set; }
    }

    public class ReservationTracking
    {
        public string id { get; set; }
        public UtenteTracking utente { get; set; }
        public string testo { get; set; }
        public string data { get; set; }
        public string solo_operatori { get; set; }

        public IList<global::Prometheus.Core.Entities.ElencoFiles> allegati { get; set; }
    }

    public class UtenteTracking
    {
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
    }


    /// <summary>
    /// One product line of a reservation. Reservation reads data_servizio, orario, qta, nome and
    /// tavolo from it to build ParsedDataServizio and ProdList.
    /// </summary>
    public class ReservationProduct
    {
        public string anticipo { get; set; }
        public string anticipo_iva { get; set; }
        public string anticipo_totale { get; set; }
        public int assegna { get; set; }
        public int cambio_stato { get; set; }
        public int assegna_stanze { get; set; }
        public string background { get; set; }
        public List<MissingFieldFetched> campi_personalizzati { get; set; }
        public List<ReservationOpzioni> opzioni { get; set; }
        public List<MissingField> campi { get; set; }      
        public List<MissingField> campi_visualizza { get; set; }
        public List<StatiPrenotazione> stati_prenotazione { get; set; }
        public Negozio sede { get; set; }
        public string codice { get; set; }
        public int? controllo_stato { get; set; }
        public string coupon { get; set; }
        public string paybond { get; set; }
        public string data_scadenza { get; set; }
        public string data_servizio { get; set; }
        public string data_servizio_fine { get; set; }

        /// <summary>
        /// Falls back to today's date at midnight when data_servizio is null or unparseable.
        /// ParsedDataServizio filters out empty and all-zero values before calling this, so the
        /// fallback only appears for other unparseable text.
        /// </summary>
        public DateTime DataServizio
        {
            get
            {
                try
                {
                    return DateTime.Parse(data_servizio);
                }
                catch(Exception)
                {
                    return DateTime.Today;
                }
            }
        }
        /// <summary>
        /// Only its presence matters to ParsedDataServizio: a non-empty value adds the hour and
        /// minute to the displayed service date.
        /// </summary>
        public string orario { get; set; }
        public string orario_fine { get; set; }
        public object gruppo { get; set; }
        public string id { get; set; }
        public string id_fascia { get; set; }
        public string id_gruppo { get; set; }
        public string id_operatore { get; set; }
        public string id_prenotazione { get; set; }
        public string id_prodotto { get; set; }
        public string id_room { get; set; }
        public string id_tavolo { get; set; }
        public string id_tipo { get; set; }
        public string id_variante { get; set; }
        public int? index { get; set; }
        public string indice { get; set; }
        public string is_room { get; set; }
        public string iva { get; set; }
        public string nome { get; set; }
        public string ombrellone_name { get; set; }
        public int is_ombrellone { get; set; }
        public ProdottoVariante variante { get; set; }
        public ReservationUser operatore { get; set; }
        public List<ReservationUser> operatori { get; set; }
        public List<ReservationUser> operatori_select { get; set; }
        public ReservationOmbrellone ombrellone { get; set; }
        public List<ReservationOmbrellone> ombrelloni_select { get; set; }
        public string qta { get; set; }
        public string reminder { get; set; }
        public double saldo { get; set; }
        public string stato { get; set; }
        public string stato_testo { get; set; }
        public string tavolo { get; set; }
        public string totale { get; set; }
        public bool has_closing_fields { get; set; }
        public List<Image> images { get; set; }
        public string id_iva { get; set; }
        public IvaTesto iva_testo { get; set; } 
        public double? sconto { get; set; }
        public double? prezzo { get; set; }
        public double? prezzo_sconto { get; set; }
        public string prezzo_differito { get; set; }
        public string invite { get; set; }
        public List<ReservationUser> invitati { get; set; }
        public string id_prenotazione_prodotto { get; set; }
        public bool omaggio { get; set; }
        public string dicitura_quantita { get; set; }
        public string codice_prenotazione { get; set; }
        public string qta_prenotazione { get; set; }
        public List<ReservationFiles> reservation_files { get; set; }
        
        }


    public class ReservationFiles
    {
        public string filename { get; set; }
        public string path { get; set; }
    }
    

    /// <summary>
    /// One umbrella choice. It is selected when its `id` equals `id_ombrellone` under ordinal
    /// string comparison, and two nulls also count as equal.
    /// </summary>
    public class ReservationOmbrellone
    {
        public string id { get; set; }
        public string id_ombrellone { get; set; }
        public string ombrellone { get; set; }
        public bool is_selected
        {
            get
            {
                if (id_ombrellone == id)
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// A user entry used for the operator lists, the last modifier and the inserter of a
    /// reservation. Selection is decided by matching id_operatore against id.
    /// </summary>
    public class ReservationUser
    {
        public string admin { get; set; }
        public string app_valid { get; set; }
        public string bannato { get; set; }
        public string can_create_demo { get; set; }
        public string cognome { get; set; }
        public string cognome_utente { get; set; }
        public string colore { get; set; }
        public string da_votare { get; set; }
        public string data_associazione { get; set; }
        public string data_avviso_votazione { get; set; }
        public string data_iscrizione { get; set; }
        public string data_loc { get; set; }
        public string data_scadenza { get; set; }
        public string data_scadenza_certificato { get; set; }
        public string email { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string id_cliente { get; set; }
        public string id_ext { get; set; }
        public string id_genitore { get; set; }
        public string iscritto { get; set; }
        public string last_login { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }
        public string nome { get; set; }
        public string nome_utente { get; set; }
        public string non_mostrare { get; set; }
        public string password { get; set; }
        public string site_valid { get; set; }
        public string token { get; set; }
        public string user { get; set; }
        public string visibilita { get; set; }
        public object voto { get; set; }
        public string id_prenotazione_prodotto { get; set; }

        public string id_operatore { get; set; }

        /// <summary>
        /// Ordinal equality of two strings. When both are null the entry counts as selected, which
        /// also makes FaImage show its marker.
        /// </summary>
        public bool is_selected
        {
            get
            {
                if (id_operatore==id)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The marker character when selected, otherwise an empty string, so unselected rows show
        /// no marker.
        /// </summary>
        public string FaImage
        {
            get
            {
                if (!is_selected)
                {
                    return "";
                }
                return "\uf00c";
            }
        }

        /// <summary>
        /// The joined name always contains the separating space. When both parts are null or empty,
        /// the result is " ", which the whitespace test rejects, and the row shows the "no_name"
        /// text instead.
        /// </summary>
        public string CellTitle
        {
            get
            {
                try
                {
                    string ut = nome_utente + " " + cognome_utente;
                    if (!String.IsNullOrWhiteSpace(ut))
                    {
                        return ut;
                    }else
                    {
                        return Strings.Get("no_name");
                    }
                    
                }
                catch
                {
                    return Strings.Get("no_name");
                }
            }
        }
    }
}
