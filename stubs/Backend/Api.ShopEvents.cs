// Stand-in of the app's backend for local runs and tests: event invitations (api_user_invite_event.php, the invited order of api_order_list.php), events and their galleries (api_evento.php), table check-in and check-out (api_user_tavolo.php) and the table's cart.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	InvitoEvento InvitoOf(string code) => Blank(code) ? null : S.InvitiEvento.FirstOrDefault(i => string.Equals(i.Codice, code.Trim(), StringComparison.OrdinalIgnoreCase));

	ShopOrder ConfirmedOrder(string id) => S.Orders.FirstOrDefault(o => o.Id == id && o.Stato != "carrello");

	string NomeDi(string viewer) => S.FindUser(viewer) is { } u ? (u.Nome + " " + u.Cognome).Trim() : null;

	/// <summary>verify_code: the invitation and the event it is to; activate_link: the user joins its participants (active=1) or leaves them.</summary>
	JsonObject UserInviteEvent()
	{
		if (BadToken || U == null) return Error("Accedi per accettare l'invito", "invalid_login");
		var inv = InvitoOf(Get("code"));
		var order = inv == null ? null : ConfirmedOrder(inv.IdPrenotazione);
		if (inv == null || !inv.Attivo || order == null) return Error("Il codice dell'invito non è valido", "invalid_code");
		if (order.Viewer == U.Id) return Error("Non puoi accettare un invito al tuo evento", "own_invite");
		var line = order.Lines.FirstOrDefault();
		var giorno = line?.DataServizio ?? Day(order.DataRichiesta);
		switch (Action)
		{
			case "verify_code":
				return Ok(new()
				{
					["id_prenotazione"] = order.Id, ["cliente"] = NomeDi(order.Viewer), ["prodotto"] = line?.Nome, ["data"] = giorno, ["date"] = giorno,
					["hour"] = S.Eventi.FirstOrDefault(e => e.IdPrenotazioneProdotto == line?.Id)?.Orario, ["campi"] = new JsonArray(),
				});
			case "activate_link":
				if (Get("active") == "1") { if (!inv.Partecipanti.Contains(U.Id)) inv.Partecipanti.Add(U.Id); }
				else inv.Partecipanti.Remove(U.Id);
				return Ok(new() { ["id_prenotazione"] = order.Id });
		}
		return UnknownAction();
	}

	/// <summary>The users invited to an order who accepted.</summary>
	IEnumerable<string> Invitati(ShopOrder o) => S.InvitiEvento.Where(i => i.IdPrenotazione == o.Id).SelectMany(i => i.Partecipanti).Distinct();

	/// <summary>api_order_list.php with id_invito: the order the user accepted an invitation to, as its guests see it.</summary>
	JsonObject InvitoOrder()
	{
		if (BadToken || U == null) return InvalidLogin();
		var o = ConfirmedOrder(Get("id_invito"));
		if (o == null || !Invitati(o).Contains(U.Id)) return Ok(new() { ["prenotazioni"] = new JsonArray() });
		var j = OrderJson(o);
		j["id_cliente"] = o.Viewer;
		j["cliente"] = NomeDi(o.Viewer);
		j["conto_prodotti"] = o.Lines.Count;
		return Ok(new() { ["prenotazioni"] = new JsonArray(j) });
	}

	/// <summary>The event of a booked line, if the viewer is its host or one of its guests.</summary>
	(ShopOrder order, OrderLine line) EventoOf(string id)
	{
		var order = S.Orders.FirstOrDefault(o => o.Stato != "carrello" && o.Lines.Any(l => l.Id == id));
		if (order == null || U == null || order.Viewer != U.Id && !Invitati(order).Contains(U.Id)) return (null, null);
		return (order, order.Lines.First(l => l.Id == id));
	}

	JsonObject FotoJson(FotoEvento f, int i) => new()
	{
		["id"] = f.Id, ["numero"] = i + 1, ["file"] = f.File, ["path"] = f.Path, ["foto"] = f.Path, ["preview"] = f.Path, ["previewBig"] = f.Path, ["previewMini"] = f.Path,
		["didascalia"] = NomeDi(f.Autore), ["show"] = true,
	};

	/// <summary>get: the event (product, day, hour, the host's answers, the guests); get_galleria_foto: its photos; send_foto: a photo (multipart "media") added by the host or a guest.</summary>
	JsonObject EventoApi()
	{
		if (BadToken || U == null) return InvalidLogin();
		var id = Get("id_prenotazione_prodotto");
		var (order, line) = EventoOf(id);
		if (line == null) return Error("Evento non trovato", "404");
		var ev = S.Eventi.FirstOrDefault(e => e.IdPrenotazioneProdotto == id);
		if (ev == null) S.Eventi.Add(ev = new Evento { IdPrenotazioneProdotto = id });
		switch (Action)
		{
			case "get":
				var host = S.FindUser(order.Viewer);
				return Ok(new()
				{
					["evento"] = new JsonObject
					{
						["prodotto"] = line.Nome, ["nome_utente"] = host?.Nome, ["cognome_utente"] = host?.Cognome,
						["data_servizio"] = line.DataServizio ?? Day(order.DataRichiesta), ["orario"] = ev.Orario ?? order.DataRichiesta?.Substring(11, 5),
						["campi"] = ev.Campi.DeepClone(),
						["invitati"] = Array(Invitati(order).Select(S.FindUser).Where(u => u != null)
							.Select(u => (JsonNode)new JsonObject { ["id"] = u.Id, ["nome_utente"] = u.Nome, ["cognome_utente"] = u.Cognome })),
					},
				});
			case "get_galleria_foto":
				return Ok(new() { ["immagini"] = Array(ev.Foto.Select((f, i) => (JsonNode)FotoJson(f, i))) });
			case "send_foto":
				var file = Get("media");
				if (Blank(file) || Blank(Get("file:" + file))) return Error("Nessuna foto ricevuta", "no_file");
				var n = S.Eventi.SelectMany(e => e.Foto).Select(f => f.Id).DefaultIfEmpty().Max() + 1;
				ev.Foto.Add(new FotoEvento { Id = n, File = file, Path = "https://baraurora.console.example/eventi/" + id + "/" + n + "_" + file, Autore = U.Id, Dati = Get("file:" + file) });
				return Ok();
		}
		return UnknownAction();
	}

	Tavolo TavoloOf(string id) => S.Tavoli.FirstOrDefault(t => t.Id == id);

	JsonObject TavoloJson(SessioneTavolo s) => new()
	{
		["id"] = s.IdTavolo, ["numero"] = TavoloOf(s.IdTavolo)?.Numero, ["id_attivita"] = ActivityId, ["nome_attivita"] = S.Activity["nome"]?.ToString(),
		["sessione_tavolo"] = s.Id, ["PeopleNumber"] = s.Clienti.Count,
	};

	/// <summary>get_table_info: whether the table asks a password; table_checkin: the viewer sits at the table (its open session, or a new one);
	/// table_checkout: the viewer leaves it; print_comanda: the session's orders not sent yet go to the kitchen.</summary>
	JsonObject UserTavolo()
	{
		if (BadToken) return InvalidLogin();
		var mine = S.TavoloDi(Viewer);
		switch (Action)
		{
			case "get_table_info":
				var t = TavoloOf(Get("table_id"));
				if (t == null) return Error("Tavolo non trovato", "404");
				return Ok(new() { ["password"] = S.PasswordTavoli.ContainsKey(t.Id) ? "1" : "", ["logo"] = S.Activity["logo"]?.ToString() });
			case "table_checkin":
				t = TavoloOf(Get("id_table"));
				if (t == null) return Error("Tavolo non trovato", "404");
				if (S.PasswordTavoli.TryGetValue(t.Id, out var pwd) && pwd != Get("password")) return Error("La password del tavolo non è corretta", "wrong_password");
				var nome = U == null ? Get("nome")?.Trim() : NomeDi(U.Id);
				if (Blank(nome)) return Error("Specifica un nome", "missing_name");
				mine?.Clienti.Remove(Viewer);
				if (mine != null && mine.Clienti.Count == 0) S.SessioniTavolo.Remove(mine);
				var s = S.SessioniTavolo.FirstOrDefault(x => x.IdTavolo == t.Id);
				if (s == null) S.SessioniTavolo.Add(s = new SessioneTavolo { Id = "T" + t.Id + "-" + DateTime.Now.ToString("yyyyMMddHHmmss"), IdTavolo = t.Id });
				s.Clienti[Viewer] = nome;
				return Ok(new() { ["tavolo"] = TavoloJson(s) });
			case "table_checkout":
				if (mine == null) return Error("Non sei seduto a nessun tavolo", "not_at_table");
				mine.Clienti.Remove(Viewer);
				if (mine.Clienti.Count == 0) S.SessioniTavolo.Remove(mine);
				return Ok();
			case "print_comanda":
				if (mine == null || mine.Id != Get("sessione_tavolo")) return Error("Non sei seduto a questo tavolo", "not_at_table");
				var nuovi = mine.Ordini.Except(mine.Comande).ToList();
				if (nuovi.Count == 0) return Error("Nessun ordine da inviare in cucina", "nothing_to_send");
				mine.Comande.AddRange(nuovi);
				return Ok(new() { ["tavolo"] = TavoloJson(mine) });
		}
		return UnknownAction();
	}

	/// <summary>The cart of a viewer sitting at a table: an order confirmed there joins the table's orders and starts its time to add more; while that time lasts
	/// the cart is to be confirmed and sent to the kitchen (da_confermare), after it the cart is the last order, paid at the till. The reply tells the app the table.</summary>
	JsonObject TableCart(JsonObject reply)
	{
		var s = S.TavoloDi(Viewer);
		if (s == null || (int?)reply["success"] != 1) return reply;
		var aperto = s.Chiusura == null || string.CompareOrdinal(s.Chiusura, Now()) > 0;
		if (Action == "confirm_order" && (string)reply["id_prenotazioni_pagamenti"] is { } id)
		{
			s.Ordini.Add(id);
			s.Chiusura ??= DateTime.Now.AddMinutes(S.MinutiTavolo).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
		if (reply["prenotazioni"] is JsonObject p && p["prodotti"] is JsonArray { Count: > 0 }) p["da_confermare"] = aperto;
		reply["IsCustomerOfTable"] = true;
		reply["CustomerOfTable"] = TavoloJson(s);
		reply["table_closing_date"] = s.Chiusura;
		return reply;
	}

	/// <summary>The app's configuration tells whether the viewer sits at a table, and until when the table's cart is open.</summary>
	void TableConfiguration(JsonObject c)
	{
		var s = S.TavoloDi(Viewer);
		c["is_table_customer"] = s != null;
		c["customer_table"] = s == null ? null : TavoloJson(s);
		c["table_closing_date"] = s?.Chiusura;
	}
}
