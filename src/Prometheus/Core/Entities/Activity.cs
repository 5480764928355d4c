/*
 * Models the activity record read from JSON and the smaller records nested in it: venues with
 * opening hours, a check-in, company data and selectable categories. Newtonsoft.Json maps keys
 * onto Activity's properties through JsonProperty attributes, while the nested classes rely on
 * their property names matching the keys. Several flags arrive as strings, and read-only
 * properties such as IsChatEnabled, HasCommunity and GetStoreUrl turn them into booleans or a URL.
 * Activity, Sede and Checkin override Equals field by field, and Activity's comparison calls into
 * the other two. ActivityCategoryAppeal adapts a category to a switch-style list cell that raises
 * change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Prometheus.Core.HttpResponses;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Represents an Activity.
    /// </summary>
    public class Activity : IEntity
    {
		/// <summary>
		/// Read from the id key; Equals compares it with the other strings by value,
		/// case-sensitively.
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }

		/// <summary>
		/// Read from the indice key; Equals does not compare it, so two activities differing only
		/// here compare equal.
		/// </summary>
		[JsonProperty("indice")]
		public string Index { get; set; }

        /// <summary>
        /// The name.
        /// </summary>
		[JsonProperty("nome")]
		public string Name { get; set; }

        /// <summary>
        /// The slogan.
        /// </summary>
		[JsonProperty("slogan")]
        public string Slogan { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
		[JsonProperty("descrizione")]
        public string Description { get; set; }

		[JsonProperty("simple_description")]
		public string SimpleDescription { get; set; }

		[JsonProperty("dicitura_catalogo")]
        public string CatalogueLabel { get; set; }

		[JsonProperty("tipo_cliente")]
        public string ActivityKind { get; set; }

        [JsonProperty("htaccess")]
        public string Htaccess { get; set; }

		[JsonProperty("www")]
        public string ActivityDomain { get; set; }

		[JsonProperty("demo_code")]
        public string DemoCode { get; set; }

		[JsonProperty("cliente")]
        public string Cliente { get; set; }

		/// <summary>
		/// Equals compares all four product counts.
		/// </summary>
		[JsonProperty("prodotti")]
        public Int32 NumberOfProducts { get; set; }

		/// <summary>
		/// Starts true, and Json.NET builds the object before filling it, so when the selected key
		/// is absent the value stays true rather than false.
		/// </summary>
		[JsonProperty("selected")]
		public bool Selected { get; set; } = true;


        [JsonProperty("prodotti_in_promozione")]
        public Int32 NumberOfProductsProm { get; set; }


        [JsonProperty("prodotti_in_evidenza")]
        public Int32 NumberOfProductsEvid { get; set; }


        [JsonProperty("prodotti_in_scadenza")]
        public Int32 NumberOfProductsExpiring { get; set; }

		/// <summary>
		/// Images, Gallery, Sedi and ActivityCategories are null when their keys are absent; Equals
		/// compares a list only when both sides have one.
		/// </summary>
		[JsonProperty("images")]
		public IList<Image> Images { get; set; }


		[JsonProperty("galleria")]
        public IList<Image> Gallery { get; set; }

		[JsonProperty("sedi")]
		public IList<Sede> Sedi { get; set; }

        /// <summary>
        /// Null when the checkin key is absent; Equals treats null on exactly one side as a
        /// mismatch.
        /// </summary>
        [JsonProperty("checkin")]
        public Checkin CurrentCheckin { get; set; }

        [JsonProperty("chat_abilitata")]
        public string ChatEnabled { get; set; }

        /// <summary>
        /// True only when ChatEnabled is exactly "1"; "0", "true", null or any other text gives
        /// false.
        /// </summary>
        public bool IsChatEnabled
        {
            get
            {
                if (ChatEnabled == "1")
                {
                    return true;
                }

                return false;
            }
        }

        [JsonProperty("preferito")]
        public bool Favourite { get; set; }

        [JsonProperty("activity_categories")]
        public List<ActivityCategory> ActivityCategories { get; set; }

        [JsonProperty("modalita_catalogo")]
        public string CatMode { get; set; }


        [JsonProperty("urlscheme")]
        public string UrlScheme { get; set; }

        /// <summary>
        /// Filled from the attivita_dati_societa object using DatiSocieta's property names as keys.
        /// </summary>
        [JsonProperty("attivita_dati_societa")]
        public DatiSocieta ActivityData { get; set; }

        [JsonProperty("ios_itunes_store_id")]
        public string IosStoreId { get; set; }

        [JsonProperty("android_package_name")]
        public string AndroidPkgName { get; set; }

        [JsonProperty("activity_disclaimer")]
        public string ActivityDisclaimer { get; set; }

        [JsonProperty("disclaimer_registrazione")]
        public string DisclaimerRegistrazione { get; set; }

        [JsonProperty("html_activity_disclaimer")]
        public string HtmlActivityDisclaimer { get; set; }

        [JsonProperty("html_disclaimer_registrazione")]
        public string HtmlDisclaimerRegistrazione { get; set; }

        /// <summary>
        /// How to get to the app store url.
        /// </summary>
        /// <value>The get store URL.</value>
        public string GetStoreUrl
        {
            // Picks a store link from the running platform and the matching id, checking iOS first
            // and then Android.
            get
            {
                // The platform string is compared case-sensitively, and a null, empty or
                // whitespace-only store id falls through to the next check.
                if (Device.RuntimePlatform == "iOS" && !String.IsNullOrWhiteSpace(IosStoreId))
                {
                    return "itms-apps://itunes.apple.com/app/id" + IosStoreId;
                }

                // An Android device with a package name gets the Play Store details link, with the
                // package name appended as the id parameter.
                if (Device.RuntimePlatform == "Android" && !String.IsNullOrWhiteSpace(AndroidPkgName))
                {
                    return "https://play.google.com/store/apps/details?id=" + AndroidPkgName;
                }

                // Reached on any other platform or when the matching id is blank, so callers must
                // handle null.
                return null;
            }
        }

        /// <summary>
        /// The app icon.
        /// </summary>
        [JsonProperty("app_icon_image")]
        public string AppIcon { get; set; }

        [JsonProperty("has_google_login")]
        public bool HasGoogleLogin { get; set; }

        [JsonProperty("has_facebook_login")]
        public bool HasFacebookLogin { get; set; }

        [JsonProperty("has_apple_login")]
        public bool HasAppleLogin { get; set; }

        [JsonProperty("has_codice_progetto")] // activity prop
        public bool HasCodiceProgetto { get; set; }

        [JsonProperty("gestione_credito")]
        public bool HasCredit { get; set; }

        [JsonProperty("gestione_coda")]
        public bool HasGestCoda { get; set; }

        [JsonProperty("gestione_ristorante")]
        public bool HasGestRistorante { get; set; }

        [JsonProperty("live_edit_app")]
        public string LiveEditApp { get; set; }

        [JsonProperty("nuova_azienda")]
        public string NuovaAzienda { get; set; }

        [JsonProperty("mode_nuova_azienda")]
        public string ModeNuovaAzienda { get; set; }

        [JsonProperty("nuovo_iscritto")]
        public string NuovoIscritto { get; set; }

        [JsonProperty("mode_nuovo_iscritto")]
        public string ModeNuovoIscritto { get; set; }

        [JsonProperty("live_edit_prodotti")] // activity prop
        public string LiveEditProdotti { get; set; }

        [JsonProperty("community")]
        public string Community { get; set; }

        /// <summary>
        /// Same rule as IsChatEnabled: only the exact string "1" counts as true.
        /// </summary>
        public bool HasCommunity { get { return Community == "1"; } }

        [JsonProperty("versioning")]
        public string Versioning { get; set; }

        /// <summary>
        /// Equals the specified obj.
        /// </summary>
        /// <returns>The equals.</returns>
        /// <param name="obj">Object.</param>
        public override bool Equals(object obj)
        {

            // Anything that isn't an Activity is unequal; the is test is also false for null.
            if (!(obj is Activity))
                return false;

            // Every check runs even after a mismatch; the flag only ever moves from true to false,
            // so the result is the AND of all comparisons.
            Boolean equals = true;

            Activity a = (Activity)obj;
            // Strings compare with ==, which is ordinal value equality; null equals only null.
            if (Id != a.Id) { equals = false; }

            if (Name != a.Name) { equals = false; }

            if (Slogan != a.Slogan) { equals = false; }

            if (Description != a.Description) { equals = false; }

            if (CatalogueLabel != a.CatalogueLabel) { equals = false; }

            if (ActivityKind != a.ActivityKind) { equals = false; }

            if (Htaccess != a.Htaccess) { equals = false; }

            if (Cliente != a.Cliente) { equals = false; }

            if (NumberOfProducts != a.NumberOfProducts) { equals = false; }

            if (NumberOfProductsProm != a.NumberOfProductsProm) { equals = false; }

            if (NumberOfProductsEvid != a.NumberOfProductsEvid) { equals = false; }

            if (NumberOfProductsExpiring != a.NumberOfProductsExpiring) { equals = false; }

            if (ChatEnabled != a.ChatEnabled) { equals = false; }

            if (CatMode != a.CatMode) { equals = false; }

            if (UrlScheme != a.UrlScheme) { equals = false; }

            // Of the login flags, only Google and Apple take part in equality.
            if (HasGoogleLogin != a.HasGoogleLogin) { equals = false; }

            if (HasAppleLogin != a.HasAppleLogin) { equals = false; }

            if (Community != a.Community) { equals = false; }

            if (Versioning != a.Versioning) { equals = false; }

            // Skipped unless both lists are non-null, so null against a list of two images does
            // not make the activities unequal.
            if (Images != null && a.Images != null)
            {
                // Different lengths decide at once; equal lengths compare elements at the same
                // index, so [a, b] against [b, a] is unequal.
                if (Images.Count != a.Images.Count)
                {
                    equals = false;
                }
                else
                {
                    for (int i = 0; i < Images.Count; i++)
                    {
                        // Delegates to each element's own Equals.
                        if (!Images[i].Equals(a.Images[i]))
                        {
                            equals = false;
                        }
                    }
                }
            }
            // Same rule as Images: compared only when both are set, and order matters.
            if (Gallery != null && a.Gallery != null)
            {
                if (Gallery.Count != a.Gallery.Count)
                {
                    equals = false;
                }
                else
                {
                    for (int i = 0; i < Gallery.Count; i++)
                    {
                        if (!Gallery[i].Equals(a.Gallery[i]))
                        {
                            equals = false;
                        }
                    }
                }
            }

            // Same rule as Images, with each pair compared by Sede.Equals.
            if (Sedi != null && a.Sedi != null)
            {
                if (Sedi.Count != a.Sedi.Count)
                {
                    equals = false;
                }
                else
                {
                    for (int i = 0; i < Sedi.Count; i++)
                    {
                        // Sede.Equals looks at a subset of venue fields, so venues that differ
                        // elsewhere still match here.
                        if (!Sedi[i].Equals(a.Sedi[i]))
                        {
                            equals = false;
                        }
                    }
                }
            }

            // Same rule as Images: compared only when both are set, and order matters.
            if (ActivityCategories != null && a.ActivityCategories != null)
            {
                if (ActivityCategories.Count != a.ActivityCategories.Count)
                {
                    equals = false;
                }
                else
                {
                    for (int i = 0; i < ActivityCategories.Count; i++)
                    {
                        if (!ActivityCategories[i].Equals(a.ActivityCategories[i]))
                        {
                            equals = false;
                        }
                    }
                }
            }

            // Exactly one side null is unequal; both null counts as equal and skips the
            // comparison.
            if (CurrentCheckin == null && a.CurrentCheckin != null || CurrentCheckin != null && a.CurrentCheckin == null) { equals = false; }
            else if (CurrentCheckin != null && a.CurrentCheckin != null)
            {
                // Both set: Checkin.Equals decides.
                if (!CurrentCheckin.Equals(a.CurrentCheckin)) { equals = false; }
            }

			return equals;
		}

	}

    /// <summary>
    /// Shop.
    /// </summary>
    public class Negozio
    {
        /// <summary>
        /// With no JsonProperty attributes, Json.NET matches these property names to JSON keys,
        /// ignoring case.
        /// </summary>
        public string id_attivita { get; set; }
        public string id { get; set; }
        public string sede { get; set; }
        public string via { get; set; }
        public string cap { get; set; }
        public string citta { get; set; }
        public string provincia { get; set; }
    }

    /// <summary>
    /// Venue.
    /// </summary>
    public class Sede
    {
		/// <summary>
		/// Fields are matched by name as in Negozio; lat and lng are strings, so callers must parse
		/// them before any numeric use.
		/// </summary>
		public string id_attivita { get; set; }
		public string indice { get; set; }
        public string sede { get; set; }
        public string via { get; set; }
        public string cap { get; set; }
        public string citta { get; set; }
        public string provincia { get; set; }
        public string indirizzo_completo { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }
        public string telefono_1 { get; set; }
        public string telefono_2 { get; set; }
        public string cellulare_1 { get; set; }
        public string cellulare_2 { get; set; }
        public string fax { get; set; }
        public string email { get; set; }
        public string web { get; set; }

        public string titolo_entrata_regione_it { get; set; } 
        public string titolo_entrata_regione_en { get; set; } 
        public string messaggio_entrata_regione_it { get; set; } 
        public string messaggio_entrata_regione_en { get; set; } 

        public string titolo_uscita_regione_it { get; set; } 
        public string titolo_uscita_regione_en { get; set; } 
        public string messaggio_uscita_regione_it { get; set; } 
        public string messaggio_uscita_regione_en { get; set; } 

        /// <summary>
        /// Null when the key is absent; Equals does not compare it.
        /// </summary>
        public List<Apertura> giorni_apertura { get; set; }

        public string titolo_entrata_regione { get; set; }
        public string messaggio_entrata_regione { get; set; }
        public string titolo_uscita_regione { get; set; }
        public string messaggio_uscita_regione { get; set; }



        /// <summary>
        /// Compares ids, address parts, lat, the phone numbers, fax, email and web by string value;
        /// other fields, including the opening days and the _it/_en texts, don't affect the result.
        /// </summary>
        public override bool Equals(object obj)
        {
			if (!(obj is Sede))
				return false;

			// As in Activity.Equals, every check runs and any mismatch clears the flag.
			Boolean equals = true;

			Sede s = (Sede)obj;
			if (this.id_attivita != s.id_attivita) { equals = false; }
			
			if (this.indice != s.indice) { equals = false; }
			
			if (this.sede != s.sede) { equals = false; }
			
			if (this.via != s.via) { equals = false; }
			
			if (this.cap != s.cap) { equals = false; }
			
			if (this.citta != s.citta) { equals = false; }
			
			if (this.provincia != s.provincia) { equals = false; }
			
			if (this.indirizzo_completo != s.indirizzo_completo) { equals = false; }
			
			if (this.lat != s.lat) { equals = false; }
			
			if (this.telefono_1 != s.telefono_1) { equals = false; }
			
			if (this.telefono_2 != s.telefono_2) { equals = false; }
			
			if (this.cellulare_1 != s.cellulare_1) { equals = false; }
			
			if (this.cellulare_2 != s.cellulare_2) { equals = false; }
			
			if (this.fax != s.fax) { equals = false; }
			
			if (this.email != s.email) { equals = false; }
			
			if (this.web != s.web) { equals = false; }
			
			return equals;
		}
    }

    /// <summary>
    /// Venues with self.
    /// </summary>
    public class SedeWithSelf : Sede
    {
        /// <summary>
        /// Wraps the specified venue.
        /// </summary>
        /// <param name="venue">Venue.</param>
        public SedeWithSelf(Sede venue)
        {
            // Only Self is set; the fields the wrapper inherits from Sede stay null, so read venue
            // data through Self.
            Self = venue;
        }

        /// <summary>
        /// The Venue.
        /// </summary>
        public Sede Self { get; set; }

        public string TitoloCella
        {
            get
            {
                // Upper-cases Self.sede using the current culture, so "centro" becomes "CENTRO";
                // Self and its sede must be non-null.
                return Self.sede.ToUpper();
            }
        }

        public string CellMainColor
        {
            get
            {
                // Reads Configs.ColorCycler on every get; nothing is cached here.
                return Configs.ColorCycler;
            }
        }

        /// <summary>
        /// Convert the specified list to a list of Venues.
        /// </summary>
        /// <returns>The venue list.</returns>
        /// <param name="list">List.</param>
        public static List<SedeWithSelf> ConvertVenueList(List<Sede> list)
        {
            // One wrapper per venue, in the same order; the Sede objects are shared, not copied.
            // list must be non-null, and an empty list gives an empty result.
            List<SedeWithSelf> result = new List<SedeWithSelf>();

            for (int i = 0; i < list.Count; i++)
            {
                SedeWithSelf c = new SedeWithSelf(list[i]);

                result.Add(c);
            }

            return result;
        }


    }

    /// <summary>
    /// Opening hours.
    /// </summary>
    public class Apertura
	{
		public string id_attivita { get; set; }
		public string indice_sede { get; set; }
		public string giorno_settimana { get; set; }
		public string dal_am { get; set; }
		public string dal_pm { get; set; }
		public string al_am { get; set; }
		public string al_pm { get; set; }
        public string giorno { get; set; }

		public string mattina {
			get 
			{
				// Keeps the first five characters of each time, so "09:00:00" and "13:00:00" give
				// "09:00 - 13:00"; a null or shorter value throws from Substring.
				return this.dal_am.Substring(0, 5) + " - " + this.al_am.Substring(0, 5);
			}
		}
   
		public string pomeriggio {
            get 
			{
				// Same formatting for the afternoon pair, with the same need for at least five
				// characters in each.
				return this.dal_pm.Substring(0, 5) + " - " + this.al_pm.Substring(0, 5);
			}
		}


        public string giornoCella
        {
            get
            {
                // Appends a colon, so "X" gives "X:"; a null giorno gives ":".
                return this.giorno + ":";
            }
        }



	}

    /// <summary>
    /// Check-in record held by Activity.CurrentCheckin; success is an Int32, so its JSON value must
    /// be numeric.
    /// </summary>
    public class Checkin
    {
        public string data_in { get; set; }
        public string id_hotel { get; set; }
        public string id_room { get; set; }
        public string indice_sede { get; set; }
        public string room { get; set; }
        public Int32 success { get; set; }

        /// <summary>
        /// All six fields must match; strings compare by value and success by number.
        /// </summary>
        public override bool Equals(object obj)
        {
			if (!(obj is Checkin))
				return false;

			Boolean equals = true;

			Checkin s = (Checkin)obj;
			if (data_in != s.data_in) { equals = false; }
			
			if (id_hotel != s.id_hotel) { equals = false; }
			
			if (id_room != s.id_room) { equals = false; }
			
			if (indice_sede != s.indice_sede) { equals = false; }
			
			if (room != s.room) { equals = false; }
			
			if (success != s.success) { equals = false; }
			
			return equals;
		}
            
    }

    /// <summary>
    /// Adapts a category to the ILorvaraListViewItem contract as a switch cell: Selected holds the
    /// state, Value mirrors it as "true" or "false", and Tag builds a key from id.
    /// </summary>
    public class ActivityCategoryAppeal : Lorvara.Core.Models.Interfaces.ILorvaraListViewItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays "0" when the JSON omits the key.
        /// </summary>
        public string id_categoria { get; set; } = "0";
        public string id { get; set; }

        public List<ActivityCategoryAppeal> subcategories { get; set; }

        public string nome { get; set; }

        /// <summary>
        /// Reads and writes nome, so setting Text changes nome directly.
        /// </summary>
        public string Text
        {
            get
            {
                return nome;
            }
            set
            {
                this.nome = value;
            }
        }

        public Lorvara.Core.Models.Interfaces.FormListViewCellType cellType
        {
            get
            {
                // Always a switch cell, whatever the data.
                return Lorvara.Core.Models.Interfaces.FormListViewCellType.SwitchCell;
            }
        }

        public bool Selected { get; set; }

        public string _value { get; set; }
        /// <summary>
        /// The getter fills _value from Selected only while _value is blank, then keeps returning
        /// the stored string. With Selected true and _value null it returns "true", and setting
        /// Selected to false afterwards still returns "true" until Value or _value is set.
        /// </summary>
        public string Value 
        {
            get 
            {
                if (String.IsNullOrWhiteSpace(_value))
                {
                    if (Selected)
                    {
                        _value = "true";
                    }
                    else
                    {
                        _value = "false";
                    }
                }
                return _value; 
            }
            set 
            {
                // Only the exact lowercase "true" selects; "True", "1" or null set Selected to
                // false and store "false".
                if (value == "true")
                {
                    Selected = true;
                    _value = "true";
                }
                else
                {
                    Selected = false;
                    _value = "false";

                }
            }
        }

        public string Tag
        {
            get
            {
                // id "12" gives "categoria_12" and a null id gives "categoria_"; the setter
                // discards any value.
                return "categoria_" + id;
            }
            set { }
        }

        public bool IsNecessary { get; set; } = true;

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Always true, so this item never reports itself invalid.
        /// </summary>
        public bool IsValid { get { return true; } }

        public bool SkipValue { get; set; }

        public bool ShowRightArrow
        {
            get
            {
                // True only when subcategories is non-null and has at least one entry.
                return (subcategories != null && subcategories.Count > 0);
            }
        }

        private bool _showNecessaryLabel { get; set; }

        /// <summary>
        /// True if any validity rules fail.
        /// </summary>
        public bool ShowNecessaryLabel {
            get
            {
                return _showNecessaryLabel;
            }
            set
            {
                _showNecessaryLabel = value;
                // Raises PropertyChanged on every set, even when the value is unchanged; the null
                // check skips the call when nothing is subscribed.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ShowNecessaryLabel"));
                }
            }
        }

        /// <summary>
        /// Necessary label.
        /// </summary>
        public string NecessaryLabel { get; set; }

        public string PlaceHolder
        {
            // Always null; the setter discards any value.
            get { return null; }
            set { }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Boxes Selected, so it follows Selected rather than the string stored in _value.
        /// </summary>
        public object BindableValue { get { return Selected; } }


        public bool ShowNecessaryLabelAndroid
        {
            get
            {
                // True only when the flag is set and the app runs on Android; this property raises
                // no PropertyChanged of its own.
                return ShowNecessaryLabel && Device.RuntimePlatform == Device.Android;
            }
        }
    }

    /// <summary>
    /// Flat, all-string record filled from the attivita_dati_societa object, matched to JSON keys
    /// by property name.
    /// </summary>
    public class DatiSocieta
    {
        public string cap { get; set; }
        public string citta { get; set; }
        public string fax { get; set; }
        public string id_attivita { get; set; }
        public string nome_societa { get; set; }
        public string partita_iva { get; set; }
        public string provincia { get; set; }
        public string rif_cellulare { get; set; }
        public string rif_cognome { get; set; }
        public string rif_email { get; set; }
        public string rif_nome { get; set; }
        public string rif_ruolo { get; set; }
        public string rif_telefono { get; set; }
        public string telefono { get; set; }
        public string via { get; set; }
    }


}
