/*
 * Models one account movement and exposes display-ready values for list cells. The raw fields stay
 * strings, and computed properties turn them into localized labels through Strings.Get, into
 * formatted amounts through Prometheus.NumberFormat, and into colors. The causale code drives most
 * choices. It selects the reason text and the label color, and for prize codes it decides whether
 * a pickup is pending (Ritira), which in turn changes the cell color and shows the pickup
 * instructions. Date properties parse with DateTime.Parse and fall back to the no_data text on any
 * failure.
 */
using System;
using Newtonsoft.Json;
using Prometheus.Core.HttpResponses;
using Prometheus.Resources;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    public class Movimento
    {
        /// <summary>
        /// Position in the displayed list; CellBgColor alternates on its parity.
        /// </summary>
        public int index { get; set; }

        public string causale { get; set; }

        public string data { get; set; }

        public string id { get; set; }

        public string id_attivita { get; set; }

        public string id_cliente { get; set; }

        public string id_modified { get; set; }

        public string variazione { get; set; }

        public string variazione_crediti { get; set; }

        public string variazione_testo { get; set; }

        public PremioCatalogo premio { get; set; }

        /// <summary>
        /// Optional nested purchase; SpesaParsed and SpesaVisible both test it for null, so the
        /// label is hidden and empty together.
        /// </summary>
        public Spesa spesa { get; set; }

        public string note { get; set; }

        public string name_modified { get; set; }

        public string azienda_modified { get; set; }

        public string id_transfer { get; set; }

        public string stornato { get; set; }

        public string id_storno { get; set; }

        public string name_storno { get; set; }

        public string data_storno { get; set; }

        public string data_ritiro { get; set; }

        public string gift_code { get; set; }

        public string istruzioni { get; set; }

        /// <summary>
        /// True only for the exact string "0", so a null id_cliente counts as not editable.
        /// CausaleGiftCard uses the same test to choose its not-cashed text.
        /// </summary>
        public bool CanEditCoupon =>
            id_cliente == "0";

        /// <summary>
        /// A coupon is a SCARICO_USER movement whose id_transfer is exactly "0" and whose gift_code
        /// is not blank. CausaleParsed checks this before its plain SCARICO_USER branch.
        /// </summary>
        public bool IsCoupon =>
            causale == "SCARICO_USER" && id_transfer == "0" && !string.IsNullOrWhiteSpace(gift_code);

        /// <summary>
        /// Returns an empty string when name_modified is null, empty or whitespace, so a bound
        /// label shows nothing. Otherwise it returns the localized prefix, a space and the name.
        /// </summary>
        public string InsertByString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(name_modified))
                {
                    return Strings.Get("inserito_da_") + " " + name_modified + "";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same rule as InsertByString; only the resource key differs.
        /// </summary>
        public string ExecutedByString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(name_modified))
                {
                    return Strings.Get("eseguito_da_") + " " + name_modified + "";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Built from name_storno instead of name_modified, and empty when that name is blank.
        /// </summary>
        public string DeletedByString
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(name_storno))
                {
                    return Strings.Get("stornato_da_") + " " + name_storno + "";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool Stornato
        {
            // Any value other than exactly "0", including null or empty, reads as reversed. The
            // setter writes back only "1" or "0".
            get => stornato != "0";
            set => stornato = value ? "1" : "0";
        }

        public Color CellBgColor
        {
            get
            {
                // A pending pickup always gets the lighter shade whatever its index, so such rows
                // drop out of the alternating pattern.
                if (Ritira == true)
                {
                    return Color.FromHex("#EFEFEF");
                }

                // An even index gives #e6e6e6 and an odd one gives #EFEFEF. A negative odd index
                // leaves remainder -1, so it also takes #EFEFEF.
                if (index % 2 == 0)
                    return Color.FromHex("#e6e6e6");
                else
                    return Color.FromHex("#EFEFEF");
            }
        }

        public string DataWithText
        {
            get
            {
                return Strings.Get("data_") + " " + DataParsed;
            }
        }

        public string IstruzioniParsed
        {
            get
            {
                return Strings.Get("istruzioni_ritiro") + " " + istruzioni;
            }
        }

        public bool IstruzioniVisible
        {
            get
            {
                if (Ritira)
                {
                    return true;
                }

                return false;
            }
        }

        public string DataParsed
        {
            get
            {
                try
                {
                     // DateTime.Parse reads the text with the current culture, and a null, empty
                     // or unparseable value throws, so the catch returns the no_data text. In the
                     // output pattern the letters of "alle" are not format specifiers and print
                     // literally, while each '/' becomes the culture's date separator.
                     var dataParsed = DateTime.Parse(data);
                    return dataParsed.ToString("dd/MM/yy alle HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
             }
        }

        public string DataStornoWithText
        {
            get
            {
                return Strings.Get("data_") + " " + DataStornoParsed;
            }
        }

        public string DataStornoParsed
        {
            get
            {
                try
                {
                    // Same parsing and fallback as DataParsed, applied to data_storno.
                    var dataParsed = DateTime.Parse(data_storno);
                    return dataParsed.ToString("dd/MM/yy alle HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        public bool Ritira
        {
            get
            {
                // Only the three prize causali can have a pending pickup.
                if (causale == "PREMIO_TESSERA" || causale == "PREMIO_LOTTERIA" || causale == "PREMIO_WIN")
                {
                    // A pickup is pending when variazione_testo is not empty and data_ritiro holds
                    // the all-zero date-time text. A null variazione_testo passes the != "" test.
                    // A null data_ritiro does not match the zero text, so it counts as collected.
                    if (variazione_testo != "" && data_ritiro == "0000-00-00 00:00:00")
                    {
                        return true;
                    }
                }

                return false;
            }

        }

        public string DataRitiroWithText
        {
            get
            {
                // Uses the same conditions as Ritira. Non-prize causali or an empty
                // variazione_testo give "". The zero date text gives premio_no_ritirato, and any
                // other value goes on to be parsed.
                if(causale == "PREMIO_TESSERA" || causale == "PREMIO_LOTTERIA" || causale == "PREMIO_WIN")
                {
                    if(variazione_testo != "")
                    {
                        if (data_ritiro != "0000-00-00 00:00:00")
                        {
                            return Strings.Get("data_ritiro_") + " " + DataRitiroParsed;
                        }
                        else
                        {
                            return Strings.Get("premio_no_ritirato");
                        }
                    }
                }
                
                return "";
            }
        }

        public string DataRitiroParsed
        {
            get
            {
                try
                {
                    // The zero date text never reaches here from DataRitiroWithText. A null or
                    // malformed data_ritiro throws and yields no_data; for example, a prize with a
                    // null data_ritiro shows the data_ritiro_ label followed by the no_data text.
                    var dataParsed = DateTime.Parse(data_ritiro);
                    return dataParsed.ToString("dd/MM/yy alle HH:mm");
                }
                catch
                {
                    return Strings.Get("no_data");
                }
            }
        }

        public string VariazioneLabel
        {
            get
            {
                return Strings.Get("importo_variazione");

            }
        }

        /// <summary>
        /// For the GARDARO whitelabel with app id 2399 as either the current or the admin app,
        /// credits are shown without the currency flag instead of the amount.
        /// </summary>
        public string VariazioneVal
        {
            get
            {
                if(Configs.Whitelabel == "GARDARO" )
                {
                    if(Configs.CurrentAppId == "2399" || Configs.AdminAppId == "2399")
                    {
                        // This branch reads variazione_crediti, not variazione, and passes false
                        // as NumberFormat's second argument.
                        return Prometheus.NumberFormat(variazione_crediti, false);
                    }
                }

                // This is a plain string comparison, so only the exact text "0.00" falls through,
                // and "0" or "0.0" are still formatted as amounts. For example, "12.50" goes to
                // NumberFormat("12.50", true), while "0.00" returns variazione_testo unchanged,
                // which may be null.
                if (variazione != "0.00")
                {
                    return Prometheus.NumberFormat(variazione, true);
                }

                return variazione_testo;
            }
        }

        public string AziendaParsed
        {
            get
            {
                return azienda_modified;
            }
        }

        public bool AziendaVisible
        {
            get
            {
                // Visible for any non-empty azienda_modified, whitespace included, unlike the
                // whitespace checks used by the name-based strings.
                if (!string.IsNullOrEmpty(azienda_modified))
                {
                    return true;
                }
                return false;
            }
        }

        public string SpesaParsed
        {
            get
            {
                if(spesa != null)
                {
                    // The "Spesa: " prefix is literal text, not a Strings key. The amount comes
                    // from the nested Spesa's own spesa string.
                    return "Spesa: " + Prometheus.NumberFormat(spesa.spesa, true);
                }

                return "";
            }
        }

        public bool SpesaVisible
        {
            get
            {
                if (spesa != null)
                {
                    return true;
                }
                return false;
            }
        }

        public string VariazioneParsed
        {
            get
            {
                // No space is inserted between the label and the formatted amount, unlike the
                // other label builders here.
                return  Strings.Get("importo_variazione") + Prometheus.NumberFormat(variazione, true);
            }
        }

        public string NoteParsed
        {
            get
            {
                // A blank note yields the no_note text rather than an empty string, so the bound
                // label is never empty.
                if(!string.IsNullOrWhiteSpace(note))
                {
                    return Strings.Get("note_") + " " + note;
                }
                return Strings.Get("no_note");
            }
        }

        public string MessageParsed
        {
            get
            {
                // Reads the same note field as NoteParsed, only with the message resource keys.
                if (!string.IsNullOrWhiteSpace(note))
                {
                    return Strings.Get("messaggio_") + " " + note;
                }
                return Strings.Get("no_messaggio");
            }
        }

        public string CausaleParsed
        {
            get
            {
                // Checked first because coupons are also SCARICO_USER movements and would
                // otherwise get the transfer text with a name.
                if (IsCoupon)
                {
                    return Strings.Get("causale_coupon");
                }
                else if (causale == "CARICO")
                {
                    return Strings.Get("causale_accredito_1");
                }
                else if (causale == "SCARICO")
                {
                    return Strings.Get("causale_addebito_1");
                }
                else if (causale == "PREMIO_TESSERA")
                {
                    return Strings.Get("causale_premio_tessera");
                }
                else if (causale == "PREMIO_LOTTERIA")
                {
                    return Strings.Get("causale_premio_lotteria");
                }
                else if (causale == "PREMIO_WIN")
                {
                    return Strings.Get("causale_premio_instant");
                }
                else if (causale == "SCARICO_USER")
                {
                    // The user-facing transfer texts append name_modified. A null name
                    // concatenates as empty, which leaves a trailing space.
                    return Strings.Get("causale_addebito_a") + " " + name_modified;
                }
                else if (causale == "CARICO_USER")
                {
                    return Strings.Get("causale_addebito_da") + " " + name_modified;
                }
                else if (causale == "BUONO_SPESA_INIZIALE")
                {
                    return Strings.Get("causale_accredito_2");
                }
                else if (causale == "CREDITO_INIZIALE")
                {
                    // Returns fixed text instead of a Strings lookup, so this case is not
                    // localized.
                    return "Credito di benvenuto";
                }
                else if (causale == "CASHBACK_AMICO_ORDER")
                {
                    return Strings.Get("causale_accredito_3");
                }
                else if (causale == "CASHBACK_AMICO_REGISTER")
                {
                    return Strings.Get("causale_accredito_4");
                }

                // Any unknown or null causale, or one in different letter case, falls back to the
                // generic causale_ text.
                return Strings.Get("causale_");
            }
        }

        public string CausaleGiftCard
        {
            get
            {

                // Same id_cliente == "0" test as CanEditCoupon, so a gift card that has not been
                // cashed is still editable.
                if (id_cliente == "0")
                {
                    return Strings.Get("gift_card_no_incassata");
                }
                else
                {
                    return Strings.Get("gift_card_incassata_da") + " " + name_modified;
                }
            }
        }

       /// <summary>
       /// Admin view of the same codes. It skips the coupon check, shows fixed keys for
       /// SCARICO_USER and CARICO_USER without a name, and maps the two cashback codes to keys _6
       /// and _7 instead of _3 and _4.
       /// </summary>
       public string CausaleAdmin
        {
            get
            {

                if (causale == "CARICO")
                {
                    return Strings.Get("causale_accredito_1");
                }
                else if (causale == "SCARICO")
                {
                    return Strings.Get("causale_addebito_1");
                }
                else if (causale == "PREMIO_TESSERA")
                {
                    return Strings.Get("causale_premio_tessera");
                }
                else if (causale == "PREMIO_LOTTERIA")
                {
                    return Strings.Get("causale_premio_lotteria");
                }
                else if (causale == "PREMIO_WIN")
                {
                    return Strings.Get("causale_premio_instant");
                }

                else if (causale == "BUONO_SPESA_INIZIALE")
                {
                    return Strings.Get("causale_accredito_2");
                }
                else if (causale == "CREDITO_INIZIALE")
                {
                    return "Credito di benvenuto"; 
                }
                else if (causale == "SCARICO_USER")
                {
                    return Strings.Get("causale_trasferimento");
                }
                else if (causale == "CARICO_USER")
                {
                    return Strings.Get("causale_accredito_5");
                }
                else if (causale == "CASHBACK_AMICO_ORDER")
                {
                    return Strings.Get("causale_accredito_6");
                }
                else if (causale == "CASHBACK_AMICO_REGISTER")
                {
                    return Strings.Get("causale_accredito_7");
                }

                return Strings.Get("causale_");
            }
        }

        public Color LabelColor
        {
            get
            {
                // Only SCARICO and SCARICO_USER turn red (#FC6666). Every other causale, including
                // unknown or null ones, is green (#1BB058).
                if (causale == "SCARICO" || causale == "SCARICO_USER")
                {
                    return Color.FromHex("#FC6666");
                }
                else
                {
                    return Color.FromHex("#1BB058");
                }

            }
        }
    }
}
