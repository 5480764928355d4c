/*
 * Data classes for an IscrittoCorso record, its Certificato, its Corsi lines and its
 * MovimentoBadge entries, with computed properties that turn raw string fields into display text
 * and colours. Most fields are stored as received; derived properties parse them on demand and
 * fall back to text from Strings.Get when a value is blank or will not parse. Every list setter on
 * IscrittoCorso writes each item's position into its index, and MovimentoBadge uses that index to
 * alternate row backgrounds. Equality for IscrittoCorso depends on a hash of five fields only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Prometheus.Core.Entities;
using Prometheus.Resources;
using Xamarin.Forms;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Holds four raw strings; nothing here parses or checks them.
    /// </summary>
    public class Certificato
    {
        public string approvato { get; set; }
        public string filename { get; set; }
        public string path { get; set; }
        public string real_path { get; set; }
    }

    /// <summary>
    /// Every field is a string, including prices, quantities, totals and dates, so any arithmetic
    /// or date comparison needs parsing first.
    /// </summary>
    public class Corsi
    {
        public string corso { get; set; }
        public string data_scadenza { get; set; }
        public string data_servizio { get; set; }
        public string data_servizio_fine { get; set; }
        public string id { get; set; }
        public string id_operatore { get; set; }
        public string id_prenotazione { get; set; }
        public string id_prodotto { get; set; }
        public string id_room { get; set; }
        public string id_variante { get; set; }
        public string indice { get; set; }
        public string iva { get; set; }
        public string prezzo { get; set; }
        public string qta { get; set; }
        public string reminder { get; set; }
        public string stato { get; set; }
        public string totale { get; set; }
    }

    /// <summary>
    /// Combines plain data fields with computed text helpers; the list properties below renumber
    /// their items whenever a new list is assigned.
    /// </summary>
    public class IscrittoCorso
    {
        public string app_valid { get; set; }
        public string bannato { get; set; }
        public string can_create_demo { get; set; }
        public Certificato certificato { get; set; }
        public List<Corsi> corsi { get; set; }
        public string da_votare { get; set; }
        public string data_associazione { get; set; }
        public string data_avviso_votazione { get; set; }
        public string data_consegna_certificato { get; set; }
        public string data_iscrizione { get; set; }
        public string data_scadenza { get; set; }
        public string data_scadenza_certificato { get; set; }
        public string id_attivita { get; set; }
        public string id_ext { get; set; }
        public string id_genitore { get; set; }
        public string id_iscritto { get; set; }
        /// <summary>
        /// Unlike Corsi.indice, this index is an int.
        /// </summary>
        public int indice { get; set; }
        public string iscritto { get; set; }
        public string non_mostrare { get; set; }
        public string site_valid { get; set; }
        public string stato_iscrizione { get; set; }
        public bool carica_certificato { get; set; }
        public User utente { get; set; }
        public object voto { get; set; }
        public bool gestione_credito { get; set; }
        public bool gestione_crediti { get; set; }
        public string card_number { get; set; }
        public string saldoTotaleBadge { get; set; }
        public string valore_credito { get; set; }
        public double perc_crediti { get; set; }
        public string crediti { get; set; }
        public string premio_pending { get; set; }
        public int is_agente { get; set; }
        public string community { get; set; }
        /// <summary>
        /// True only when community is exactly "1"; null, "0" or any other text gives false.
        /// </summary>
        public bool Community
        {
            get
            {
                return community == "1";
            }
        }
        /// <summary>
        /// Parses valore_credito after turning commas into dots, so "12,50" and "12.50" both give
        /// 12.5. Null, blank or unparseable text ends in the catch and yields 0; "1.234,56" becomes
        /// "1.234.56", which does not parse, so it also yields 0.
        /// </summary>
        public double ActualCredit
        {
            get
            {
                try
                {
                    return Double.Parse(valore_credito.Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Backing store for movimenti_badge; declared as an auto-property but only read and
        /// written through the public property.
        /// </summary>
        private List<MovimentoBadge> _movimenti_badge { get; set; }
        /// <summary>
        /// The setter mutates the items of the list it receives, writing 0, 1, 2… into each index
        /// before storing the same list; a null list is stored without error.
        /// </summary>
        public List<MovimentoBadge> movimenti_badge
        {
            get
            {
                return _movimenti_badge;
            }
            set
            {
                // Skipping null here lets callers clear the list by assigning null.
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _movimenti_badge = value;
            }
        }

        /// <summary>
        /// Same pattern as movimenti_badge: each list assigned through the public setter has its
        /// items renumbered by position.
        /// </summary>
        private List<Movimento> _movimenti { get; set; }
        public List<Movimento> movimenti
        {
            get
            {
                return _movimenti;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _movimenti = value;
            }
        }
        private List<Movimento> _movimenti_crediti { get; set; }
        public List<Movimento> movimenti_crediti
        {
            get
            {
                return _movimenti_crediti;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _movimenti_crediti = value;
            }
        }
        private List<Movimento> _premi { get; set; }
        public List<Movimento> premi
        {
            get
            {
                return _premi;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _premi = value;
            }
        }
        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public bool has_tessera_punti { get; set; }
        public TesseraFidelity tessera_fidelity { get; set; }

        public TesseraFidelity tessera_fidelity_activity { get; set; }
        private List<TesseraMovimento> _tessera_fidelity_movimenti { get; set; }
        public List<TesseraMovimento> tessera_fidelity_movimenti
        {
            get
            {
                return _tessera_fidelity_movimenti;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _tessera_fidelity_movimenti = value;
            }
        }
        private List<Movimento> _gift_cards { get; set; }
        public List<Movimento> gift_cards
        {
            get
            {
                return _gift_cards;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _gift_cards = value;
            }
        }
        public List<CashbackLivello> cashback_livelli { get; set; }
        public List<User> cashback_iscritti { get; set; }
        /// <summary>
        /// Returns null when there is no card, no premi, or no premio whose threshold is reached.
        /// Every premio is checked in list order and each match overwrites prize, so the last
        /// qualifying entry wins: with 120 points and thresholds 50 then 100, the text comes from
        /// the 100 entry.
        /// </summary>
        public string GetPrizeText()
        {
            string prize = null;
            if (tessera_fidelity != null && tessera_fidelity.premi != null && tessera_fidelity.premi.Count > 0)
            {
                foreach (var premio in tessera_fidelity.premi)
                {
                    // A negative parsed value on either side disqualifies the premio, so points
                    // and threshold must both be at least 0.
                    if (premio.SogliaParsed >= 0 && tessera_fidelity.PuntiParsed >= 0 && tessera_fidelity.PuntiParsed >= premio.SogliaParsed)
                    {
                        // Exact string comparison: only the text "0.00" selects the premio_testo
                        // variant; "0" or "0,00" still goes down the amount branch.
                        if (premio.premio != "0.00")
                        {
                            prize = Strings.Get("u_win_buono", null) + " " + Prometheus.NumberFormat(premio.premio);
                        }
                        else
                        {
                            prize = Strings.Get("u_win", null) + " " + premio.premio_testo;
                        }
                    }
                }
            }
            return prize;
        }
        /// <summary>
        /// Returns null when there is no card or its punti is null, empty or whitespace; otherwise
        /// the label and the raw punti text separated by one space.
        /// </summary>
        public string GetPuntiText()
        {
            string puntiString = null;
            if (tessera_fidelity != null && !string.IsNullOrWhiteSpace(tessera_fidelity.punti))
            {
                puntiString = Strings.Get("pti_tessera_", null) + " " + tessera_fidelity.punti;
            }
            return puntiString;
        }
        /// <summary>
        /// Two records are equal exactly when their GetHashCode values match, so records that
        /// differ only in fields outside the hash compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj is IscrittoCorso other
                ? GetHashCode() == other.GetHashCode()
                : false;
        }
        /// <summary>
        /// Only app_valid, the two TesseraFidelity objects, valore_credito and community feed the
        /// hash; changing corsi, movimenti or any other field leaves it unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(app_valid, tessera_fidelity, tessera_fidelity_activity, valore_credito, community);
        }
    }

    /// <summary>
    /// One row of badge movements, with properties shaped for direct display.
    /// </summary>
    public class MovimentoBadge
    {
        /// <summary>
        /// Set by IscrittoCorso.movimenti_badge from the item's list position; stays 0 if the list
        /// is built any other way.
        /// </summary>
        public int index { get; set; }
        public string data_movimento { get; set; }
        public string descrizione { get; set; }
        public string importo { get; set; }
        /// <summary>
        /// Alternates by index parity: 0, 2, 4… get #e6e6e6 and 1, 3, 5… get #EFEFEF.
        /// </summary>
        public Color CellBgColor
        {
            get
            {
                if (index % 2 == 0)
                {
                    return Color.FromHex("#e6e6e6");
                }
                else
                {
                    return Color.FromHex("#EFEFEF");
                }
            }
        }
        public string DataWithText
        {
            get
            {
                return Strings.Get("data_", null) + " " + DataParsed;
            }
        }
        /// <summary>
        /// DateTime.TryParse uses the current culture, so the same data_movimento text can parse on
        /// one device and fall back to the no_data text on another.
        /// </summary>
        public string DataParsed
        {
            get
            {
                if (DateTime.TryParse(data_movimento, out var dateValue))
                {
                    // The letters in "alle" are not .NET date specifiers, so they are copied
                    // literally between the date and the time.
                    return dateValue.ToString("dd/MM/yy alle HH:mm");
                }
                else
                {
                    return Strings.Get("no_data", null);
                }
            }
        }
        public string VariazioneLabel
        {
            get
            {
                return Strings.Get("importo_variazione", null);
            }
        }
        /// <summary>
        /// One specific Whitelabel and CurrentAppId pair calls NumberFormat with false; every other
        /// configuration uses the one-argument overload.
        /// </summary>
        public string VariazioneVal
        {
            get
            {
                if (Configs.Whitelabel == "GARDARO" && Configs.CurrentAppId == "2399")
                {
                    return Prometheus.NumberFormat(importo, false);
                }
                else
                {
                    return Prometheus.NumberFormat(importo);
                }
            }
        }
        /// <summary>
        /// Unlike DataWithText, no space is inserted between the label and the formatted amount.
        /// </summary>
        public string VariazioneParsed
        {
            get
            {
                return Strings.Get("importo_variazione", null) + Prometheus.NumberFormat(importo);
            }
        }
        /// <summary>
        /// Blank or whitespace descrizione selects the no_note text instead of an empty note.
        /// </summary>
        public string NoteParsed
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(descrizione))
                {
                    return Strings.Get("note_", null) + " " + descrizione;
                }
                else
                {
                    return Strings.Get("no_note", null);
                }
            }
        }
        /// <summary>
        /// Same rule as NoteParsed, with different label keys.
        /// </summary>
        public string MessageParsed
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(descrizione))
                {
                    return Strings.Get("messaggio_", null) + " " + descrizione;
                }
                else
                {
                    return Strings.Get("no_messaggio", null);
                }
            }
        }
        /// <summary>
        /// Fixed colour, independent of the sign or value of importo.
        /// </summary>
        public Color LabelColor
        {
            get
            {
                return Color.FromHex("#1BB058");
            }
        }
    }
}
