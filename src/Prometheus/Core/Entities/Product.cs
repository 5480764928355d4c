/*
 * Maps a catalogue product from JSON onto typed properties through Newtonsoft JsonProperty names.
 * It adds getters that parse the raw string fields into numbers and flags, most of them falling
 * back to 0 or false when parsing fails. Equals compares products by a small subset of fields, and
 * ProductListHomePageElement relies on it when comparing product lists. ToProdottoPrenotazione
 * copies catalogue fields into a ProdottiPrenotazione booking line. The file also holds the
 * variant type, with its semicolon-separated schedule lists, and the nested price, stock,
 * time-slot and option types that variants carry.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using Valsaria.Resources;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Most JSON values arrive as strings, including flags and prices, and are parsed only on
    /// demand by the computed getters further down.
    /// </summary>
    public class Product : IElement, IEntity, IPinObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("id_attivita")]
        public string ActivityId { get; set; }

        [JsonProperty("nome")]
        public string Name { get; set; }

        [JsonProperty("quanti")]
        public string Quanti { get; set; }

        [JsonProperty("descrizione")]
        public string Description { get; set; }

        [JsonProperty("scegli_operatore")]
        public string ScegliOperatore { get; set; }

        [JsonProperty("scegli_ombrellone")]
        public string ScegliOmbrellone { get; set; }

        [JsonProperty("skip_cart")]
        public string skip_cart { get; set; }

        [JsonProperty("tipo")]
        public string ObjectType { get; set; }

        [JsonProperty("id_tipo")]
        public string TypeId { get; set; }

        /// <summary>
        /// This flag and the date, time and availability flags below stay raw strings;
        /// ToProdottoPrenotazione copies them unchanged into the same-named fields of
        /// ProdottiPrenotazione.
        /// </summary>
        [JsonProperty("prenotabile")]
        public string IsBookable { get; set; }

        [JsonProperty("data_ora_inizio")]
        public string HasStartingDateTime { get; set; }

        [JsonProperty("data_ora_fine")]
        public string HasEndingDateTime { get; set; }

        [JsonProperty("orario")]
        public string HasTime { get; set; }

        [JsonProperty("verifica_disponibilita")]
        public string CheckAvailability { get; set; }

        /// <summary>
        /// Equals compares this list element by element in order. ToProdottoPrenotazione hands the
        /// same list instance to the booking line, so later changes to the list show in both
        /// objects.
        /// </summary>
        [JsonProperty("images")]
        public IList<Image> Images { get; set; }

        [JsonProperty("media")]
        public IList<Media> Media { get; set; }

        [JsonProperty("doc")]
        public IList<Document> Document { get; set; }

        [JsonProperty("in_evidenza")]
        public string Highlighted { get; set; }

        [JsonProperty("promozione")]
        public string Promotion { get; set; }


        /// <summary>
        /// Read from nome_sottocategoria and included in the equality check in Equals.
        /// </summary>
        [JsonProperty("nome_sottocategoria")]
        public string ParentCategoryName { get; set; }

        [JsonProperty("quantita")]
        public string Quantita { get; set; }

        [JsonProperty("inizio")]
        public string Inizio { get; set; }

        [JsonProperty("durata")]
        public string Durata { get; set; }

        [JsonProperty("scadenza")]
        public string Scadenza { get; set; }

        [JsonProperty("bottone_ordina")]
        public string bottone_ordina { get; set; }

        [JsonProperty("testo_ordina")]
        public string TestoOrdina { get; set; }

        /// <summary>
        /// Typed as bool, unlike the string flags around it, so it needs no parsing getter.
        /// </summary>
        [JsonProperty("login_required")]
        public bool LoginRequired { get; set; }

        [JsonProperty("layout")]        
        public string Layout { get; set; }


        [JsonProperty("sedi")]
        public List<Negozio> Sedi { get; set; }

        [JsonProperty("campi")]
        public List<MissingField> Fields { get; set; }

        /// <summary>
        /// Filled from the varianti array; each entry is a ProdottoVariante, defined below.
        /// </summary>
        [JsonProperty("varianti")]
        public List<ProdottoVariante> Variables { get; set; }

        [JsonProperty("iva")]
        public Iva IvaProd { get; set; }

        /// <summary>
        /// Price is the listed prezzo. ToProdottoPrenotazione copies RealPrice, read from
        /// prezzo_applicato, as the booking line's prezzo instead of this value.
        /// </summary>
        [JsonProperty("prezzo")]
        public string Price { get; set; }

        [JsonProperty("prezzo_applicato")]        
        public string RealPrice { get; set; }

        [JsonProperty("dicitura_prezzo")]
        public string PriceLabel { get; set; }

        /// <summary>
        /// Raw promotion flag, read by IsInPromotion.
        /// </summary>
        [JsonProperty("in_promozione")]
        public string IsInPromotionStr { get; set; }
    
        [JsonProperty("metodi_pagamento")]
        public IList<PaymentMethod> PayMethods { get; set; }

        [JsonProperty("gateway")]
        public string Gateway { get; set; }

        /// <summary>
        /// LatString and LngString keep the raw text, which Lat and Lng parse, while Equals
        /// compares the raw strings. So "45.1" and "45.10" make two products unequal even though
        /// Lat returns 45.1 for both.
        /// </summary>
        [JsonProperty("lat")]
        public string LatString { get; set; }

        [JsonProperty("lng")]
        public string LngString { get; set; }

        [JsonProperty("indirizzo_completo")]
        public string CompleteAddress { get; set; }

        [JsonProperty("dicitura_quantita")]
        public string QuantityLabel { get; set; }

        /// <summary>
        /// Read by PrepatationMinutes, which parses it as an int.
        /// </summary>
        [JsonProperty("tempo_preparazione")]
        public string PreparationTime { get; set; }

        /// <summary>
        /// Typed as double, unlike Price and RealPrice, so no parsing getter covers it.
        /// </summary>
        [JsonProperty("anticipo")]
        public double Anticipo { get; set; }

        [JsonProperty("scegli_variante")]
        public string ScegliVariante { get; set; }

        [JsonProperty("data_evento")]
        public string DataEvento { get; set; }

        [JsonProperty("orario_evento")]
        public string OrarioEvento { get; set; }

        [JsonProperty("id_fascia_evento")]
        public string IdFasciaEvento { get; set; }


        /// <summary>
        /// Each entry is itself a Product, so a product can nest a list of products.
        /// </summary>
        [JsonProperty("box_prodotti")]
        public List<Product> ProdottiBox { get; set;}


        [JsonProperty("quatarel")]
        public string Quatarel { get; set; }

        public double Lat
        {
            get
            {
                // Parses with the invariant culture so a dot is the decimal separator whatever the
                // device locale; "45.5" gives 45.5. Null, or text that does not parse, gives 0,
                // which callers cannot tell apart from a real 0 coordinate.
                try
                {
                    return Double.Parse(LatString, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public double Lng
        {
            get
            {
                // Same rules as Lat, applied to LngString.
                try
                {
                    return Double.Parse(LngString, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Compares Id, Name, ParentCategoryName, LatString, LngString and Images, ignoring every
        /// other field, including prices and variants. A non-Product object gives false. Two
        /// products are equal only when all five strings match under ordinal string equality and
        /// the image lists match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Product))
            {
                return false;
            }
            // Each check can only clear toReturn, so the result is the AND of all checks; the
            // method does not stop at the first mismatch.
            bool toReturn = true;
            var other = (Product)obj;

            if(Id != other.Id)
            {
                toReturn = false;
            }

            if (Name != other.Name)
            {
                toReturn = false;
            }

            if (ParentCategoryName != other.ParentCategoryName)
            {
                toReturn = false;
            }

            if (LatString != other.LatString)
            {
                toReturn = false;
            }

            if (LngString != other.LngString)
            {
                toReturn = false;
            }

            // Both lists null counts as a match, while one null and one set list (even an empty
            // one) is a mismatch. Two set lists match only with equal counts and pairwise equal
            // images in the same order, using each image's Equals.
            if(Images != null && other.Images != null)
            {
                if(Images.Count != other.Images.Count)
                {
                    toReturn = false;
                } else
                {
                    for (int i = 0; i < Images.Count; i++)
                    {
                        if (!Images[i].Equals(other.Images[i]))
                        {
                            toReturn = false;
                        }
                    }
                }
            }else if(Images != null || other.Images != null)
            {
                toReturn = false;
            }

            return toReturn;
        }

        public bool IsInPromotion
        {
            get
            {
                try
                {
                    // Parses the string as an int and treats any non-zero value as true: "1" or
                    // "2" gives true and "0" gives false. Null or non-numeric text falls into the
                    // catch and gives false.
                    return Convert.ToBoolean(Int32.Parse(IsInPromotionStr));
                }catch(Exception ex)
                {
                    return false;
                }
            }
        }

        public double DurataDouble
        {
            get
            {
                // Parses Durata with the current culture and no fallback, so a null or non-numeric
                // Durata throws out of the getter, unlike Lat, Lng and IsInPromotion.
                return double.Parse(Durata);
            }
        }

        public int PrepatationMinutes
        {
            get
            {
                try
                {
                    // Parses with int.Parse under the current culture: "15" gives 15, while null,
                    // empty text or a decimal such as "15.5" gives 0 through the catch.
                    return int.Parse(PreparationTime);
                }catch
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Builds a booking line from the catalogue fields without setting stato or qta. The new
        /// line therefore shows the default Pending status, the clessBig.png icon and a visible
        /// quantity, and DeleteButtonVisible and ModifyButtonVisible are false because stato is
        /// null.
        /// </summary>
        public ProdottiPrenotazione ToProdottoPrenotazione()
        {
            return new ProdottiPrenotazione
            {
                id = Id,
                id_attivita = ActivityId,
                nome = Name,
                descrizione = Description,
                id_tipo = TypeId,
                prenotabile = IsBookable,
                data_ora_inizio = HasStartingDateTime,
                data_ora_fine = HasEndingDateTime,
                orario = HasTime,
                verifica_disponibilita = CheckAvailability,
                images = Images,
                in_evidenza = Highlighted,
                promozione = Promotion,
                quantita = Quantita,
                inizio = Inizio,
                durata = Durata,
                scadenza = Scadenza,
                testo_ordina = TestoOrdina,
                isModifying = false,
                prezzo = RealPrice

            };
        }
    }

    /// <summary>
    /// One purchasable variant of a product, with its own pricing, stock, schedule and option data.
    /// The fields ending in _follow and the per-language fields stay raw strings; only festivita,
    /// gg_ammessi and gg_settimana have parsing getters.
    /// </summary>
    public class ProdottoVariante
    {
        /// <summary>
        /// Starts true on every new instance and stays true unless something sets it.
        /// </summary>
        public bool has_coupon { get; set; } = true;
        public string codice { get; set; }
        public string descrizione { get; set; }
        public string dicitura_prezzo { get; set; }
        public string id { get; set; }
        public string id_prodotto { get; set; }
        public string in_promozione { get; set; }
        public string nome { get; set; }
        public string prezzo { get; set; }
        public string prezzo_applicato { get; set; }
        public string promozione { get; set; }
        public string scadenza_promozione { get; set; }
        public List<MissingField> campi { get; set; }
        public List<ValoreCondizionaleCampo> valori_condizionali_campi { get; set; }
        public string message_gift { get; set; }
        public string aggiorna_carico_giacenza { get; set; }
        public string aggiorna_giacenza_follow { get; set; }
        public string aggiorna_scarico_giacenza { get; set; }
        public string assegna_follow { get; set; }
        public string cancellato { get; set; }
        public string data_ora_fine { get; set; }
        public string data_ora_inizio { get; set; }
        public string data_ora_inizio_close { get; set; }
        public string dicitura_prezzo_al { get; set; }
        public string dicitura_prezzo_de { get; set; }
        public string dicitura_prezzo_en { get; set; }
        public string dicitura_prezzo_es { get; set; }
        public string dicitura_prezzo_follow { get; set; }
        public string dicitura_prezzo_fr { get; set; }
        public string dicitura_prezzo_it { get; set; }
        public string dicitura_prezzo_ro { get; set; }
        public string dicitura_prezzo_ru { get; set; }
        public string fasce_follow { get; set; }
        public string festivita_follow { get; set; }
        public string gg_ammessi { get; set; }
        public string gg_ammessi_follow { get; set; }
        public string gg_settimana { get; set; }
        public string gg_settimana_follow { get; set; }
        public string giacenza { get; set; }
        public string giacenza_follow { get; set; }
        public string id_ext { get; set; }
        public string id_gruppo { get; set; }
        public string id_operatore { get; set; }
        public string nome_al { get; set; }
        public string nome_de { get; set; }
        public string nome_en { get; set; }
        public string nome_es { get; set; }
        public string nome_fr { get; set; }
        public string nome_it { get; set; }
        public string nome_ro { get; set; }
        public string nome_ru { get; set; }
        public string opzioni_data_follow { get; set; }
        public string orario { get; set; }
        public string ordine { get; set; }
        public string prenotazioni_campi_follow { get; set; }
        public string prezzo_promo { get; set; }
        public string prezzo_um { get; set; }
        public string prezzo_um_follow { get; set; }
        public string prodotti_giacenza_prezzi { get; set; }
        public string prodotti_giacenza_prezzi_follow { get; set; }
        public string prodotti_quantita_prezzi { get; set; }
        public string prodotti_quantita_prezzi_follow { get; set; }
        public string prodotti_utenti_follow { get; set; }
        public string promozione_al { get; set; }
        public string promozione_de { get; set; }
        public string promozione_en { get; set; }
        public string promozione_es { get; set; }
        public string promozione_fr { get; set; }
        public string promozione_it { get; set; }
        public string promozione_ro { get; set; }
        public string promozione_ru { get; set; }
        public string quantita { get; set; }
        public string quantita_follow { get; set; }
        public string titolo { get; set; }
        public string titolo_it { get; set; }
        public string variante_default { get; set; }
        public string verifica_disponibilita { get; set; }
        public string verifica_disponibilita_follow { get; set; }
        public string prezzo_differito { get; set; }
        /// <summary>
        /// These four amounts are plain doubles, so an unset value reads as 0 rather than null,
        /// unlike the nullable amounts of PrezzoReale.
        /// </summary>
        public double valore_buono_spesa { get; set; }
        public double valore_crediti { get; set; }
        public double sconto { get; set; }
        public double perc_crediti { get; set; }
        public List<FasciaOraria> fasce_orarie { get; set; }
        public string festivita { get; set; }
        public List<Opzioni> opzioni { get; set; }
        public PrezzoReale prezzo_reale { get; set; }
        public GiacenzaReale giacenza_reale { get; set; }

        public string dicitura_prezzo_ci { get; set; }
        public string dicitura_prezzo_cm { get; set; }
        public string nome_ci { get; set; }
        public string nome_cm { get; set; }
        public string prenotazioni_campi_final_follow { get; set; }
        public string promozione_ci { get; set; }

        public string dicitura_quantita { get; set; }

        public string dicitura_disponibilita { get; set; }

        /// <summary>
        /// richiedi_codice and consegna are ints, not the string flags used elsewhere in this
        /// class.
        /// </summary>
        public int richiedi_codice { get; set; }
        public int consegna { get; set; }

        public List<Festivita> ParsedFestivita
        {
            get
            {
                // Splits festivita on ';', skips blank pieces and builds one Festivita per
                // remaining piece, so a value with two non-blank pieces and an empty one between
                // them yields two entries. When nothing remains the getter returns null rather
                // than an empty list, and each read builds a fresh list.
                List<Festivita> lista = new List<Festivita>();
                if (!string.IsNullOrWhiteSpace(festivita))
                {
                    var splitted = festivita.Split(';');
                    foreach (var s in splitted)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                        {

                            Festivita f = new Festivita(s);
                            lista.Add(f);
                        }
                    }
                }
                if (lista.Count == 0)
                {
                    return null;
                }
                return lista;
            }
        }


        public List<DateTime> ParsedGiorniAmmessi
        {
            get
            {
                // Parses each non-blank piece of gg_ammessi with DateTime.Parse under the current
                // culture. Pieces that fail to parse are dropped silently, so only readable dates
                // remain, and null is returned when none do.
                List<DateTime> lista = new List<DateTime>();
                if (!string.IsNullOrWhiteSpace(gg_ammessi))
                {
                    var splitted = gg_ammessi.Split(';');
                    foreach (var s in splitted)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            try
                            {
                                DateTime d = DateTime.Parse(s);
                                lista.Add(d);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
                if (lista.Count == 0)
                {
                    return null;
                }
                return lista;
            }
        }


        public List<string> ParsedGiorniSettimena
        {
            get
            {
                // Keeps the pieces as raw strings without trimming, since IsNullOrWhiteSpace only
                // drops blank pieces: "1; 2" gives "1" and " 2" with its leading space. Returns
                // null when no piece remains.
                List<string> lista = new List<string>();
                if (!string.IsNullOrWhiteSpace(gg_settimana))
                {
                    var splitted = gg_settimana.Split(';');
                    foreach (var s in splitted)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            lista.Add(s);
                        }
                    }
                }
                if (lista.Count == 0)
                {
                    return null;
                }
                return lista;
            }
        }

        public string maggiore_eta { get; set; }
    }

    /// <summary>
    /// A time slot whose dalle and alle bounds stay unparsed strings.
    /// </summary>
    public class FasciaOraria
    {
        public string alle { get; set; }
        public string dalle { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Every amount is a nullable double, so a value the source leaves out stays null instead of
    /// reading as 0.
    /// </summary>
    public class PrezzoReale
    {
        public double? anticipo { get; set; }
        public double? anticipo_iva { get; set; }
        public double? anticipo_siva { get; set; }
        public double? iva { get; set; }
        public string tipo { get; set; }
        public double? totale { get; set; }
        public double? totale_siva { get; set; }
        public double? shipping { get; set; }
        public double? unitario { get; set; }
        public double? unitario_sconto { get; set; }
        public double? sconto { get; set; }
        public double? anticipo_sconto { get; set; }
        public double? anticipo_iva_sconto { get; set; }
        public double? anticipo_siva_sconto { get; set; }
        public double? iva_sconto { get; set; }
        public double? totale_sconto { get; set; }
        public double? totale_siva_sconto { get; set; }

        public string dicitura_sconto { get; set; }
    }

    /// <summary>
    /// giacenza is nullable, so a missing stock figure stays distinct from a stock of 0.
    /// </summary>
    public class GiacenzaReale
    {
        public bool check { get; set; }
        public string error { get; set; }
        public int? giacenza { get; set; }

    }

    /// <summary>
    /// One selectable value of an option; prezzo stays a string and is read numerically through
    /// Prezzo.
    /// </summary>
    public class OpzioniValori
    {
        public string colore { get; set; }
        public string id { get; set; }
        public string id_root { get; set; }
        public string prezzo { get; set; }

        public string importo_zero { get; set; }
        public string valore { get; set; }
        public string calcolo { get; set; }
        public bool ammissibile { get; set; }

        /// <summary>
        /// Invariant-culture parse; null or non-numeric prezzo counts as 0 so option prices can be
        /// summed without guarding.
        /// </summary>
        public double Prezzo
        {
            get
            {
                try
                {
                    return double.Parse(prezzo, CultureInfo.InvariantCulture);
                }catch
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Here prezzo and prezzo_siva are doubles, unlike the string prezzo of each value in valori.
    /// </summary>
    public class Opzioni
    {
        public bool has_colore { get; set; }
        public string id { get; set; }
        public string obbligatorio { get; set; }
        public string opzione { get; set; }
        public string selezione { get; set; }
        public string valore { get; set; }
        public string valore_id { get; set; }
        public double prezzo { get; set; }
        public double prezzo_siva { get; set; }
        public List<OpzioniValori> valori { get; set; }
        public string verifica_disponibilita { get; set; }
        public string campo_logico { get; set; }
    }
}
