/*
 * Defines User and the small classes it holds: feature permissions, attendance times, an
 * instant-win result, check-in records, property listings and a friendship status. Computed
 * properties build what a view shows: a profile image that falls back to the avatar path, a
 * picture list, a quoted short presentation and a display name that falls back to email. Equality
 * for User and FriendshipStatus compares hash codes built from chosen fields, so only those fields
 * decide whether two instances are equal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prometheus.Core.Entities
{
    public class User
    {
        /// <summary>
        /// Not part of GetHashCode, so it never affects equality.
        /// </summary>
        public bool IsLoader { get; set; }
        public string id { get; set; }
        public string codice_id { get; set; }
        public int? vetrina_abilitata { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string nome_utente { get; set; }
        public string cognome_utente { get; set; }
        public string email { get; set; }
        public string telefono { get; set; }
        public string provincia { get; set; }
        public string sesso { get; set; }
        public string data_nascita { get; set; }
        public string data_registrazione { get; set; }
        public string data_associazione { get; set; }
        public string avatar { get; set; }
        public bool carica_certificato { get; set; }
        public string customer_code { get; set; }
        public string codice_amico { get; set; }
        public string from_codice_amico { get; set; }
        public string from_codice_agente { get; set; }
        public Image profile_picture { get; set; }
        public string community { get; set; }
        public string presentazione_iscritto { get; set; }
        public string nome_community { get; set; }
        public bool is_agente { get; set; }
        public bool invita_agente { get; set; }
        public string codice_agente { get; set; }
        public bool is_admin { get; set; }
        public string admin_activity { get; set; }
        public Autorizzazioni autorizzazioni { get; set; }
        public bool vis_calendar_admin { get; set; }
        public bool vis_carrello_admin { get; set; }
        public bool personal_app { get; set; }
        public bool community_avvisa { get; set; }
        public int id_vetrina { get; set; }
        public int id_agente { get; set; }
        public CheckinRoom checkin_room { get; set; }
        public CheckinOmbrellone checkin_ombrellone { get; set; }
        public InstantWin instant_win { get; set; }
        public bool can_live { get; set; }
        public bool enabled_chiamate { get; set; }
        public bool disponibile_chiamate { get; set; }
        public bool invita_primary { get; set; }
        public bool invita_double { get; set; }
        public string testo_invita_primary { get; set; }
        public string testo_invita_double { get; set; }
        public string param_invita_double { get; set; }
        public List<Immobile> immobili { get; set; }
        public Presenza presenza { get; set; }
        public string cellulare { get; set; }
		public double perc_crediti { get; set; }
        public string azienda { get; set; }
        public string gestione_presenza { get; set; }
        /// <summary>
        /// With no profile_picture, a new Image is built on every read, with every path field set
        /// to avatar and ToShow set to true; a null avatar gives an Image whose paths are all null.
        /// </summary>
        public Image DynamicProfilePicture
        {
            get
            {
                if (profile_picture != null)
                {
                    return profile_picture;
                }
                var ret = new Image();
                ret.AbsolutePath = avatar;
                ret.BigPreview = avatar;
                ret.FullImagePath = avatar;
                ret.MiniPreview = avatar;
                ret.Preview = avatar;
                ret.RelativePath = avatar;
                ret.ToShow = true;
                return ret;
            }
        }
        public List<Image> community_photos { get; set; }
        /// <summary>
        /// Builds a new list on each read: DynamicProfilePicture first, then any community_photos
        /// in order, so it always has 1 + community_photos.Count items.
        /// </summary>
        public List<Image> UserPictures
        {
            get
            {
                var pictures = new List<Image>();
                pictures.Add(DynamicProfilePicture);
                if (community_photos != null && community_photos.Count > 0)
                {
                    pictures.AddRange(community_photos);
                }
                return pictures;
            }
        }
        /// <summary>
        /// Null or whitespace gives null. Text of 50 characters or more is cut to its first 50 and
        /// gets "..." before the closing quote; shorter text is wrapped in quotes unchanged, so a
        /// 60-character value becomes 50 characters plus "...".
        /// </summary>
        public string PresentazioneShort
        {
            get
            {
                if (string.IsNullOrWhiteSpace(presentazione_iscritto))
                {
                    return null;
                }
                if (presentazione_iscritto != null)
                {
                    if (presentazione_iscritto.Length >= 50)
                    {
                        return "\"" + presentazione_iscritto.Substring(0, 50) + "...\"";
                    }
                }
                return "\"" + presentazione_iscritto + "\"";
            }
        }
        /// <summary>
        /// Excluded from JSON and only mirrors nome; NomeCompleto uses nome_utente instead.
        /// </summary>
        [JsonIgnore]
        public string Nome => nome;
        [JsonIgnore]
        public string Cognome => cognome;
        /// <summary>
        /// The interpolation always puts a space between the two parts, so with both null it yields
        /// " ", which counts as whitespace and falls back to email. With only nome_utente set to
        /// "X", the result is "X " with a trailing space.
        /// </summary>
        public string NomeCompleto
        {
            get
            {
                var NomeCompleto = $"{nome_utente} {cognome_utente}";
                if (string.IsNullOrWhiteSpace(NomeCompleto))
                {
                    NomeCompleto = email;
                }
                return NomeCompleto;
            }
        }
        /// <summary>
        /// True only when community is exactly "1".
        /// </summary>
        public bool Community
        {
            get
            {
                return community == "1";
            }
        }
        public FriendshipStatus friendship_status { get; set; }
        public List<Activity> admin_activities { get; set; }
        /// <summary>
        /// Two users are equal exactly when their GetHashCode values match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj is User other
                ? GetHashCode() == other.GetHashCode()
                : false;
        }
        /// <summary>
        /// Combines 25 fields; nome, cognome, telefono-free fields such as cellulare, azienda,
        /// immobili, presenza and the check-in objects are left out, so users that differ only
        /// there compare equal. friendship_status contributes through its own hash below.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(id);
            hash.Add(nome_utente);
            hash.Add(cognome_utente);
            hash.Add(email);
            hash.Add(telefono);
            hash.Add(provincia);
            hash.Add(sesso);
            hash.Add(data_nascita);
            hash.Add(data_registrazione);
            hash.Add(avatar);
            hash.Add(customer_code);
            hash.Add(codice_amico);
            hash.Add(from_codice_amico);
            hash.Add(from_codice_agente);
            hash.Add(profile_picture);
            hash.Add(community);
            hash.Add(presentazione_iscritto);
            hash.Add(nome_community);
            hash.Add(is_agente);
            hash.Add(codice_agente);
            hash.Add(is_admin);
            hash.Add(vis_calendar_admin);
            hash.Add(vis_carrello_admin);
            hash.Add(friendship_status);
            hash.Add(personal_app);
            return hash.ToHashCode();
        }
        /// <summary>
        /// Six independent flags; nothing in User reads them.
        /// </summary>
        public class Autorizzazioni
        {
            public bool elenco_prenotazioni { get; set; }
            public bool chat_clienti { get; set; }
            public bool lista_clienti { get; set; }
            public bool contatti_ricevuti { get; set; }
            public bool chat_interna { get; set; }
            public bool lista_utenti { get; set; }
        }
        /// <summary>
        /// Times are kept as strings, while ore_tot and ore_break are decimals; nothing here
        /// derives one from the other.
        /// </summary>
        public class Presenza
        {
            public string data { get; set; }
            public string inizio_am { get; set; }
            public string fine_am { get; set; }
            public string inizio_pm { get; set; }
            public string fine_pm { get; set; }
            public decimal ore_tot { get; set; }
            public decimal ore_break { get; set; }
            public bool open_presenza_am { get; set; }
            public bool close_presenza_am { get; set; }
            public bool open_presenza_pm { get; set; }
            public bool close_presenza_pm { get; set; }
            public string alert_presenza_str { get; set; }
        }
        public class InstantWin
        {
            public bool win_play { get; set; }
            public int win_premio { get; set; }
            public string win_premio_testo { get; set; }
            public string id_instant_win { get; set; }
            public string win_titolo { get; set; }
        }
        /// <summary>
        /// Holds the check-in fields as received, with success stored as an int.
        /// </summary>
        public class CheckinRoom
        {
            public string room { get; set; }
            public string id { get; set; }
            public string data_in { get; set; }
            public string id_sede { get; set; }
            public string location { get; set; }
            public string messaggio { get; set; }
            public int success { get; set; }
        }
        /// <summary>
        /// Same shape as CheckinRoom, with ombrellone in place of room.
        /// </summary>
        public class CheckinOmbrellone
        {
            public string ombrellone { get; set; }
            public string id { get; set; }
            public string data_in { get; set; }
            public string id_sede { get; set; }
            public string location { get; set; }
            public string messaggio { get; set; }
            public int success { get; set; }
        }
    }
    /// <summary>
    /// Every field is a string, including n_camere and n_bagni, and the two link groups are
    /// numbered 1 and 2 rather than held in a list.
    /// </summary>
    public class Immobile
    {
        public string id { get; set; }
        public string indirizzo { get; set; }
        public string id_comune { get; set; }
        public string id_provincia { get; set; }
        public string id_cap { get; set; }
        public string n_camere { get; set; }
        public string n_bagni { get; set; }
        public string attivo { get; set; }
        public string sigla { get; set; }
        public string comune { get; set; }
        public string cap { get; set; }
        public string link_1 { get; set; }
        public string link_sito_1 { get; set; }
        public string link_tipo_1 { get; set; }
        public string link_2 { get; set; }
        public string link_sito_2 { get; set; }
        public string link_tipo_2 { get; set; }
    }
    public class FriendshipStatus
    {
        public string status { get; set; }
        public string status_date { get; set; }
        public string status_message { get; set; }
        /// <summary>
        /// Equal exactly when the hashes of status, status_date and status_message match;
        /// User.GetHashCode depends on this hash too.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj is FriendshipStatus other
                ? GetHashCode() == other.GetHashCode()
                : false;
        }
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(status);
            hash.Add(status_date);
            hash.Add(status_message);
            return hash.ToHashCode();
        }
    }
}
