// Stand-in of the app's backend for local runs and tests: the account's endpoints (registration with its code, password reset, membership, picture, deletion, credit transfer, properties, settings, a form's files and totals).
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	static string Key(string email) => email?.Trim().ToLowerInvariant();

	/// <summary>register: as Register, but with reg_confirm the new user gets a code by e-mail and no session; send_code: a new code; validate_code: the code's user is confirmed and logged in.</summary>
	JsonObject Registration()
	{
		switch (Action)
		{
			case "register":
				var r = Register();
				if ((int)r["success"] == 1 && (bool?)S.Configuration["reg_confirm"] == true)
				{
					S.Sessions.Remove((string)r["token"]);
					r.Remove("token");
					S.RegistrationCodes[Key(Get("email"))] = NewCode();
				}
				return r;
			case "send_code":
				if (!S.RegistrationCodes.ContainsKey(Key(Get("email")) ?? "")) return Error("Nessuna registrazione da validare per questa email", "unknown_email");
				S.RegistrationCodes[Key(Get("email"))] = NewCode();
				return Ok();
			case "validate_code":
				var email = S.RegistrationCodes.FirstOrDefault(c => !Blank(Get("code")) && c.Value == Get("code").Trim()).Key;
				var user = S.Users.FirstOrDefault(u => SameEmail(u, email));
				if (user == null) return Error("Codice non valido", "invalid_code");
				S.RegistrationCodes.Remove(email);
				return Ok(new() { ["token"] = S.Login(user), ["user"] = UserJson(user) });
		}
		return Register();
	}

	string NewCode() => Random.Shared.Next(100000, 1000000).ToString();

	/// <summary>A known address gets a new password by mail; an unknown one is an error.</summary>
	JsonObject ResetPassword()
	{
		var u = S.Users.FirstOrDefault(x => SameEmail(x, Get("email")));
		if (u == null) return Error("Email non registrata", "unknown_email");
		u.Password = Guid.NewGuid().ToString("N")[..8];
		S.PasswordResets.Add(u.Email);
		return Ok();
	}
}

partial class Api
{
	JsonObject PictureJson(string file) => new() { ["file"] = file, ["path"] = "/public/profili/" + file, ["preview"] = "/public/profili/" + file, ["previewBig"] = "/public/profili/" + file, ["previewMini"] = "/public/profili/" + file };

	/// <summary>The user's data, with their membership (card, credit, movements, prizes, gift cards) and picture.</summary>
	JsonObject AccountData()
	{
		var r = UserData();
		if (U == null) return r;
		var iscritto = (JsonObject)r["iscritto"];
		if (S.Iscritti.TryGetValue(U.Id, out var mine))
			foreach (var kv in mine) iscritto[kv.Key] = kv.Value?.DeepClone();
		CardData(iscritto);
		if (S.ProfilePictures.TryGetValue(U.Id, out var pic))
			((JsonObject)r["user"])["profile_picture"] = PictureJson(pic);
		return r;
	}

	/// <summary>The file sent as "media" becomes the user's picture.</summary>
	JsonObject ProfilePicture()
	{
		if (U == null) return InvalidLogin();
		if (Blank(Get("media"))) return Error("Nessuna immagine ricevuta", "no_file");
		S.ProfilePictures[U.Id] = Get("media");
		return Ok(new() { ["new_picture"] = PictureJson(Get("media")) });
	}

	/// <summary>The user, their sessions and membership are removed.</summary>
	JsonObject DeleteAccount()
	{
		if (U == null) return InvalidLogin();
		S.Users.Remove(U);
		foreach (var t in S.Sessions.Where(s => s.Value == U.Id).Select(s => s.Key).ToList()) S.Sessions.Remove(t);
		S.Iscritti.Remove(U.Id);
		return Ok();
	}

	static double Num(JsonNode n) => double.TryParse(n?.ToString().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
	static string Euro(double d) => d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

	JsonObject Membership(User u)
	{
		if (!S.Iscritti.TryGetValue(u.Id, out var m))
			S.Iscritti[u.Id] = m = new JsonObject { ["gestione_credito"] = true, ["valore_credito"] = "0.00", ["movimenti"] = new JsonArray() };
		return m;
	}

	void AddMovement(User u, double value, string causale, string note, string nameModified = null, string giftCode = null)
	{
		var m = Membership(u);
		m["valore_credito"] = Euro(Num(m["valore_credito"]) + value);
		CreditMovementList(u).Insert(0, new JsonObject
		{
			["id"] = Guid.NewGuid().ToString("N")[..8], ["data"] = Now(), ["id_attivita"] = ActivityId, ["id_cliente"] = u.Id,
			["causale"] = causale, ["variazione"] = Euro(value), ["note"] = note, ["name_modified"] = nameModified,
			["id_transfer"] = giftCode == null ? null : "0", ["gift_code"] = giftCode,
		});
	}

	/// <summary>get_customer: the customer of a code (not oneself); transfer_credit: moves credit to that customer, or with customer_id 0 into a gift code.</summary>
	JsonObject CreditTransfer()
	{
		if (U == null) return InvalidLogin();
		switch (Action)
		{
			case "verify_link":
			case "activate_link":
				return CreditLink();
			case "get_customer":
				var c = S.Users.FirstOrDefault(u => u != U && !Blank(Get("customer_code")) && string.Equals(u.CustomerCode, Get("customer_code").Trim(), StringComparison.OrdinalIgnoreCase));
				if (c == null) return Error("Cliente non trovato", "404");
				return Ok(new() { ["clienti"] = new JsonArray(new JsonObject { ["id"] = c.Id, ["id_cliente"] = c.Id, ["nome"] = c.Nome, ["cognome"] = c.Cognome, ["nome_utente"] = c.Nome, ["cognome_utente"] = c.Cognome, ["email"] = c.Email }) });
			case "transfer_credit":
				var value = Num(Get("value"));
				var credit = Num(Membership(U)["valore_credito"]);
				if (value <= 0) return Error("Importo non valido", "invalid_value");
				if (value > credit + 0.001) return Error("Credito insufficiente", "no_credit");
				if (Get("customer_id") is null or "0")
				{
					var code = "GIFT" + Random.Shared.Next(1000, 10000);
					AddMovement(U, -value, "SCARICO_USER", Get("note"), giftCode: code);
					var gifts = Membership(U)["gift_cards"] as JsonArray ?? (JsonArray)(Membership(U)["gift_cards"] = new JsonArray());
					gifts.Insert(0, ((JsonArray)Membership(U)["movimenti"])[0].DeepClone());
					return Ok(new() { ["gift_code"] = code });
				}
				var to = S.FindUser(Get("customer_id"));
				if (to == null || to == U) return Error("Cliente non trovato", "404");
				AddMovement(U, -value, "SCARICO_USER", Get("note"), to.Nome + " " + to.Cognome);
				AddMovement(to, value, "CARICO_USER", Get("note"), U.Nome + " " + U.Cognome);
				return Ok();
		}
		return UnknownAction();
	}
}

partial class Api
{
	Zona ZonaOf(string tipo, string id) => S.Zone.FirstOrDefault(z => z.Tipo == tipo && z.Id == id);

	JsonNode ImmobileJson(Immobile i) => new JsonObject
	{
		["id"] = i.Id, ["indirizzo"] = i.Indirizzo, ["id_provincia"] = i.IdProvincia, ["id_comune"] = i.IdComune, ["id_cap"] = i.IdCap,
		["sigla"] = i.IdProvincia, ["comune"] = ZonaOf("comune", i.IdComune)?.Nome, ["cap"] = ZonaOf("cap", i.IdCap)?.Nome,
		["n_camere"] = i.NCamere, ["n_bagni"] = i.NBagni, ["attivo"] = i.Attivo,
		["link_sito_1"] = i.LinkSito1, ["link_1"] = i.Link1, ["link_sito_2"] = i.LinkSito2, ["link_2"] = i.Link2,
	};

	/// <summary>The property's form: its values, with the towns of the chosen province and the postcodes of the chosen town.</summary>
	JsonObject ImmobileForm(Immobile i)
	{
		JsonObject Text(string id, string label, string value, bool required) =>
			new() { ["id"] = id, ["opzione"] = label, ["selezione"] = "text", ["obbligatorio"] = required ? "1" : "0", ["valore"] = value, ["valore_id"] = value };
		JsonObject Select(string id, string label, string tipo, string value) => new()
		{
			["id"] = id, ["opzione"] = label, ["selezione"] = "select", ["obbligatorio"] = "1",
			["valore"] = ZonaOf(tipo, value)?.Nome, ["valore_id"] = value,
			["valori"] = Array(S.Zone.Where(z => z.Tipo == tipo).Select(z => (JsonNode)new JsonObject { ["id"] = z.Id, ["valore"] = z.Nome, ["id_root"] = z.IdRoot, ["ammissibile"] = z.Ammissibile })),
		};
		var opzioni = new JsonArray(
			Text("indirizzo", "Indirizzo", i.Indirizzo, true),
			Select("id_provincia", "Provincia", "provincia", i.IdProvincia),
			Select("id_comune", "Comune", "comune", i.IdComune),
			Select("id_cap", "CAP", "cap", i.IdCap),
			Text("n_camere", "Numero camere", i.NCamere, true),
			Text("n_bagni", "Numero bagni", i.NBagni, true),
			Text("link_sito_1", "Sito 1 (Booking, Airbnb)", i.LinkSito1, false),
			Text("link_1", "Link 1", i.Link1, false),
			Text("link_sito_2", "Sito 2 (Booking, Airbnb)", i.LinkSito2, false),
			Text("link_2", "Link 2", i.Link2, false));
		var comune = ZonaOf("comune", i.IdComune);
		return Ok(new() { ["opzioni_destinazione"] = opzioni, ["opzioni_height_destinazione"] = opzioni.Count * 60, ["disabled"] = comune != null && !comune.Ammissibile });
	}

	Immobile ImmobileFromForm(Immobile i)
	{
		i.Indirizzo = Get("indirizzo") ?? i.Indirizzo;
		i.IdProvincia = Get("id_provincia");
		// a town outside the province, or a postcode outside the town, is dropped
		i.IdComune = ZonaOf("comune", Get("id_comune"))?.IdRoot == i.IdProvincia ? Get("id_comune") : null;
		i.IdCap = ZonaOf("cap", Get("id_cap"))?.IdRoot == i.IdComune ? Get("id_cap") : null;
		i.NCamere = Get("n_camere"); i.NBagni = Get("n_bagni");
		i.LinkSito1 = Get("link_sito_1"); i.Link1 = Get("link_1"); i.LinkSito2 = Get("link_sito_2"); i.Link2 = Get("link_2");
		return i;
	}

	/// <summary>get_immobili: the user's properties; get_immobile: one's form (empty for a new one); refresh: the form again for the values chosen so far; save: adds or changes one.</summary>
	JsonObject Immobili()
	{
		if (U == null) return InvalidLogin();
		var mine = S.Immobili.FirstOrDefault(i => i.IdUtente == U.Id && i.Id == Get("id_immobile"));
		switch (Action)
		{
			case "get_immobili":
				return Ok(new() { ["immobili"] = Array(S.Immobili.Where(i => i.IdUtente == U.Id).Select(ImmobileJson)) });
			case "get_immobile":
				if (!Blank(Get("id_immobile")) && mine == null) return Error("Immobile non trovato", "404");
				return ImmobileForm(mine ?? new Immobile());
			case "refresh":
				return ImmobileForm(ImmobileFromForm(new Immobile()));
			case "save":
				if (!Blank(Get("id_immobile")) && mine == null) return Error("Immobile non trovato", "404");
				var i = ImmobileFromForm(new Immobile());
				if (Blank(i.Indirizzo) || i.IdProvincia == null || i.IdComune == null || i.IdCap == null) return Error("Indica indirizzo, provincia, comune e CAP", "missing_field");
				if (Blank(i.Link1) && Blank(i.Link2)) return Error("Specifica almeno un link di Booking o di Airbnb", "missing_link");
				if (mine == null)
				{
					i.Id = (S.Immobili.Select(x => int.TryParse(x.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString();
					i.IdUtente = U.Id;
					S.Immobili.Add(i);
				}
				else
				{
					i.Id = mine.Id; i.IdUtente = U.Id;
					S.Immobili[S.Immobili.IndexOf(mine)] = i;
				}
				return Ok();
		}
		return UnknownAction();
	}
}

partial class Api
{
	/// <summary>get: a switch per category and for the news (on until turned off); save: stores the switches sent ("true"/"false").</summary>
	JsonObject UserSettings()
	{
		if (BadToken) return InvalidLogin();
		if (!S.Settings.TryGetValue(Viewer, out var mine)) S.Settings[Viewer] = mine = new();
		bool On(string tag) => !mine.TryGetValue(tag, out var on) || on;
		switch (Action)
		{
			case "get":
				return Ok(new()
				{
					["categorie"] = Array(S.Categories.Select(c => (JsonNode)new JsonObject
					{
						["id"] = c.Id, ["id_attivita"] = ActivityId, ["nome"] = c.Nome, ["nome_it"] = c.Nome, ["notifiche_abilitate"] = On("categoria_" + c.Id) ? 1 : 0,
					})),
					["news"] = new JsonArray(new JsonObject { ["id_attivita"] = ActivityId, ["id_iscritto"] = U?.Id, ["notifica"] = On("news") ? "1" : "0" }),
					["community"] = new JsonArray(),
				});
			case "save":
				foreach (var kv in P.Where(kv => kv.Key == "news" || kv.Key.StartsWith("categoria_")))
					mine[kv.Key] = kv.Value == "true";
				return Ok();
		}
		return UnknownAction();
	}
}

partial class Api
{
	/// <summary>
	/// The form's own actions besides save: save_file keeps the file sent as "media" for field id_campo of the form sent (id_form_iscritti);
	/// modify_files drops the files named; calcola_totale: the numeric fields' values times their price.
	/// </summary>
	JsonObject FormFiles()
	{
		if (BadToken) return InvalidLogin();
		var f = Form(Get("id_form"));
		if (f == null) return Error("Form non trovata", "404");
		var campi = (f["campi"] as JsonArray ?? new()).OfType<JsonObject>().ToList();
		// the file fields are tagged "campo_{id}"
		var idCampo = Get("id_campo")?.Replace("campo_", "");
		switch (Action)
		{
			case "save_file":
				var sent = S.FormsSent.FirstOrDefault(s => s.Id == Get("id_form_iscritti") && s.Viewer == Viewer);
				if (sent == null) return Error("Form non trovata", "404");
				if (!campi.Any(c => c["id"]?.ToString() == idCampo)) return Error("Campo non trovato", "404");
				if (Blank(Get("media"))) return Error("Nessun file ricevuto", "no_file");
				var key = sent.Id + "|" + idCampo;
				if (!S.FormFiles.TryGetValue(key, out var files)) S.FormFiles[key] = files = new();
				files.Add(Get("media"));
				return Ok(new() { ["id_form_iscritti"] = sent.Id });
			case "modify_files":
				var names = (Get("filenames") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				foreach (var kv in S.FormFiles.Where(kv => kv.Key.EndsWith("|" + idCampo)))
					kv.Value.RemoveAll(n => names.Contains(n));
				return Ok();
			case "calcola_totale":
			case "calcola_totale_impianto":
			case "calcola_totale_batteria":
				double total = 0;
				foreach (var c in campi.Where(c => (string)c["campo_logico"] == "numerico" && c["prezzo"] != null))
					total += Num(Get("campo_" + c["id"])) * Num(c["prezzo"]);
				return Ok(new() { ["totale"] = Euro(total) });
		}
		return UnknownAction();
	}
}

partial class Api
{
	/// <summary>get_address: the address of the business's venue nearest to the lat/lng the device sends.</summary>
	JsonObject Geocoding()
	{
		if (Action != "get_address") return UnknownAction();
		double lat = Num(Get("lat")), lng = Num(Get("lng"));
		if (Blank(Get("lat")) || Blank(Get("lng")) || Math.Abs(lat) > 90 || Math.Abs(lng) > 180) return Error("Posizione non disponibile", "no_location");
		var sede = (S.Activity["sedi"] as JsonArray ?? new()).OfType<JsonObject>()
			.OrderBy(x => Math.Pow(Num(x["lat"]) - lat, 2) + Math.Pow(Num(x["lng"]) - lng, 2)).FirstOrDefault();
		if (sede == null) return Error("Indirizzo non trovato", "404");
		return Ok(new()
		{
			["geocoding"] = new JsonObject
			{
				["address"] = sede["via"]?.DeepClone(), ["via"] = sede["via"]?.DeepClone(), ["cap"] = sede["cap"]?.DeepClone(), ["citta"] = sede["citta"]?.DeepClone(),
				["provincia"] = sede["provincia"]?.DeepClone(), ["address_formatted"] = sede["indirizzo_completo"]?.DeepClone(), ["lat"] = Get("lat"), ["lng"] = Get("lng"),
			},
		});
	}
}
