/*
 * Describes the configuration payload the server sends to the app, read through Json.NET.
 * ConfigsHttpResponse maps each JSON key onto a property through JsonProperty and nests objects
 * for popups, activity categories and menu colours. Fields missing from the JSON keep their
 * defaults of null, false or 0. MenuColors keeps the colour strings as received and turns them
 * into Xamarin.Forms colours on every read, falling back to a fixed colour when parsing throws.
 * ActivityCategory and MenuColors compare instances field by field over their raw strings.
 */
using Newtonsoft.Json;
using Valsaria.Utils;
using System.Collections.Generic;
using Valsaria.Resources;
using Xamarin.Forms;

using CategoriaPagine = Prometheus.Core.Entities.CategoriaPagine;

namespace Prometheus.Core.HttpResponses
{
	using Activity = global::Prometheus.Core.Entities.Activity;
	using User = global::Prometheus.Core.Entities.User;

	/// <summary>
	/// Flat settings object. Each JSON key is named by a JsonProperty attribute, except
	/// menu_colors, which Json.NET matches by its own name. Several switches, such as IsRetailer,
	/// CanManageDemos, HasDemoList, Community and GestioneVetrine, arrive as strings rather than
	/// bools. Callers therefore test their text, and a missing key leaves them null rather than
	/// false.
	/// </summary>
	public class ConfigsHttpResponse : HttpResponse
	{
		// APP CONFIGS
		[JsonProperty("disclaimer")]
		public string Disclaimer { get; set; }
		/// <summary>
		/// Null when the popup key is absent and empty when the server sends an empty array, so
		/// consumers must handle both cases.
		/// </summary>
		[JsonProperty("popup")]
		public List<PopUp> PopUpToOpen { get; set; }
		[JsonProperty("language")]
		public string Language { get; set; }
		[JsonProperty("app")]
		public string App { get; set; }
		[JsonProperty("app_name")]
		public string AppName { get; set; }
		/// <summary>
		/// Read as an int, so the JSON value must be a number or a numeric string that Json.NET can
		/// convert; a missing key gives 0.
		/// </summary>
		[JsonProperty ("hp_iframe")]
		public int HpIframe { get; set; }
		[JsonProperty ("apporta_url")]
		public string APPortaUrl { get; set; }
		[JsonProperty("hp_iframe_titolo")]
		public string HpIframeTitle { get; set; }
		[JsonProperty("hp_iframe_url")]
		public string HpIframeUrl { get; set; }
		[JsonProperty("id_template_app")]
		public string IdTemplateApp { get; set; }
		[JsonProperty("id_template_menu_app")]
		public string IdTemplateMenuApp { get; set; }
		/// <summary>
		/// Colour lists stay raw strings here; unlike MenuColors, no parsing happens in this class,
		/// so the consumer converts them.
		/// </summary>
		[JsonProperty("background_colors")]
		public IList<string> BackgroundColors { get; set; }
		[JsonProperty("text_colors")]
		public IList<string> TextColors { get; set; }
		[JsonProperty("flag")]
		public string Flag { get; set; }
		[JsonProperty("on_flag")]
		public string OnFlag { get; set; }
		/// <summary>
		/// String, not bool: compare its text, and expect null when the key is missing.
		/// </summary>
		[JsonProperty("is_retailer")]
		public string IsRetailer { get; set; }
		/// <summary>
		/// Plain bool, so a missing view_pannello key reads as false.
		/// </summary>
		[JsonProperty("view_pannello")]
		public bool ViewPanel { get; set; }
		[JsonProperty("can_manage_demos")]
		public string CanManageDemos { get; set; }
		[JsonProperty("has_demo_list")]
		public string HasDemoList { get; set; }
		[JsonProperty("chat")]
		public string Chat { get; set; }

		[JsonProperty("message_login")]
		public string LogInMessage { get; set; }
		[JsonProperty("message_register")]
		public string SignUpMessage { get; set; }
		[JsonProperty("dicitura_catalogo")]
		public string DicituraCatalogo { get; set; }
		[JsonProperty("in_scadenza")]
		public string DicituraScadenza { get; set; }
		[JsonProperty("in_evidenza")]
		public string DicituraEvidenza { get; set; }
		[JsonProperty("promozioni")]
		public string DicituraPromozioni { get; set; }
		[JsonProperty("dicitura_gallery")]
		public string DicituraGallery { get; set; }
		[JsonProperty("dicitura_video_gallery")]
		public string DicituraVideoGallery { get; set; }
		[JsonProperty("dicitura_home_app")]
		public string DicituraHome { get; set; }
		[JsonProperty("dicitura_contatti")]
		public string DicituraMappa { get; set; }
		[JsonProperty("dicitura_chiama")]
		public string DicituraChiama { get; set; }
		[JsonProperty("dicitura_chat")]
		public string DicituraChat { get; set; }
		[JsonProperty("dicitura_chat_assistenza")]
		public string DicituraChatAssistenza { get; set; }
		[JsonProperty("id_attivita_assistenza")]
		public string IdAttivitaAssistenza { get; set; }
		[JsonProperty("nome_attivita_assistenza")]
		public string AttivitaAssistenza { get; set; }
		[JsonProperty("show_appeal_login")]
		public bool ShowAppealLogin { get; set; }
		[JsonProperty ("delete_user_pref")]
		public bool DeleteUserPreference { get; set; }
		[JsonProperty("display_forms")]
		public bool DisplayForms { get; set; }
		/// <summary>
		/// Each entry becomes an ActivityCategory, whose Equal method compares two categories by Id
		/// and Nome.
		/// </summary>
		[JsonProperty("categorie")]
		public List<ActivityCategory> Categorie { get; set; }
		[JsonProperty("modalita_catalogo")]
		public string ModalitaCatalogo { get; set; }
		[JsonProperty("redirect_url")]
		public string UrlToRedirect { get; set; }
		/// <summary>
		/// The has_* flags are plain bools, so any of them absent from the JSON reads as false.
		/// </summary>
		[JsonProperty("has_news")]
		public bool HasNews { get; set; }
		[JsonProperty("has_gallery")]
		public bool HasGallery { get; set; }
		[JsonProperty("has_video_gallery")]
		public bool HasVideoGallery { get; set; }
		[JsonProperty("has_survey")]
		public bool HasSurvey { get; set; }
		[JsonProperty("has_blog")]
		public bool HasBlog { get; set; }
		[JsonProperty("has_eventi")]
		public bool HasEvents { get; set; }
		[JsonProperty("has_scadenze")]
		public bool HasDeadlines { get; set; }
		[JsonProperty("has_prod_map")]
		public bool HasProdMap { get; set; }
		/// <summary>
		/// CategoriaPagine resolves through the file's alias to the Prometheus.Core.Entities type.
		/// </summary>
		[JsonProperty("pagine")]
		public List<CategoriaPagine> Pages { get; set; }
		[JsonProperty("menu_order")]
		public List<MenuApiItem> MenuOrder { get; set; }
		/// <summary>
		/// No JsonProperty attribute, so Json.NET binds the key matching the property name. The
		/// nested MenuColors object then exposes parsed colours.
		/// </summary>
		public MenuColors menu_colors { get; set; }
		[JsonProperty("default_dynamic_page_color")]
		public string DefaultBGColor { get; set; }
		[JsonProperty("admin_console_page_color")]
		public string AdminConsoleBGColor { get; set; }
		[JsonProperty("is_admin")]
		public bool IsAdmin { get; set; }
		[JsonProperty("is_agente")]
		public bool IsAgente { get; set; }
		/// <summary>
		/// Activity resolves through the namespace-level alias to
		/// Prometheus.Core.Entities.Activity, not to any other Activity type in the imported
		/// namespaces.
		/// </summary>
		[JsonProperty("admin_activities")]
		public List<Activity> AdminActivities { get; set; }
		[JsonProperty("is_table_customer")]
		public bool IsTableCustomer { get; set; }
		/// <summary>
		/// Qualified with global:: so the name binds to Prometheus.Admin.Tables.Tavoli whatever the
		/// aliases and imports in scope declare.
		/// </summary>
		[JsonProperty ("customer_table")]
		public global::Prometheus.Admin.Tables.Tavoli CustomerOfTable { get; set; }
		/// <summary>
		/// Kept as the raw date string; nothing here parses it.
		/// </summary>
		[JsonProperty("table_closing_date")]
		public string TableCartExpireDate { get; set; }
		[JsonProperty("has_cart")]
		public bool HasCart { get; set; }
		[JsonProperty("has_calendar")]
		public bool HasCalendar { get; set; }
		/// <summary>
		/// The C# name differs from the gestione_credito key, so serialization has to go through
		/// the attribute.
		/// </summary>
		[JsonProperty("gestione_credito")]
		public bool HasCredit { get; set; }
		[JsonProperty("retailer_name")]
		public string RetailerAppName { get; set; }
		[JsonProperty("customer_code")]
		public string CustomerCode { get; set; }
		[JsonProperty("codice_amico")]
		public string CodiceAmico { get; set; }
		[JsonProperty("codice_agente")]
		public string CodiceAgente { get; set; }
		[JsonProperty("new_privacy")]
		public string PrivacyNew { get; set; }
		[JsonProperty("community_privacy")]
		public string CommunityPrivacy{ get; set; }
		[JsonProperty("buono_testo")]
		public string CouponText { get; set; }
		[JsonProperty("condividi_buono")]
		public bool CouponShare { get; set; }
		/// <summary>
		/// Cashback amounts and limits arrive as strings, so any arithmetic needs parsing by the
		/// consumer.
		/// </summary>
		[JsonProperty("cashback_amico_register")]
		public string CashbackRegister { get; set; }
		[JsonProperty("cashback_amico_order")]
		public string CashbackOrder { get; set; }
		[JsonProperty("limite_amico_order")]
		public string CashbackOrderLimit { get; set; }
		[JsonProperty("promo_testo")]
		public string PromoText { get; set; }
		[JsonProperty("has_tessera_attiva")]
		public bool HasTesseraAttiva { get; set; }
		[JsonProperty("has_cashback_multilivello")]
		public bool HasCashBackMultilivello { get; set; }
		[JsonProperty("has_cashback")]
		public bool HasCashBack { get; set; }
		[JsonProperty("invite_message")]
		public string InviteFriendMessage { get; set; }
		[JsonProperty("invite_cliente_messagge")]
		public string InviteClienteMessage { get; set; }
		[JsonProperty("invite_agente_messagge")]
		public string InviteAgenteMessage { get; set; }
		[JsonProperty("vis_carrello_admin")]
		public bool VisCarrelloAdmin { get; set; }
		[JsonProperty("vis_calendar_admin")]
		public bool VisCalendarAdmin{ get; set; }
		[JsonProperty("community_bg")]
		public string CommunityBgImage { get; set; }
		[JsonProperty("community_introduction")]
		public string CommunityIntroduction { get; set; }
		[JsonProperty("community_popup_text")]
		public string CommunityPopUpText { get; set; }
		/// <summary>
		/// An int defaulting to 0 when the key is absent.
		/// </summary>
		[JsonProperty("max_community_photo_number")]
		public int MaxCommunityPhotoNumber { get; set; }
		[JsonProperty("community")]
		public string Community { get; set; }
		/// <summary>
		/// Computed, not deserialised: it has no setter, so Json.NET only fills Community. Exactly
		/// "1" gives true, while "0", "true", " 1" or null give false.
		/// </summary>
		public bool HasCommunity { get { return this.Community == "1"; } }
		[JsonProperty("gestione_agenti")]
		public bool GestioneAgenti { get; set; }
		/// <summary>
		/// Qualified with global:: so it binds to the entities type even if another
		/// AppDashboardColors is in scope.
		/// </summary>
		[JsonProperty ("app_dashboard_colori")]
		public global::Prometheus.Core.Entities.AppDashboardColors DashboardColors { get; set; }
		/// <summary>
		/// User resolves through the alias to Prometheus.Core.Entities.User.
		/// </summary>
		[JsonProperty("current_logged_user")]
		public User CurrentLoggedUser { get; set; }
		/// <summary>
		/// An integer read as sent; a missing key leaves 0.
		/// </summary>
		[JsonProperty("cache_validity")]
		public int CacheValidity { get; set; }
		[JsonProperty ("id_vetrina")]
		public int IdVetrina { get; set; }
		[JsonProperty ("gestione_vetrine")]
		public string GestioneVetrine { get; set; }
		[JsonProperty("gestione_presenze")]
		public string GestionePresenze { get; set; }
		[JsonProperty ("login_binding")]
		public string LoginBinding { get; set; }
		[JsonProperty("gestione_hotel")]
		public string GestHotel { get; set; }
		[JsonProperty("gestione_stabilimento")]
		public string GestStabilimento { get; set; }
		[JsonProperty("gestione_schede")]
		public string GestSchede { get; set; }
		/// <summary>
		/// SchedeConfig is fully qualified, as with DashboardColors, so the short name cannot bind
		/// elsewhere.
		/// </summary>
		[JsonProperty("schede_config")]
		public global::Prometheus.Core.Entities.SchedeConfig SchedeConfiguration { get; set; }
		[JsonProperty("gestione_coda")]
		public string GestCoda { get; set; }
		[JsonProperty ("lotteria")]
		public string Lotteria { get; set; }
		[JsonProperty ("instant_win")]
		public string InstantWin { get; set; }
		[JsonProperty ("id_instant_win")]
		public string IdInstantWin { get; set; }
		[JsonProperty ("scelta_agenti_chat")]
		public bool SceltaAgenteChat { get; set; }
		[JsonProperty ("reg_confirm")]
		public bool RegConfirm { get; set; }
		[JsonProperty ("show_preference_consegna")]
		public bool ShowPreferenceConsegna { get; set; }
		[JsonProperty ("dicitura_ordini")]
		public string DicituraOrdini { get; set; }
		[JsonProperty ("dicitura_carrello")]
		public string DicituraCarrello { get; set; }
		[JsonProperty ("icon_carrello")]
		public string IconCarrello { get; set; }
		[JsonProperty ("dicitura_scan_me")]
		public string DicituraScanMe { get; set; }
		[JsonProperty ("dicitura_live")]
		public string DicituraLive { get; set; }
		[JsonProperty ("has_call")]
		public bool HasCall { get; set; }
		[JsonProperty ("has_live")]
		public bool HasLive { get; set; }
		[JsonProperty ("online_live")]
		public bool OnlineLive { get; set; }
		[JsonProperty ("titolo_live")]
		public string TitoloLive { get; set; }
		[JsonProperty ("testo_live")]
		public string TestoLive { get; set; }
		/// <summary>
		/// Kept as a string like the two properties after it; formatting with them is left to the
		/// consumer.
		/// </summary>
		[JsonProperty ("valuta")]
		public string Valuta { get; set; }
		[JsonProperty ("decimali")]
		public string Decimali { get; set; }
		[JsonProperty ("migliaia")]
		public string Migliaia { get; set; }
		[JsonProperty ("footer_www")]
		public string FooterWww { get; set; }
		[JsonProperty ("footer_image")]
		public string FooterImage { get; set; }
		[JsonProperty ("mode_ricerca")]
		public string ModeRicerca { get; set; }
		[JsonProperty ("url_ricerca")]
		public string UrlRicerca { get; set; }
		/// <summary>
		/// This flag and UrlExternalCart are separate fields, so JSON can set one without the
		/// other.
		/// </summary>
		[JsonProperty ("has_cart_external")]
		public bool HasExternalCart { get; set; }
		[JsonProperty ("url_cart_external")]
		public string UrlExternalCart { get; set; }
		[JsonProperty ("whitelabel")]
		public string Whitelabel { get; set; }
		[JsonProperty ("quatarel")]
		public string QUATAREL { get; set; }
		[JsonProperty ("alert_files")]
		public string AlertFilesTxt { get; set; }
	}

	/// <summary>
	/// Popup entry with no JsonProperty attributes, so its lower-case property names must match the
	/// JSON keys; Json.NET also accepts a case-insensitive match.
	/// </summary>
	public class PopUp
    {
		public string titolo { get; set; }
		public string testo { get; set; }
		public string url { get; set; }
		public string image { get; set; }
	}

	/// <summary>
	/// Category entry mapped from the id and nome keys.
	/// </summary>
	public class ActivityCategory
	{
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("nome")]
		public string Nome { get; set; }
		/// <summary>
		/// Value comparison: true only when both Id and Nome are equal as strings, compared
		/// ordinally so case counts. It needs a non-null argument, since it reads compare's fields
		/// directly. It does not override Equals, so collections and == still use reference
		/// equality.
		/// </summary>
		public bool Equal(ActivityCategory compare)
		{
			// Starts at true and ANDs each comparison in, so one differing field makes the result
			// false, yet every field is still compared.
			bool equal = true;
			equal &= this.Id == compare.Id;
			equal &= this.Nome == compare.Nome;
			return equal;
		}
	}

	/// <summary>
	/// Each raw colour string from JSON is paired with a get-only Color property that parses it on
	/// every read; the Color properties have no setters, so Json.NET fills only the strings.
	/// </summary>
	public class MenuColors
	{
		public string app_menu_header_sfondo { get; set; }
		public Xamarin.Forms.Color AppMenuHeaderSfondo
		{
			get
			{
				try
				{
					// Prefixes "#" before parsing, so "1a2b3c" becomes "#1a2b3c". Only an
					// exception thrown by FromHex selects the fallback; any input it accepts is
					// returned as parsed.
					return Xamarin.Forms.Color.FromHex(string.Format("#{0}", app_menu_header_sfondo));
				}catch
				{
					// The header background falls back to black.
					return Xamarin.Forms.Color.Black;
				}
			}
		}
		public string app_menu_header_testo { get; set; }
		public Xamarin.Forms.Color AppMenuHeaderTesto
		{
			get
			{
				try
				{
					return Xamarin.Forms.Color.FromHex(string.Format("#{0}", app_menu_header_testo));
				}
				catch
				{
					// Header text falls back to white, so it contrasts with the black header
					// fallback.
					return Xamarin.Forms.Color.White;
				}
			}
		}
		public string app_menu_sfondo { get; set; }
		public Xamarin.Forms.Color AppMenuSfondo
		{
			get
			{
				try
				{
					return Xamarin.Forms.Color.FromHex(string.Format("#{0}", app_menu_sfondo));
				}
				catch
				{
					// The menu background falls back to light grey #eeeeee rather than to a named
					// colour.
					return Xamarin.Forms.Color.FromHex("#eeeeee");
				}
			}
		}
		public string app_menu_sfondo_voce { get; set; }

		public Xamarin.Forms.Color AppMenuSfondoVoce
		{
			get
			{
				try
				{
					return Xamarin.Forms.Color.FromHex(string.Format("#{0}", app_menu_sfondo_voce));
				}
				catch
				{
					// Item background falls back to white.
					return Xamarin.Forms.Color.White;
				}
			}
		}

		public string app_menu_testo_voce { get; set; }
		public Xamarin.Forms.Color AppMenuTestoVoce
		{
			get
			{
				try
				{
					return Xamarin.Forms.Color.FromHex(string.Format("#{0}", app_menu_testo_voce));
				}
				catch
				{
					// Item text falls back to black.
					return Xamarin.Forms.Color.Black;
				}
			}
		}
		/// <summary>
		/// Value equality over the five raw strings, not the parsed colours; a null or
		/// non-MenuColors object is unequal. For example, "FFFFFF" and "ffffff" differ here
		/// although both parse to white.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is MenuColors))
				return false;
			// &= keeps evaluating every field, and the result stays true only when all five
			// strings match.
			bool equal = true;
			MenuColors config = (MenuColors)obj;
			equal &= this.app_menu_header_sfondo == config.app_menu_header_sfondo;
			equal &= this.app_menu_header_testo == config.app_menu_header_testo;
			equal &= this.app_menu_sfondo == config.app_menu_sfondo;
			equal &= this.app_menu_sfondo_voce == config.app_menu_sfondo_voce;
			equal &= this.app_menu_testo_voce == config.app_menu_testo_voce;
			return equal;
		}
	}
}
