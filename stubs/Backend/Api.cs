// Stand-in of the app's backend for local runs and tests: what each api_*.php endpoint and action does on the state.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>One request (run under the state's lock): the endpoint's work and its JSON reply (the areas' endpoints are in Api.*.cs).</summary>
partial class Api
{
	readonly BackendState S;
	readonly Dictionary<string, string> P;
	/// <summary>The user of the token sent, if its session exists.</summary>
	readonly User U;
	/// <summary>A token was sent that no session knows.</summary>
	readonly bool BadToken;

	public Api(BackendState state, Dictionary<string, string> p)
	{
		S = state; P = p;
		U = S.UserOfToken(Get("token"));
		BadToken = !string.IsNullOrEmpty(Get("token")) && U == null;
	}

	string Get(string key) => P.TryGetValue(key, out var v) ? v : null;
	string Action => Get("action") ?? "";
	/// <summary>Who reads: the user (the customer an admin orders for), or the device for a guest.</summary>
	string Viewer => U?.IsAdmin == true && !Blank(Get("selected_customer_id")) ? Get("selected_customer_id") : U?.Id ?? "d:" + Get("device");
	string ActivityId => S.Activity["id"]?.ToString();

	public static JsonObject Error(string error, string code = "error") =>
		new() { ["success"] = 0, ["error"] = error, ["error_message"] = error, ["error_code"] = code };
	static JsonObject Ok(JsonObject o = null) { o ??= new(); o["success"] = 1; return o; }
	/// <summary>The dynamic pages test error "invalid_token", HttpHelper tests error_code "invalid_login".</summary>
	static JsonObject InvalidLogin() => Error("invalid_token", "invalid_login");
	JsonObject UnknownAction() => Error("unknown action " + Action, "unknown_action");
	static bool Blank(string s) => string.IsNullOrWhiteSpace(s);
	static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	/// <summary>A chat message's time: now to the millisecond, or just after the last message's, so the order of a quick exchange is kept.</summary>
	static string StampAfter(string last) => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) is var d && !string.IsNullOrEmpty(last) && string.CompareOrdinal(d, last) <= 0
		? DateTime.Parse(last, CultureInfo.InvariantCulture).AddMilliseconds(1).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : d;
	static JsonArray Array(IEnumerable<JsonNode> items) => new(items.ToArray());

	public JsonObject Handle(string endpoint) => endpoint switch
	{
		"api_app_configuration.php" => Configuration(),
		"api_activity_profile.php" => Ok(new() { ["activity"] = ActivityAsSeen(), ["blocchi"] = new JsonArray(), ["galleria_sito"] = new JsonArray() }),
		"api_dynamic_page.php" => DynamicPage(),
		"api_popup.php" => Popups(),
		"api_rating.php" => Rate(),
		"api_notification_list.php" => NotificationList(),
		"api_notification_read.php" => NotificationRead(),
		"api_app_search.php" => Search(),
		"api_categorie.php" => Action == "get_categorie" ? Ok(new() { ["categorie"] = Categories() }) : UnknownAction(),
		"api_user_login.php" => Login(),
		"api_user_logout.php" => Logout(),
		"api_user_data.php" => AccountData(),
		"api_user_fields_v2.php" => Action == "change_profile_picture" ? ProfilePicture() : Get("id_form") != null ? Action == "save" ? FormSave() : FormFiles() : UserFields(),
		"api_user_register.php" => Registration(),
		"api_user_check_password.php" => U == null ? InvalidLogin() : U.Password == Get("password") ? Ok() : Error("Password errata", "wrong_password"),
		"api_user_reset_password.php" => ResetPassword(),
		"api_coda_casse.php" => Coda(),
		"api_new_qrcode.php" => Action == "check_qrcode" ? QrCode() : Action == "chat_agente" ? ChatAgente() : Action != "webpage" ? UnknownAction() : S.WebPages[Get("id") ?? ""] is JsonObject w ? Ok((JsonObject)w.DeepClone()) : Error("Pagina non trovata", "404"),
		// account
		"api_user_delete.php" => DeleteAccount(),
		"api_user_credit_transfer.php" => CreditTransfer(),
		"api_immobile.php" => Immobili(),
		"api_user_settings.php" => UserSettings(),
		"api_geocoding.php" => Geocoding(),
		"api_quatarel.php" => QuataRel(),
		"api_chat_quatarel.php" => QuataRelChat(),
		// content
		"api_favourites.php" => Favourites(),
		"api_hotel_checkin.php" => Checkin(),
		"api_comunicazioni.php" => Comunicazione(),
		"api_sondaggi.php" => Sondaggi(),
		"api_attivita_forms.php" => Forms(),
		"api_gallery.php" => Gallery(),
		"api_video_gallery.php" => VideoGallery(),
		"api_video_gallery_2.php" => VideoCategory(),
		"api_video_live.php" => VideoLive(),
		"api_banner.php" => Banner(),
		"api_qrcode_accesso.php" => AccessoRiservato(),
		"api_attivita_questionario.php" => Questionario(),
		"api_schede.php" => Schede(),
		// shop
		"api_add_item.php" => AddItem(),
		"api_carrello_v3.php" => TableCart(Carrello()),
		"api_preferences_consegna.php" => PreferenzeConsegna(),
		"api_destinazione.php" => DestinazioneCarrello(),
		"api_order_list.php" => Get("id_invito") != null ? InvitoOrder() : OrderList(),
		"api_do_payment.php" => DoPayment(),
		"api_payment.php" => Payment(),
		"satispay_payment.php" or "satispay_do_payment.php" => Satispay(),
		// admin
		"api_videocall_utils.php" => VideocallUtils(),
		"api_azienda_clienti_v2.php" => CustomersList(),
		"api_azienda_clienti_modifica.php" => CustomerCredit(),
		"api_consegna_premio.php" => HandOverPrize(),
		"api_azienda_gift_card.php" => GiftCardActivate(),
		"api_azienda_new_customer.php" => NewCustomer(),
		"api_azienda_forms.php" => ReceivedFormsApi(),
		"api_azienda_utenti.php" => StaffUsers(),
		"api_azienda_chat.php" => AdminCustomerChat(),
		"api_chat.php" => CustomerChat(),
		"api_azienda_chat_admin.php" => StaffChat(),
		"api_chat_community_clienti.php" => CommunityChat(),
		// invites
		"api_demo_code.php" => DemoCode(),
		"api_nuova_attivita_demo.php" => NewDemo(),
		"api_delete_demo.php" => DeleteDemo(),
		// shop events
		"api_user_invite_event.php" => UserInviteEvent(),
		"api_evento.php" => EventoApi(),
		"api_user_tavolo.php" => UserTavolo(),
		// loyalty
		"api_join_tessera_fidelity.php" => JoinTessera(),
		"api_premi.php" => Premi(),
		"api_lotteria.php" => LotteriaApi(),
		"api_instant_win.php" => InstantWinApi(),
		"api_slot.php" => Slot(),
		// messaging
		"api_chat_agenti.php" => ChatAgenti(),
		"api_chat_progetto.php" => ProjectChat(),
		"api_community.php" => CommunityApi(),
		// orders
		"api_azienda_prenotazioni_v3.php" => PrenotazioniV3(),
		"api_azienda_aggiorna_prenotazione.php" => AggiornaPrenotazione(),
		"_api_delete_reservation.php" => DeleteReservation(),
		"api_azienda_prenotazione_fields.php" => ClosingFieldsSave(),
		"api_tracking.php" => Tracking(),
		"api_azienda_coda_casse.php" => CodaCasseAdmin(),
		"api_azienda_get_ordinable_products.php" => OrdinableProducts(),
		"api_azienda_presenze.php" => Presenze(),
		// video
		_ => Error("unknown endpoint " + endpoint, "unknown_endpoint"),
	};

	JsonObject UserJson(User u) => WithCommunity(u, new()
	{
		["id"] = u.Id, ["codice_id"] = u.Id, ["nome"] = u.Nome, ["cognome"] = u.Cognome, ["nome_utente"] = u.Nome, ["cognome_utente"] = u.Cognome,
		["email"] = u.Email, ["telefono"] = u.Telefono, ["customer_code"] = u.CustomerCode, ["is_admin"] = u.IsAdmin, ["id_vetrina"] = 0,
		["admin_activity"] = u.IsAdmin ? ActivityId : null, ["vis_carrello_admin"] = u.IsAdmin, ["vis_calendar_admin"] = u.IsAdmin, ["gestione_presenza"] = u.IsAdmin ? "1" : "0", ["presenza"] = u.IsAdmin ? PresenzaJson(u) : null,
		["enabled_chiamate"] = u.EnabledChiamate, ["disponibile_chiamate"] = u.DisponibileChiamate, ["can_live"] = u.CanLive, ["vetrina_abilitata"] = u.VetrinaAbilitata,
		["codice_amico"] = u.CodiceAmico, ["is_agente"] = u.IsAgente, ["invita_agente"] = u.InvitaAgente, ["codice_agente"] = u.CodiceAgente, ["cellulare"] = u.Cellulare,
		["from_codice_amico"] = u.FromCodiceAmico, ["from_codice_agente"] = u.FromCodiceAgente,
		["admin_activities"] = AdminActivities(u),
		["autorizzazioni"] = new JsonObject
		{
			["elenco_prenotazioni"] = u.IsAdmin, ["chat_clienti"] = u.IsAdmin, ["lista_clienti"] = u.IsAdmin,
			["contatti_ricevuti"] = u.IsAdmin, ["chat_interna"] = u.IsAdmin, ["lista_utenti"] = u.IsAdmin,
		},
	});

	JsonArray AdminActivities(User u) => u?.IsAdmin == true ? new JsonArray(S.Activity.DeepClone()) : new JsonArray();

	JsonArray Categories() => Array(S.Categories.Select(c => (JsonNode)new JsonObject { ["id"] = c.Id, ["nome"] = c.Nome }));

	/// <summary>The items of list (each with an "id") that viewer has not been served yet; they count as served from now on.</summary>
	JsonArray Unseen(JsonArray list, string kind)
	{
		var res = new JsonArray();
		foreach (var item in list.OfType<JsonObject>())
			if (S.PopupsSeen.Add(Viewer + "|" + kind + "|" + item["id"]))
				res.Add(item.DeepClone());
		return res;
	}

	JsonObject Configuration()
	{
		var c = (JsonObject)S.Configuration.DeepClone();
		c["categorie"] = Categories();
		c["is_admin"] = U?.IsAdmin ?? false;
		c["current_logged_user"] = U == null ? null : UserJson(U);
		c["admin_activities"] = AdminActivities(U);
		c["customer_code"] = U?.CustomerCode;
		c["popup"] = Unseen(S.PromoPopups, "promo");
		TableConfiguration(c);
		AsDemo(c);
		return Ok(c);
	}

	static JsonObject Block(string template, string[] texts, params string[] urls) =>
		new() { ["template"] = template, ["texts"] = Array(texts.Select(t => (JsonNode)t)), ["urls"] = Array(urls.Select(u => (JsonNode)u)) };

	static string Price(Product p) => p.Prezzo.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',') + " €";

	/// <summary>A CMS page from the seed, or a category or product page built from the catalogue; its blocks are served SectionSize at a time.</summary>
	JsonObject DynamicPage()
	{
		string type = Get("type") ?? "", id = Get("id_elemento") ?? "0", title = null, color = null, riservata = "0", questionario = "0";
		bool login = false;
		List<JsonObject> blocks;
		if (S.Pages[type + "/" + id] is JsonObject page)
		{
			title = (string)page["pageTitle"];
			color = (string)page["PageBackgroundColor"];
			login = (string)page["login_required"] == "1";
			riservata = (string)page["riservata"] ?? "0";
			questionario = (string)page["id_questionario"] ?? "0";
			blocks = (page["blocks"] as JsonArray ?? new()).OfType<JsonObject>().ToList();
		}
		else if (type == "categoria" && S.Categories.FirstOrDefault(c => c.Id == id) is { } cat)
		{
			title = cat.Nome;
			blocks = new() { Block("titolo", new[] { cat.Nome }) };
			blocks.AddRange(S.Products.Where(p => p.IdCategoria == id).Select(p =>
				Block("scheda", new[] { p.Nome, p.Descrizione + " - " + Price(p), "Dettagli" }, "/dynamicpage/prodotto/" + p.Id)));
		}
		else if (type == "prodotto" && S.Products.FirstOrDefault(p => p.Id == id) is { } prod)
		{
			title = prod.Nome;
			var pc = S.Categories.FirstOrDefault(c => c.Id == prod.IdCategoria);
			blocks = new() { Block("titolo", new[] { prod.Nome }), Block("testo", new[] { prod.Descrizione }), Block("testo", new[] { Price(prod) }) };
			blocks.Add(Block("bottone", new[] { "Aggiungi al carrello" }, "/product_addcart/" + prod.Id + "/qty"));
			if (pc != null) blocks.Add(Block("bottone", new[] { pc.Nome }, "/dynamicpage/categoria/" + pc.Id));
		}
		else
		{
			var e = Error("Pagina non trovata", "404");
			e["pageTitle"] = "Pagina non trovata";
			return e;
		}
		if (login && U == null)
		{
			if (BadToken) return InvalidLogin();
			var e = Error("Per visualizzare questa pagina devi essere registrato", "403");
			e["pageTitle"] = title;
			return e;
		}
		int.TryParse(Get("section"), out var section);
		section = Math.Max(section, 0);
		var part = blocks.Skip(section * S.SectionSize).Take(S.SectionSize).Select((b, i) => (JsonNode)new JsonObject
		{
			["Id"] = $"{type}-{id}-{section * S.SectionSize + i}", ["PageTitle"] = title, ["HasParallax"] = false,
			["xml"] = S.Templates[(string)b["template"] ?? ""]?.DeepClone(),
			["Texts"] = b["texts"]?.DeepClone(), ["Urls"] = b["urls"]?.DeepClone(),
		});
		return Ok(new()
		{
			["pageTitle"] = title, ["PageBackgroundColor"] = color, ["blocks"] = Array(part), ["riservata"] = riservata, ["id_questionario"] = questionario, ["id_profilo"] = Profilo(questionario),
			["is_table_customer"] = false, ["login_required"] = login ? "1" : "0",
			["LoadingOver"] = (section + 1) * S.SectionSize >= blocks.Count,
		});
	}

	/// <summary>Popups not served yet to this viewer: "once" ones are served one time, login_required ones only to users, the rating ones until the viewer rates (the business, or that product); info popups once for the viewer's app_version.</summary>
	JsonObject Popups()
	{
		var list = new JsonArray();
		foreach (var p in S.Popups.OfType<JsonObject>())
		{
			var type = (string)p["type"];
			var key = Viewer + "|popup|" + p["id"];
			if ((bool?)p["login_required"] == true && U == null || S.PopupsSeen.Contains(key)
				|| type == "rate_activity" && S.Ratings.Any(r => r.Viewer == Viewer && r.Action == "rate")
				|| type == "prod_rating_popup" && S.Ratings.Any(r => r.Viewer == Viewer && r.Action == "rate_product" && r.Target == (string)p["params"]?["prenotazione_prodotto"]?["id"]))
				continue;
			if ((bool?)p["once"] == true) S.PopupsSeen.Add(key);
			var c = (JsonObject)p.DeepClone();
			if (type == "rate_activity")
				((JsonObject)(c["params"] ??= new JsonObject()))["activity"] ??= S.Activity.DeepClone();
			list.Add(c);
		}
		var info = new JsonArray(S.InfoPopups.Where(i => (string)i["app_version"] == Get("app_version")).Select(i => i.DeepClone()).ToArray());
		return Ok(new() { ["popup"] = list, ["info_popups"] = Unseen(info, "info") });
	}

	JsonObject Rate()
	{
		if (Action is not ("rate" or "rate_product" or "rate_agente")) return UnknownAction();
		if (!double.TryParse(Get("rating")?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) || v <= 0)
			return Error("Voto non valido");
		S.Ratings.Add(new Rating { Viewer = Viewer, Action = Action, Target = Get("id_attivita") ?? Get("id_prod_pren") ?? Get("id_agente"), Comment = Get("comment"), Value = v });
		return Ok();
	}

	IEnumerable<Notification> Visible() => S.Notifications
		.Where(n => (n.IdUtente == null || n.IdUtente == U?.Id) && !n.DeletedBy.Contains(Viewer))
		.OrderByDescending(n => n.Data, StringComparer.Ordinal);

	JsonNode NotificationJson(Notification n) => new JsonObject
	{
		["id_push"] = n.Id, ["data"] = n.Data, ["data_invio"] = n.Data, ["letto"] = n.ReadBy.Contains(Viewer) ? "1" : "0", ["id_attivita"] = ActivityId,
		["titolo"] = n.Titolo, ["messaggio"] = n.Messaggio, ["tipo"] = n.Tipo, ["id_elemento"] = n.IdElemento,
		["userinfo"] = new JsonObject { ["type"] = n.Tipo, ["element_id"] = n.IdElemento, ["title_it"] = n.Titolo, ["message_it"] = n.Messaggio },
	};

	/// <summary>get_all with non_lette=1: the badge counts; get_all: the list, which is then read; delete_notification: hides one for this viewer.</summary>
	JsonObject NotificationList()
	{
		if (BadToken) return InvalidLogin();
		switch (Action)
		{
			case "get_all" when Get("non_lette") == "1":
				var unread = Visible().Where(n => !n.ReadBy.Contains(Viewer)).ToList();
				int booking = unread.Count(n => n.Tipo?.StartsWith("booking") == true);
				return Ok(new() { ["non_lette"] = unread.Count, ["non_lette_prenotazione"] = booking, ["non_lette_prodotto"] = unread.Count - booking, ["non_lette_chat"] = 0, ["cart_products"] = CartCount() });
			case "get_all":
				var list = Visible().ToList();
				var reply = Ok(new() { ["notifications"] = Array(list.Select(NotificationJson)) });
				foreach (var n in list) n.ReadBy.Add(Viewer);
				return reply;
			case "delete_notification":
				var del = Visible().FirstOrDefault(n => n.Id == Get("notification_id"));
				if (del == null) return Error("Notifica non trovata", "404");
				del.DeletedBy.Add(Viewer);
				return Ok(new() { ["notifications"] = Array(Visible().Select(NotificationJson)) });
		}
		return UnknownAction();
	}

	JsonObject NotificationRead()
	{
		if (BadToken) return InvalidLogin();
		foreach (var n in Visible().Where(n => n.IdElemento == Get("id_elemento") && n.Tipo == Get("tipo")))
			n.ReadBy.Add(Viewer);
		return Ok();
	}

	/// <summary>Results: categories and products whose name (or description) holds testo; related: the other products of those categories.</summary>
	JsonObject Search()
	{
		var q = (Get("testo") ?? "").Trim();
		if (q.Length == 0) return Error("Inserisci il testo da cercare");
		bool Has(string s) => s?.Contains(q, StringComparison.OrdinalIgnoreCase) == true;
		var scheme = S.Activity["urlscheme"]?.ToString();
		JsonNode Result(string tipo, string id, string titolo, string sotto, string testo) => new JsonObject
		{
			["tipo"] = tipo, ["id_elemento"] = id, ["titolo"] = titolo, ["sottotitolo"] = sotto, ["testo"] = testo, ["url"] = $"{scheme}open?action=dynamicpage&id={tipo}&id_elemento={id}",
		};
		JsonNode Prod(Product p) => Result("prodotto", p.Id, p.Nome, Price(p), p.Descrizione);
		var cats = S.Categories.Where(c => Has(c.Nome)).ToList();
		var prods = S.Products.Where(p => Has(p.Nome) || Has(p.Descrizione)).ToList();
		var catIds = prods.Select(p => p.IdCategoria).Concat(cats.Select(c => c.Id)).ToHashSet();
		return Ok(new()
		{
			["risultati"] = Array(cats.Select(c => Result("categoria", c.Id, c.Nome, "Categoria", null)).Concat(prods.Select(Prod))),
			["correlati"] = Array(S.Products.Where(p => catIds.Contains(p.IdCategoria) && !prods.Contains(p)).Select(Prod)),
		});
	}

	static bool SameEmail(User u, string email) => !Blank(email) && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase);

	/// <summary>Email and password open a new session; without them the session of the token sent is confirmed.</summary>
	JsonObject Login()
	{
		User u;
		string token;
		if (!Blank(Get("email")))
		{
			u = S.Users.FirstOrDefault(x => SameEmail(x, Get("email")));
			if (u == null || u.Password != Get("password")) return Error("Email o password non corretti", "wrong_credentials");
			token = S.Login(u);
		}
		else if (U != null) { u = U; token = Get("token"); }
		else if (BadToken) return InvalidLogin();
		else return Error("Email o password non corretti", "wrong_credentials");
		return Ok(new()
		{
			["token"] = token, ["user"] = UserJson(u), ["id_iscritto"] = u.Id, ["nome"] = u.Nome, ["cognome"] = u.Cognome, ["email"] = u.Email,
			["is_admin"] = u.IsAdmin, ["vis_carrello_admin"] = false, ["vis_calendar_admin"] = false, ["validate"] = S.RegistrationCodes.ContainsKey(Key(u.Email)), ["admin_activities"] = AdminActivities(u),
		});
	}

	JsonObject Logout()
	{
		if (U == null) return InvalidLogin();
		S.Sessions.Remove(Get("token"));
		return Ok();
	}

	JsonObject UserData()
	{
		if (U == null) return InvalidLogin();
		return Ok(new()
		{
			["iscritto"] = new JsonObject
			{
				["id_iscritto"] = U.Id, ["id_attivita"] = ActivityId, ["iscritto"] = "1", ["community"] = "0",
				["gestione_credito"] = false, ["gestione_crediti"] = false, ["premio_pending"] = "", ["utente"] = UserJson(U),
			},
			["user"] = UserJson(U),
			["invite_message"] = S.Configuration["invite_message"]?.DeepClone(),
			["invite_cliente_messagge"] = S.Configuration["invite_cliente_messagge"]?.DeepClone(),
			["gestione_documenti"] = false, ["gestione_progetti"] = false, ["vis_progetti"] = CartelleUtente().Any(), ["vis_documenti"] = CartelleUtente().Any(p => p.Categorie.Any(c => c.Documenti.Count > 0)), ["vis_chat_progetti"] = CartelleUtente().Any(p => p.ChatProgetto),
			["progetti_cartelle"] = CartelleJson(),
		});
	}

	/// <summary>check: the required account fields the user has not filled; get: every field with the user's answer; save: stores the "campo_{id}" answers.</summary>
	JsonObject UserFields()
	{
		var defs = S.MissingFields.OfType<JsonObject>().ToList();
		string Answer(JsonObject d) => U.Fields.TryGetValue(d["id"]?.ToString() ?? "", out var v) ? v : null;
		static bool Required(JsonObject d) => (string)d["obbligatorio"] == "1";
		if (U == null && !(Action is "check" or "check_quatarel" && !BadToken)) return InvalidLogin();
		switch (Action)
		{
			case "check":
			case "check_quatarel":
				var missing = U == null || Action == "check_quatarel" ? new List<JsonObject>() : defs.Where(d => Blank(Answer(d))).ToList();
				// Optional fields alone are asked once; with a required one they are asked until it is filled.
				if (!missing.Any(Required) && !S.PopupsSeen.Add(Viewer + "|fields|" + string.Join(",", missing.Select(d => d["id"]))))
					missing.Clear();
				return Ok(new()
				{
					["user"] = U == null ? null : UserJson(U), ["obbligatorio"] = missing.Any(Required),
					["campi_mancanti"] = Array(missing.Select(d => d.DeepClone())), ["valori_condizionali_campi"] = new JsonArray(),
					["quatarel"] = (string)S.Configuration["quatarel"] ?? "0", ["ha_immobili"] = U == null ? null : S.Immobili.Any(i => i.IdUtente == U.Id) ? "1" : "0",
				});
			case "get":
				return Ok(new()
				{
					["user"] = UserJson(U), ["obbligatorio"] = false, ["valori_condizionali_campi"] = new JsonArray(),
					["campi_mancanti"] = Array(defs.Select(d => { var c = (JsonObject)d.DeepClone(); c["risposta"] = Answer(d); return (JsonNode)c; })),
				});
			case "save":
				foreach (var d in defs)
					if (Get("campo_" + d["id"]) is { } v)
						U.Fields[d["id"].ToString()] = v;
				if (defs.FirstOrDefault(d => Required(d) && Blank(Answer(d))) is { } gap)
					return Error("Compila il campo " + gap["intestazione"], "missing_field");
				return Ok(new() { ["user"] = UserJson(U), ["obbligatorio"] = false, ["da_pagare"] = false, ["totale_da_pagare"] = 0, ["id_prenotazione"] = "0" });
			case "save_file":
			case "modify_files":
				return Ok(new() { ["user"] = UserJson(U), ["id_prenotazione"] = "0" });
		}
		return UnknownAction();
	}

	/// <summary>register: adds a user and opens a session; modify: changes the user's name, email or password after checking the current one.</summary>
	JsonObject Register()
	{
		switch (Action)
		{
			case "register":
				string email = Get("email")?.Trim(), pw = Get("password");
				if (Blank(email) || !email.Contains('@')) return Error("Email non valida", "invalid_email");
				if (Blank(pw)) return Error("Inserisci la password", "invalid_password");
				if (Get("controllo_password") is { } again && again != pw) return Error("Le password non coincidono", "invalid_password");
				if (S.Users.Any(u => SameEmail(u, email))) return Error("Email già registrata", "email_exists");
				var id = (S.Users.Select(u => int.TryParse(u.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString();
				var user = new User { Id = id, Email = email, Password = pw, Nome = Get("nome_utente"), Cognome = Get("cognome_utente"), CustomerCode = "C" + id.PadLeft(5, '0'),
					CodiceAmico = "AM" + id.PadLeft(4, '0'), FromCodiceAmico = FriendCode(Get("code_amico")), FromCodiceAgente = AgentCode(Get("codice_agente")) };
				S.Users.Add(user);
				return Ok(new() { ["token"] = S.Login(user), ["user"] = UserJson(user) });
			case "modify":
				if (U == null) return InvalidLogin();
				if (Get("password") != U.Password) return Error("Password errata", "wrong_password");
				if (!Blank(Get("email")) && S.Users.Any(u => u != U && SameEmail(u, Get("email")))) return Error("Email già registrata", "email_exists");
				U.Nome = Get("nome_utente") ?? U.Nome;
				U.Cognome = Get("cognome_utente") ?? U.Cognome;
				U.Email = Blank(Get("email")) ? U.Email : Get("email").Trim();
				U.Password = Blank(Get("nuova_password")) ? U.Password : Get("nuova_password");
				return Ok(new() { ["user"] = UserJson(U) });
		}
		return UnknownAction();
	}

	/// <summary>metti_in_coda: takes a ticket (when the business runs a queue and the viewer holds none open); get_coda: the viewer's ticket and the queue around it.</summary>
	JsonObject Coda()
	{
		if (BadToken) return InvalidLogin();
		bool can = (string)S.Configuration["gestione_coda"] == "1";
		var device = Get("device");
		var mine = S.Queue.LastOrDefault(t => U != null ? t.IdCliente == U.Id : t.IdCliente == null && t.Device == device);
		switch (Action)
		{
			case "metti_in_coda":
				if (!can) return Error("Al momento non è possibile mettersi in coda", "queue_closed");
				if (mine == null || mine.Stato == "gestito")
				{
					var n = (S.Queue.Count + 1).ToString();
					S.Queue.Add(mine = new QueueTicket { Id = n, Numero = n, Device = device, IdCliente = U?.Id });
					S.PushRefreshCoda();
				}
				break;
			case "get_coda":
				break;
			default:
				return UnknownAction();
		}
		var waiting = S.Queue.Where(t => t.Stato == "in_coda").ToList();
		int before = mine == null ? waiting.Count : waiting.IndexOf(mine) is var i && i >= 0 ? i : 0;
		return Ok(new()
		{
			["can_coda"] = can, ["tuo_turno"] = mine?.Stato == "tuo_turno", ["quanti_coda"] = before.ToString(),
			["attesa"] = mine?.Stato == "in_coda" ? $"{(before + 1) * 3} minuti" : null,
			["numero_servito"] = S.Queue.LastOrDefault(t => t.Stato != "in_coda")?.Numero,
			["cassa"] = mine?.Cassa,
			["coda"] = mine == null ? null : new JsonObject
			{
				["id"] = mine.Id, ["numero"] = mine.Numero, ["in_coda"] = Flag(mine, "in_coda"), ["tuo_turno"] = Flag(mine, "tuo_turno"),
				["in_gestione"] = Flag(mine, "in_gestione"), ["gestito"] = Flag(mine, "gestito"),
				["nome_utente"] = U?.Nome, ["cognome_utente"] = U?.Cognome,
			},
		});
	}

	static string Flag(QueueTicket t, string stato) => t.Stato == stato ? "1" : "0";
}
