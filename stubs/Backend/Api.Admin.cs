// Stand-in of the app's backend for local runs and tests: the admin's endpoints (dashboard, customers, credit, gift cards, contacts, staff, chats).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	/// <summary>set_disponibile: the admin who takes calls says whether he is available now; make_call_client: the admin rings a customer
	/// (id_utente) with the app, the same call (call_id) on each round until it is answered (a customer rings the staff); cancel_call_client: the caller hangs up;
	/// the live and call actions are in Api.Video.cs.</summary>
	JsonObject VideocallUtils()
	{
		if (U == null) return Videocall();
		switch (Action)
		{
			case "set_disponibile":
				if (!U.EnabledChiamate) return Error("Non sei abilitato alle chiamate", "not_enabled");
				if (Get("disponibile") is not ("0" or "1")) return Error("Valore non valido");
				U.DisponibileChiamate = Get("disponibile") == "1";
				return Ok(new() { ["busy"] = false, ["no_user"] = false });
			case "make_call_client":
				if (!U.EnabledChiamate && Get("id_utente") == null) return CallOperator();
				if (!U.EnabledChiamate) return Error("Non sei abilitato alle chiamate", "not_enabled");
				var call = S.VideoCalls.FirstOrDefault(c => c.Id == Get("call_id") && c.Chiamante == U.Id);
				if (call == null)
				{
					if (S.FindUser(Get("id_utente")) is not { } cliente) return Ok(new() { ["no_user"] = true });
					var busy = S.VideoCalls.Any(c => c.Chiamato == cliente.Id && c.Stato is "squilla" or "in_corso");
					S.VideoCalls.Add(call = new VideoCall { Id = S.NewAdminId(), Chiamante = U.Id, Chiamato = cliente.Id, Stato = busy ? "annullata" : "squilla" });
					if (busy) return Ok(new() { ["id_call"] = call.Id, ["busy"] = true, ["username"] = NameOf(cliente.Id) });
				}
				return Ok(new() { ["id_call"] = call.Id, ["username"] = NameOf(call.Chiamato), ["start_call"] = call.Stato == "in_corso", ["squilla"] = call.Stato == "squilla" ? "1" : "0", ["busy"] = call.Stato == "occupata", ["no_user"] = false });
			case "cancel_call_client":
				var c2 = S.VideoCalls.FirstOrDefault(c => c.Id == Get("call_id") && c.Chiamante == U.Id);
				if (c2 == null) return Error("Chiamata non trovata", "404");
				c2.Stato = "annullata";
				return Ok();
		}
		return Videocall();
	}

	static string Euro(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
	string AdminName => U == null ? null : U.Nome + " " + U.Cognome;

	/// <summary>The customers of the business: its users who are not admins.</summary>
	IEnumerable<User> AdminCustomers => S.Users.Where(u => !u.IsAdmin);

	/// <summary>The customer's membership (the account's iscritto: credit balance and its movements), made on first use.</summary>
	JsonObject Iscritto(User u) => Membership(u);

	static decimal Dec(JsonNode n) => decimal.TryParse(n?.ToString().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;
	decimal CreditOf(User u) => Dec(Iscritto(u)["valore_credito"]);
	JsonArray CreditMovementList(User u) => Iscritto(u)["movimenti"] as JsonArray ?? (JsonArray)(Iscritto(u)["movimenti"] = new JsonArray());

	/// <summary>A credit movement as the admin's list reads it (not reversed unless marked so).</summary>
	static JsonNode CreditMovementJson(JsonNode m)
	{
		var c = (JsonObject)m.DeepClone();
		c["stornato"] ??= "0";
		c["id_transfer"] ??= "0";
		c["variazione_testo"] ??= Euro(Dec(c["variazione"])) + " €";
		return c;
	}

	JsonArray PrizeList(User u) => Iscritto(u)["premi"] as JsonArray ?? (JsonArray)(Iscritto(u)["premi"] = new JsonArray());
	JsonArray CardMovementList(User u) => Iscritto(u)["tessera_fidelity_movimenti"] as JsonArray ?? (JsonArray)(Iscritto(u)["tessera_fidelity_movimenti"] = new JsonArray());

	/// <summary>A prize won, still to hand over until its pick-up date is set.</summary>
	static JsonNode PrizeJson(JsonNode m)
	{
		var c = (JsonObject)CreditMovementJson(m);
		c["variazione_testo"] = (string)m["variazione_testo"] ?? (string)m["note"];
		c["data_ritiro"] ??= "0000-00-00 00:00:00";
		return c;
	}

	/// <summary>A customer as the admin's pages read it (Clienti).</summary>
	JsonObject AdminCustomerJson(User u)
	{
		var card = S.CardOf(u);
		var nascita = u.Fields.GetValueOrDefault("12") ?? "";
		return new JsonObject
		{
			["id"] = u.Id, ["id_cliente"] = u.Id, ["id_attivita"] = ActivityId, ["nome_attivita"] = S.Activity["nome"]?.ToString(),
			["nome"] = u.Nome, ["cognome"] = u.Cognome, ["nome_utente"] = u.Nome, ["cognome_utente"] = u.Cognome, ["email"] = u.Email,
			["telefono"] = u.Telefono, ["cellulare"] = u.Telefono, ["customer_code"] = u.CustomerCode, ["codice_amico"] = u.CustomerCode,
			["app_valid"] = S.Sessions.ContainsValue(u.Id) ? "1" : "0", ["can_edit"] = true,
			["gestione_credito"] = true, ["gestione_crediti"] = (bool?)Iscritto(u)["gestione_crediti"] ?? false, ["gestione_buono_spesa"] = true, ["tessera_punti_edit"] = true,
			["has_tessera_punti"] = (bool?)Iscritto(u)["has_tessera_punti"] ?? false,
			["valore_credito"] = Euro(CreditOf(u)), ["crediti"] = Iscritto(u)["crediti"]?.ToString() ?? "0",
			["tessera_fidelity"] = Iscritto(u)["tessera_fidelity"]?.DeepClone(), ["tessera_fidelity_movimenti"] = Iscritto(u)["tessera_fidelity_movimenti"]?.DeepClone(), ["compleanno"] = nascita, ["data_nascita"] = nascita,
			["is_compleanno"] = nascita.Length == 10 && nascita[5..] == DateTime.Now.ToString("MM-dd"),
			["data_associazione"] = card.DataAssociazione, ["data_ultima_attivita"] = CreditMovementList(u).Select(m => m?["data"]?.ToString()).Concat(PrizeList(u).Select(m => m?["data"]?.ToString())).DefaultIfEmpty(card.DataAssociazione).Max(StringComparer.Ordinal),
			["num_figli"] = 0,
			["campi"] = Array(S.MissingFields.OfType<JsonObject>().Select(d => (JsonNode)new JsonObject
			{
				["id"] = d["id"]?.DeepClone(), ["campo"] = d["intestazione"]?.DeepClone(), ["tipo"] = d["tipo"]?.DeepClone(),
				["risposta"] = u.Fields.GetValueOrDefault(d["id"]?.ToString() ?? ""),
			})),
			["movimenti"] = Array(CreditMovementList(u).Select(CreditMovementJson)), ["premi"] = Array(PrizeList(u).Select(PrizeJson)),
			["movimenti_crediti"] = Array((Iscritto(u)["movimenti_crediti"] as JsonArray ?? new JsonArray()).Select(CreditMovementJson)),
			["spese"] = Array(card.Spese.OrderByDescending(x => x.Data, StringComparer.Ordinal).Select(x => (JsonNode)new JsonObject
			{
				["id"] = x.Id, ["data"] = x.Data, ["id_attivita"] = ActivityId, ["id_cliente"] = u.Id, ["id_utente"] = u.Id,
				["spesa"] = x.Importo.ToString("0.00", CultureInfo.InvariantCulture), ["note"] = x.Note, ["name_modified"] = x.NameModified, ["numero"] = x.Id, ["punti"] = x.Punti.ToString(),
			})),
		};
	}

	static bool CustomerMatches(User u, string q) =>
		new[] { u.Nome, u.Cognome, u.Nome + " " + u.Cognome, u.Email, u.CustomerCode, u.Telefono }.Any(f => f?.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) == true);

	/// <summary>customer_code: the customer of a card's code; customer_id: one customer; otherwise a segment of the list, searched (ricerca) and filtered (filtro "miei": the customers this admin registered).</summary>
	JsonObject CustomersList()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		List<User> list;
		if (Get("customer_code") is { } code)
			list = AdminCustomers.Where(u => string.Equals(u.CustomerCode, code.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
		else if (Get("customer_id") is { } id)
			list = AdminCustomers.Where(u => u.Id == id).ToList();
		else
		{
			var all = AdminCustomers.Where(u => Blank(Get("ricerca")) || CustomerMatches(u, Get("ricerca")))
				.Where(u => Get("filtro") != "miei" || S.CustomersCreatedBy.GetValueOrDefault(u.Id) == U.Id)
				.OrderBy(u => u.Cognome).ThenBy(u => u.Nome).ToList();
			int.TryParse(Get("segmento"), out var seg);
			list = all.Skip(Math.Max(seg, 0) * S.CustomerSegmentSize).Take(S.CustomerSegmentSize).ToList();
			return Ok(new() { ["clienti"] = Array(list.Select(u => (JsonNode)AdminCustomerJson(u))), ["results_loaded"] = list.Count, ["num_clienti"] = all.Count, ["gestione_credito"] = true, ["gestione_crediti"] = false });
		}
		return Ok(new() { ["clienti"] = Array(list.Select(u => (JsonNode)AdminCustomerJson(u))), ["results_loaded"] = list.Count, ["num_clienti"] = list.Count, ["gestione_credito"] = true, ["gestione_crediti"] = false });
	}

	JsonObject CreditReply(User u)
	{
		var c = AdminCustomerJson(u);
		return Ok(new()
		{
			["valore_credito"] = c["valore_credito"]?.DeepClone(), ["crediti"] = c["crediti"]?.DeepClone(), ["movimenti_updated"] = c["movimenti"]?.DeepClone(),
			["movimenti_crediti_updated"] = c["movimenti_crediti"]?.DeepClone(),
			["tessera_fidelity"] = c["tessera_fidelity"]?.DeepClone(), ["tessera_fidelity_movimenti"] = c["tessera_fidelity_movimenti"]?.DeepClone(), ["success_punti"] = 1, ["alert"] = 0,
		});
	}

	static bool AdminAmount(string s, out decimal v) =>
		decimal.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out v) && v >= 0;

	/// <summary>check: the customer of a typed code; modifica_credito: adds (mode add) or takes (remove) value from the credit and records the spend
	/// (importo_dovuto), with the points it earns on the customer's card; taking more than the balance asks first (alert) unless skip_check; undo_movimento: reverses a movement.</summary>
	JsonObject CustomerCredit()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		switch (Action)
		{
			case "check":
				var found = AdminCustomers.FirstOrDefault(u => !Blank(Get("codice")) && string.Equals(u.CustomerCode, Get("codice").Trim(), StringComparison.OrdinalIgnoreCase));
				return found == null ? Error("Nessun cliente trovato con questo codice", "unknown_customer") : Ok(new() { ["cliente"] = AdminCustomerJson(found) });
			case "modifica_credito":
				var u = AdminCustomers.FirstOrDefault(x => x.Id == Get("customer_id"));
				if (u == null) return Error("Cliente non trovato", "unknown_customer");
				if (Get("mode") is not ("add" or "remove")) return Error("Operazione non valida");
				if (!AdminAmount(Get("value"), out var value) || !AdminAmount(Get("importo_dovuto") ?? "0", out var dovuto) || !AdminAmount(Get("importo_versato") ?? "0", out var versato))
					return Error("Importo non valido", "invalid_amount");
				var card = S.CardOf(u);
				var remove = Get("mode") == "remove";
				if (remove && value > CreditOf(u) && Get("skip_check") != "true")
					return Ok(new() { ["alert"] = 1, ["alert_text"] = $"Il credito del cliente ({Euro(CreditOf(u))} €) è inferiore all'importo da scalare ({Euro(value)} €). Vuoi procedere comunque?" });
				if (value == 0 && dovuto == 0) return Error("Importo non valido", "invalid_amount");
				if (value > 0)
				{
					var change = remove ? -value : value;
					Iscritto(u)["valore_credito"] = (CreditOf(u) + change).ToString("0.00", CultureInfo.InvariantCulture);
					CreditMovementList(u).Insert(0, new JsonObject
					{
						["id"] = S.NewAdminId(), ["data"] = Now(), ["id_attivita"] = ActivityId, ["id_cliente"] = u.Id, ["causale"] = remove ? "SCARICO" : "CARICO",
						["variazione"] = change.ToString("0.00", CultureInfo.InvariantCulture), ["note"] = Get("note"), ["name_modified"] = AdminName, ["stornato"] = "0",
					});
				}
				int? guadagnati = null, netti = null;
				if (dovuto > 0)
				{
					var spesa = new Spending { Id = S.NewAdminId(), Importo = dovuto, Data = Now(), Note = Get("note"), NameModified = AdminName };
					card.Spese.Add(spesa);
					// the card the customer holds earns a point for every euro_punti euros spent, as far as the business's points availability goes
					if (CardOf(u) is { } tessera && Dec(tessera["euro_punti"]) is > 0 and var euroPunti)
					{
						guadagnati = (int)Math.Floor(dovuto / euroPunti);
						netti = spesa.Punti = Math.Min(guadagnati.Value, S.PuntiDisponibili ?? int.MaxValue);
						S.PuntiDisponibili -= netti;
						tessera["punti"] = (Int(tessera["punti"]) + spesa.Punti).ToString();
						CardMovementList(u).Insert(0, new JsonObject { ["data"] = spesa.Data, ["id_amico"] = "0", ["id_tessera"] = tessera["id"]?.DeepClone(), ["punti"] = netti.ToString(), ["spesa"] = dovuto.ToString("0.00", CultureInfo.InvariantCulture), ["note"] = Get("note"), ["vis_spesa"] = true });
					}
				}
				var reply = CreditReply(u);
				if (netti != null)
				{
					reply["punti_guadagnati"] = guadagnati.ToString(); reply["punti_guadagnati_netti"] = netti.ToString(); reply["punti_disponibili"] = S.PuntiDisponibili?.ToString();
				}
				return reply;
			case "undo_movimento":
				var owner = AdminCustomers.FirstOrDefault(x => CreditMovementList(x).Any(m => m?["id"]?.ToString() == Get("id_movimento")));
				if (owner == null) return Error("Movimento non trovato", "404");
				var mov = (JsonObject)CreditMovementList(owner).First(m => m?["id"]?.ToString() == Get("id_movimento"));
				if ((string)mov["stornato"] == "1") return Error("Movimento già stornato", "already_undone");
				mov["stornato"] = "1"; mov["name_storno"] = AdminName; mov["data_storno"] = Now();
				Iscritto(owner)["valore_credito"] = (CreditOf(owner) - Dec(mov["variazione"])).ToString("0.00", CultureInfo.InvariantCulture);
				return CreditReply(owner);
		}
		return UnknownAction();
	}

	/// <summary>Hands a won prize over to the customer: its pick-up date is set once.</summary>
	JsonObject HandOverPrize()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		var mov = S.Iscritti.Values.SelectMany(i => i["premi"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(m => m["id"]?.ToString() == Get("id_mov"));
		if (mov == null) return Error("Premio non trovato", "404");
		if (!Blank((string)mov["data_ritiro"]) && (string)mov["data_ritiro"] != "0000-00-00 00:00:00") return Error("Premio già consegnato", "already_delivered");
		mov["data_ritiro"] = Now();
		return Ok(new() { ["data"] = (string)mov["data_ritiro"] });
	}

	/// <summary>activate_gift_card: a card not active yet gets its value and its customer.</summary>
	JsonObject GiftCardActivate()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		if (Action != "activate_gift_card") return UnknownAction();
		var card = S.GiftCards.FirstOrDefault(g => string.Equals(g.Codice, Get("card")?.Trim(), StringComparison.OrdinalIgnoreCase));
		if (card == null) return Error("Gift Card non riconosciuta", "unknown_card");
		if (card.Attiva) return Error("Questa Gift Card è già attiva", "already_active");
		if (!AdminAmount(Get("value"), out var v) || v <= 0) return Error("Importo non valido", "invalid_amount");
		if (!AdminCustomers.Any(u => u.Id == Get("customer_id"))) return Error("Cliente non trovato", "unknown_customer");
		card.Attiva = true; card.Valore = v; card.IdCliente = Get("customer_id");
		return Ok();
	}

	/// <summary>get_data: the fields of a new customer; save_data: adds the customer (name, email, "campo_{id}" answers) or changes it (id_cliente);
	/// save_file / modify_files: a document of a field of that customer.</summary>
	JsonObject NewCustomer()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		var defs = S.MissingFields.OfType<JsonObject>().ToList();
		switch (Action)
		{
			case "get_data":
				return Ok(new() { ["campi_richiesti"] = Array(defs.Select(d => d.DeepClone())), ["valori_condizionali_campi"] = new JsonArray() });
			case "save_data":
				string email = Get("email")?.Trim();
				if (Blank(Get("nome")) || Blank(Get("cognome"))) return Error("Inserisci nome e cognome del cliente", "missing_field");
				if (Blank(email) || !email.Contains('@')) return Error("Email non valida", "invalid_email");
				var u = S.Users.FirstOrDefault(x => x.Id == Get("id_cliente") && !x.IsAdmin);
				if (S.Users.Any(x => x != u && SameEmail(x, email))) return Error("Email già registrata", "email_exists");
				if (u == null)
				{
					var id = (S.Users.Select(x => int.TryParse(x.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString();
					S.Users.Add(u = new User { Id = id, CustomerCode = "C" + id.PadLeft(5, '0') });
					S.CustomersCreatedBy[id] = U.Id;
					S.CardOf(u).DataAssociazione = Now();
				}
				u.Nome = Get("nome").Trim(); u.Cognome = Get("cognome").Trim(); u.Email = email;
				foreach (var d in defs)
					if (Get("campo_" + d["id"]) is { } v)
						u.Fields[d["id"].ToString()] = v;
				if (u.Fields.GetValueOrDefault("11") is { } tel) u.Telefono = tel;
				return Ok(new() { ["id_cliente"] = u.Id });
			case "save_file":
			case "modify_files":
				var owner = S.Users.FirstOrDefault(x => x.Id == Get("id_cliente") && !x.IsAdmin);
				if (Action == "save_file" && owner == null) return Error("Cliente non trovato", "unknown_customer");
				if (owner != null && Get("id_campo") is { } campo && (Get("file") ?? Get("filenames")) is { } f)
					owner.Fields[campo.Replace("campo_", "")] = Action == "save_file" ? f : "";
				return Ok(new() { ["id_cliente"] = owner?.Id ?? Get("id_cliente") });
		}
		return UnknownAction();
	}

	/// <summary>The received contacts: the seed's, then the forms sent from the app (id "s" + their id), newest first.</summary>
	List<ReceivedForm> ReceivedContacts()
	{
		var sent = S.FormsSent.Select(f => new ReceivedForm
		{
			Id = "s" + f.Id, IdForm = f.IdForm, IdCliente = S.FindUser(f.Viewer)?.Id, Valori = f.Valori,
			Data = S.FormsSentDates.TryGetValue(f.Id, out var d) ? d : S.FormsSentDates[f.Id] = Now(),
		});
		return S.ReceivedForms.Concat(sent).OrderByDescending(f => f.Data, StringComparer.Ordinal).ToList();
	}

	JsonObject ReceivedFormJson(ReceivedForm f)
	{
		var u = S.FindUser(f.IdCliente);
		return new JsonObject
		{
			["id"] = f.Id, ["id_form_iscritto"] = f.Id, ["id_form"] = f.IdForm, ["id_attivita"] = ActivityId, ["id_cliente"] = f.IdCliente,
			["titolo"] = Form(f.IdForm)?["titolo"]?.DeepClone(), ["data"] = f.Data, ["letto"] = S.FormsRead.Contains(f.Id) ? "1" : "0",
			["nome"] = u?.Nome, ["cognome"] = u?.Cognome, ["email"] = u?.Email,
		};
	}

	/// <summary>get_forms_inviate: the received contacts (of one customer with id_cliente); get_form_detail: one of them with its answers, which is then read.</summary>
	JsonObject ReceivedFormsApi()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		switch (Action)
		{
			case "get_forms_inviate":
				var list = ReceivedContacts().Where(f => Blank(Get("id_cliente")) || f.IdCliente == Get("id_cliente"));
				return Ok(new() { ["forms_inviate"] = Array(list.Select(f => (JsonNode)ReceivedFormJson(f))) });
			case "get_form_detail":
				var form = ReceivedContacts().FirstOrDefault(f => f.Id == Get("id_form_iscritto"));
				if (form == null) return Error("Contatto non trovato", "404");
				S.FormsRead.Add(form.Id);
				var u = S.FindUser(form.IdCliente);
				var campi = (Form(form.IdForm)?["campi"] as JsonArray ?? new()).OfType<JsonObject>().Select(d =>
				{
					var c = (JsonObject)d.DeepClone();
					c["risposta"] = form.Valori.GetValueOrDefault(d["id"]?.ToString() ?? "");
					return (JsonNode)c;
				});
				return Ok(new()
				{
					["detail"] = new JsonObject
					{
						["form"] = ReceivedFormJson(form), ["campi"] = Array(campi), ["id"] = u?.Id, ["nome"] = u?.Nome, ["cognome"] = u?.Cognome,
						["nome_utente"] = u?.Nome, ["cognome_utente"] = u?.Cognome, ["email"] = u?.Email, ["telefono"] = u?.Telefono, ["customer_code"] = u?.CustomerCode,
					},
				});
		}
		return UnknownAction();
	}

	/// <summary>get_users: the business's staff (its admins) with their last access ("in linea" while a session is open).</summary>
	JsonObject StaffUsers()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		if (Action != "get_users") return UnknownAction();
		return Ok(new()
		{
			["utenti"] = Array(S.Users.Where(u => u.IsAdmin).OrderBy(u => u.Cognome).Select(u => (JsonNode)new JsonObject
			{
				["id"] = u.Id, ["id_attivita"] = ActivityId, ["nome"] = u.Nome, ["cognome"] = u.Cognome, ["email"] = u.Email, ["user"] = u.Email,
				["last_login"] = S.Sessions.ContainsValue(u.Id) ? "in linea" : S.LastLogins.GetValueOrDefault(u.Id) ?? "mai",
			})),
		});
	}

	// ---- chats ----

	string NameOf(string id) => S.FindUser(id) is { } u ? (u.Nome + " " + u.Cognome).Trim() : "Ospite";

	JsonNode Utente(User u) => new JsonObject
	{
		["id"] = u.Id, ["user"] = u.Email, ["nome"] = u.Nome, ["cognome"] = u.Cognome, ["nome_utente"] = u.Nome, ["cognome_utente"] = u.Cognome,
	};

	JsonArray Utenti(IEnumerable<string> ids) => Array(ids.Select(S.FindUser).Where(u => u != null).Select(Utente));
	IEnumerable<string> StaffIds => S.Users.Where(u => u.IsAdmin).Select(u => u.Id);

	/// <summary>Messages after last_message, or the last limit before oldest_id (older pages), oldest first.</summary>
	List<ChatMessage> Page(ChatThread t, int limit)
	{
		IEnumerable<ChatMessage> list = t.Messaggi;
		if (!Blank(Get("oldest_id"))) return list.Where(m => string.CompareOrdinal(m.Data, Get("oldest_id")) < 0).TakeLast(limit).ToList();
		if (!Blank(Get("last_message"))) return list.Where(m => string.CompareOrdinal(m.Data, Get("last_message")) > 0).ToList();
		return list.TakeLast(limit).ToList();
	}

	/// <summary>A message as the chat pages read it; recipient as seen by the reader (the admin's pages draw "iscritto" as their own side).</summary>
	JsonNode MessageJson(ChatThread t, ChatMessage m, string recipient) => new JsonObject
	{
		["id"] = m.Id, ["id_attivita"] = ActivityId, ["indice_sede"] = "0", ["id_utente"] = m.Mittente, ["id_iscritto"] = t.Cliente, ["id_room"] = t.Id,
		["recipient"] = recipient, ["tipo"] = m.Tipo, ["testo"] = m.Testo, ["_data"] = m.Data, ["file"] = m.File, ["preview"] = m.File, ["nome_allegato"] = m.File,
		["previewbox"] = m.File != null && S.PublicFiles.ContainsKey(m.File) ? S.PublicUrl + "/files/" + m.File : null,
		["letto"] = m.LettoDa.Any(x => x != m.Mittente) ? "1" : "0", ["letto_crm"] = m.LettoDa.Any(x => x != m.Mittente) ? "1" : "0", ["nome_sede"] = S.Activity["nome"]?.ToString(), ["nome"] = NameOf(m.Mittente),
	};

	ChatMessage AddMessage(ChatThread t, string mittente, string recipient, string testo, string tipo = "testo", string file = null)
	{
		var m = new ChatMessage { Id = S.NewAdminId(), Data = StampAfter(t.Messaggi.Count > 0 ? t.Messaggi[^1].Data : null), Mittente = mittente, Recipient = recipient, Testo = testo, Tipo = tipo, File = file };
		m.LettoDa.Add(mittente);
		t.Messaggi.Add(m);
		return m;
	}

	/// <summary>A file sent (send_media): its kind from the file name.</summary>
	string MediaKind(string file) => file == null ? null : System.IO.Path.GetExtension(file).ToLowerInvariant() switch
	{
		".jpg" or ".jpeg" or ".png" or ".gif" or ".heic" => "image", ".m4a" or ".mp3" or ".aac" or ".wav" => "audio", _ => "media",
	};

	string SentFile => P.Where(kv => kv.Key is not ("action" or "token" or "device" or "testo") && kv.Value != null && kv.Value.Contains('.') && kv.Value == System.IO.Path.GetFileName(kv.Value) && MediaKind(kv.Value) != "media").Select(kv => kv.Value).FirstOrDefault()
		?? Get("file") ?? Get("media");

	/// <summary>The customer chat of id_iscritto (a user), or of a guest's session.</summary>
	ChatThread CustomerThread(bool create)
	{
		var cliente = !Blank(Get("id_iscritto")) && Get("id_iscritto") != "0" ? Get("id_iscritto") : Blank(Get("sessione_cliente")) ? null : "d:" + Get("sessione_cliente");
		if (cliente == null) return null;
		var t = S.Chats.FirstOrDefault(c => c.Tipo == "cliente" && c.Cliente == cliente);
		if (t == null && create) S.Chats.Add(t = new ChatThread { Id = S.NewAdminId(), Cliente = cliente });
		return t;
	}

	/// <summary>The business's side of the customer chats (api_azienda_chat.php).</summary>
	JsonObject AdminCustomerChat()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		var colleghi = Utenti(StaffIds.Where(id => id != U.Id));
		if (Action == "get_chats")
			return Ok(new()
			{
				["assegnabile_a"] = colleghi,
				["chats"] = Array(S.Chats.Where(c => c.Tipo == "cliente" && !c.Archiviata && c.Messaggi.Count > 0).OrderByDescending(c => c.Messaggi[^1].Data, StringComparer.Ordinal).Select(c => (JsonNode)new JsonObject
				{
					["id"] = c.Id, ["id_chat"] = "", ["id_attivita"] = ActivityId, ["indice_sede"] = "0", ["sede"] = S.Activity["nome"]?.ToString(),
					["nome"] = NameOf(c.Cliente) + (c.Chiusa ? " (chiusa)" : ""), ["testo"] = c.Messaggi[^1].Testo ?? c.Messaggi[^1].File, ["data"] = c.Messaggi[^1].Data[..16],
					["non_letti"] = c.Messaggi.Count(m => m.Recipient == "reception" && !m.LettoDa.Any(x => S.FindUser(x)?.IsAdmin == true)),
					["id_iscritto"] = c.Cliente.StartsWith("d:") ? "0" : c.Cliente, ["sessione_cliente"] = c.Cliente.StartsWith("d:") ? c.Cliente[2..] : "",
				})),
			});
		var t = CustomerThread(Action is "send_message" or "send_media");
		if (Action is "get_messages" && t == null)
			return Ok(new() { ["messages"] = new JsonArray(), ["limit_number"] = 20, ["bannato"] = "0", ["gestione_credito"] = true, ["assegnabile_a"] = colleghi, ["utenti_assegnati"] = new JsonArray() });
		if (t == null) return Error("Conversazione non trovata", "404");
		switch (Action)
		{
			case "get_messages":
				var page = Page(t, 20);
				foreach (var m in t.Messaggi) m.LettoDa.Add(U.Id);
				return Ok(new()
				{
					["messages"] = Array(page.Select(m => MessageJson(t, m, m.Recipient))), ["limit_number"] = 20, ["bannato"] = t.Bannato ? "1" : "0",
					["gestione_credito"] = !t.Cliente.StartsWith("d:"), ["utenti_assegnati"] = Utenti(t.Assegnati), ["assegnabile_a"] = colleghi,
				});
			case "send_message":
			case "send_media":
				var file = Action == "send_media" ? SentFile : null;
				if (Action == "send_message" ? Blank(Get("testo")) : file == null) return Error("Scrivi un messaggio", "empty_message");
				var sent = AddMessage(t, U.Id, "iscritto", Get("testo"), Action == "send_media" ? MediaKind(file) : "testo", file);
				t.Chiusa = false; t.Archiviata = false;
				return Ok(new() { ["data"] = sent.Data, ["id_chat"] = "", ["utenti_assegnati"] = Utenti(t.Assegnati) });
			case "chiudi_chat": t.Chiusa = true; return Ok();
			case "assegna":
				if (S.FindUser(Get("id_utente_selected")) is not { IsAdmin: true } a) return Error("Utente non trovato", "404");
				t.Assegnati = new() { a.Id };
				return Ok();
			case "banna_chat": t.Bannato = Get("valore") == "1"; return Ok();
			case "archive_chat": t.Archiviata = true; return Ok();
			case "delete_chat": S.Chats.Remove(t); return Ok();
		}
		return UnknownAction();
	}

	/// <summary>The customer's side of the chat with the business (api_chat.php): a guest's is kept by device.</summary>
	JsonObject CustomerChat()
	{
		if (BadToken) return InvalidLogin();
		var cliente = U?.Id ?? "d:" + Get("device");
		var tipo = CustomerChatTipo();
		var t = S.Chats.FirstOrDefault(c => c.Tipo == tipo && c.Cliente == cliente);
		switch (Action)
		{
			case "get_chats": return CustomerChats(cliente);
			case "get_messages":
				var page = t == null ? new List<ChatMessage>() : Page(t, 20);
				if (t != null) foreach (var m in t.Messaggi) m.LettoDa.Add(cliente);
				return Ok(new()
				{
					["messages"] = Array(page.Select(m => MessageJson(t, m, m.Recipient))), ["titolo_finestra"] = CustomerChatTitolo(tipo),
					["show_chiudi"] = false, ["dai_voto"] = false, ["limit_number"] = 20, ["messaggi_preimpostati"] = false,
				});
			case "send_message":
			case "send_media":
				if (t?.Bannato == true) return Error("Non puoi più inviare messaggi in questa chat", "banned");
				var file = Action == "send_media" ? KeepFile(SentFile) : null;
				if (Action == "send_message" ? Blank(Get("testo")) : file == null) return Error("Scrivi un messaggio", "empty_message");
				if (t == null) S.Chats.Add(t = new ChatThread { Id = S.NewAdminId(), Tipo = tipo, Cliente = cliente });
				var sent = AddMessage(t, cliente, "reception", Get("testo"), Action == "send_media" ? MediaKind(file) : "testo", file);
				t.Chiusa = false; t.Archiviata = false;
				return Ok(new() { ["data"] = sent.Data, ["id_chat"] = "" });
			case "chiudi_chat":
				if (t == null) return Error("Conversazione non trovata", "404");
				t.Chiusa = true;
				return Ok();
		}
		return UnknownAction();
	}

	/// <summary>A chat among users (staff or community) the viewer takes part in: id_chat, or a new one with id_utente_selected when create.</summary>
	ChatThread GroupThread(string tipo, bool create)
	{
		var t = S.Chats.FirstOrDefault(c => c.Tipo == tipo && c.Id == Get("id_chat") && c.Partecipanti.Contains(U.Id));
		if (t == null && create && (Blank(Get("id_chat")) || Get("id_chat") == "0") && S.FindUser(Get("id_utente_selected")) is { } other && other != U)
		{
			t = S.Chats.FirstOrDefault(c => c.Tipo == tipo && c.Partecipanti.Count == 2 && c.Partecipanti.Contains(U.Id) && c.Partecipanti.Contains(other.Id));
			if (t == null) S.Chats.Add(t = new ChatThread { Id = S.NewAdminId(), Tipo = tipo, Partecipanti = { U.Id, other.Id }, RichiestaDa = U.Id });
		}
		return t;
	}

	string GroupTitle(ChatThread t) => t.NomeGruppo ?? string.Join(", ", t.Partecipanti.Where(p => p != U.Id).Select(NameOf));

	JsonObject GroupMessages(ChatThread t, IEnumerable<string> invitabili)
	{
		var page = Page(t, 20);
		foreach (var m in t.Messaggi) m.LettoDa.Add(U.Id);
		return Ok(new()
		{
			["messages"] = Array(page.Select(m => MessageJson(t, m, m.Mittente == U.Id ? "iscritto" : "utente"))), ["limit_number"] = 20, ["bannato"] = "0",
			["partecipanti"] = Utenti(t.Partecipanti), ["utenti_invitabili"] = Utenti(invitabili), ["utenti_assegnati"] = Utenti(t.Partecipanti),
			["nome_gruppo"] = t.NomeGruppo, ["assegnabile_a"] = Utenti(invitabili),
		});
	}

	JsonArray GroupList(string tipo) => Array(S.Chats.Where(c => c.Tipo == tipo && c.Partecipanti.Contains(U.Id)).OrderByDescending(c => c.Messaggi.Select(m => m.Data).DefaultIfEmpty("").Max(StringComparer.Ordinal), StringComparer.Ordinal)
		.Select(c => (JsonNode)new JsonObject
		{
			["id"] = c.Id, ["id_chat"] = c.Id, ["id_attivita"] = ActivityId, ["nome"] = GroupTitle(c), ["sede"] = "",
			["testo"] = c.Messaggi.Count == 0 ? "" : c.Messaggi[^1].Testo ?? c.Messaggi[^1].File, ["data"] = c.Messaggi.Count == 0 ? "" : c.Messaggi[^1].Data[..16],
			["non_letti"] = c.Messaggi.Count(m => !m.LettoDa.Contains(U.Id)),
		}));

	/// <summary>The staff's chats (api_azienda_chat_admin.php): get_chats, get_messages, send_message / send_media (a new chat with id_utente_selected), invita (a colleague joins; nome_gruppo names the group).</summary>
	JsonObject StaffChat()
	{
		if (U == null) return InvalidLogin();
		if (!U.IsAdmin) return Error("Non autorizzato", "not_admin");
		if (Action == "get_chats")
			return Ok(new() { ["chats"] = GroupList("staff"), ["assegnabile_a"] = Utenti(StaffIds.Where(id => id != U.Id)) });
		var t = GroupThread("staff", Action is "send_message" or "send_media");
		if (t == null) return Action == "get_messages" && (Blank(Get("id_chat")) || Get("id_chat") == "0")
			? Ok(new() { ["messages"] = new JsonArray(), ["limit_number"] = 20, ["partecipanti"] = new JsonArray(), ["utenti_invitabili"] = Utenti(StaffIds.Where(id => id != U.Id)) })
			: Error("Conversazione non trovata", "404");
		var invitabili = StaffIds.Where(id => !t.Partecipanti.Contains(id));
		switch (Action)
		{
			case "get_messages":
				return GroupMessages(t, invitabili);
			case "send_message":
			case "send_media":
				var file = Action == "send_media" ? SentFile : null;
				if (Action == "send_message" ? Blank(Get("testo")) : file == null) return Error("Scrivi un messaggio", "empty_message");
				var sent = AddMessage(t, U.Id, "utente", Get("testo"), Action == "send_media" ? MediaKind(file) : "testo", file);
				return Ok(new() { ["data"] = sent.Data, ["id_chat"] = t.Id, ["partecipanti"] = Utenti(t.Partecipanti), ["utenti_invitabili"] = Utenti(invitabili), ["utenti_assegnati"] = Utenti(t.Partecipanti) });
			case "invita":
				if (S.FindUser(Get("id_utente_selected")) is not { IsAdmin: true } u) return Error("Utente non trovato", "404");
				if (t.Partecipanti.Contains(u.Id)) return Error("L'utente partecipa già alla conversazione", "already_in");
				t.Partecipanti.Add(u.Id);
				if (!Blank(Get("nome_gruppo"))) t.NomeGruppo = Get("nome_gruppo").Trim();
				return Ok();
		}
		return UnknownAction();
	}

	/// <summary>The customers' community chats (api_chat_community_clienti.php): the first message asks for friendship, which the other user
	/// accepts (update_friendship value 1) or declines (0); the one who asked waits (status 3), the other is asked (2), declined chats are closed (4).</summary>
	JsonObject CommunityChat()
	{
		if (U == null) return InvalidLogin();
		if (Action == "get_chats") return Ok(new() { ["chats"] = GroupList("community") });
		var t = GroupThread("community", Action is "send_message" or "send_media");
		if (t == null) return Action == "get_messages" && (Blank(Get("id_chat")) || Get("id_chat") == "0")
			? Ok(new() { ["messages"] = new JsonArray(), ["limit_number"] = 20, ["friendship_status"] = new JsonObject { ["status"] = "0" } })
			: Error("Conversazione non trovata", "404");
		string Status() => t.Amicizia == "2" ? (t.RichiestaDa == U.Id ? "3" : "2") : t.Amicizia;
		switch (Action)
		{
			case "get_messages":
				var r = GroupMessages(t, new string[0]);
				r["friendship_status"] = new JsonObject { ["status"] = Status(), ["status_message"] = Status() == "2" ? NameOf(t.RichiestaDa) + " vuole entrare in contatto con te" : null };
				return r;
			case "send_message":
			case "send_media":
				if (t.Amicizia == "4") return Error("La richiesta di contatto è stata rifiutata", "declined");
				var file = Action == "send_media" ? SentFile : null;
				if (Action == "send_message" ? Blank(Get("testo")) : file == null) return Error("Scrivi un messaggio", "empty_message");
				var sent = AddMessage(t, U.Id, "utente", Get("testo"), Action == "send_media" ? MediaKind(file) : "testo", file);
				return Ok(new() { ["data"] = sent.Data, ["id_chat"] = t.Id });
			case "update_friendship":
				if (Get("value") == "1" && Status() != "2") return Error("Nessuna richiesta da accettare", "no_request");
				t.Amicizia = Get("value") == "1" ? "1" : "4";
				return Ok();
		}
		return UnknownAction();
	}
}
