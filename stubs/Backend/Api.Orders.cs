// Stand-in of the app's backend for local runs and tests: the admin's orders (list, calendar, detail, status, payments, tracking, closing fields), tables, till queue and attendance.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	/// <summary>Null when the caller is an admin; otherwise the refusal to send.</summary>
	JsonObject NotAdmin() => U == null ? InvalidLogin() : !U.IsAdmin ? Error("Non autorizzato", "not_admin") : null;

	/// <summary>The customers' orders the business sees (not the carts still open).</summary>
	IEnumerable<ShopOrder> BusinessOrders => S.Orders.Where(o => o.Stato != "carrello");

	ShopOrder OrderOf(string id) => BusinessOrders.FirstOrDefault(o => o.Id == id);

	/// <summary>The order and line of a line id.</summary>
	(ShopOrder, OrderLine) LineOf(string id) =>
		BusinessOrders.SelectMany(o => o.Lines.Select(l => (o, l))).FirstOrDefault(x => x.l.Id == id);

	JsonObject Stato(string testo) => S.StatiPrenotazione.OfType<JsonObject>().FirstOrDefault(s => (string)s["stato"] == testo);

	/// <summary>The day a line is served on: its booked day, else the day the order came in.</summary>
	static string ServiceDay(ShopOrder o, OrderLine l) => l.DataServizio ?? Day(o.DataRichiesta);

	JsonNode OperatorJson(JsonNode op, IEnumerable<string> chosen)
	{
		var c = (JsonObject)op.DeepClone();
		c["nome_utente"] ??= (string)op["nome"];
		c["cognome_utente"] ??= (string)op["cognome"];
		c["id_operatore"] = chosen.Contains((string)op["id"]) ? (string)op["id"] : null;
		return c;
	}

	JsonNode AdminLineJson(ShopOrder o, OrderLine l)
	{
		var la = S.AdminOf(o).Righe[l.Id];
		var ops = ShopOf(S.Products.FirstOrDefault(p => p.Id == l.IdProdotto) ?? new Product { Id = l.IdProdotto }).Operatori;
		var chosen = (l.IdOperatore ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		return new JsonObject
		{
			["id"] = l.Id, ["id_prenotazione"] = o.Id, ["indice"] = l.Id, ["id_prodotto"] = l.IdProdotto, ["nome"] = l.Nome, ["qta"] = l.Qta.ToString(),
			["prezzo"] = Money(l.Prezzo), ["totale"] = Money(l.Prezzo * l.Qta).ToString(CultureInfo.InvariantCulture),
			["stato"] = la.Stato, ["stato_testo"] = la.StatoTesto, ["cambio_stato"] = 1, ["data_servizio"] = l.DataServizio, ["codice_prenotazione"] = l.Codice,
			["has_closing_fields"] = S.CampiChiusura.Count > 0,
			["operatori"] = Array(ops.Where(op => chosen.Contains((string)op["id"])).Select(op => OperatorJson(op, chosen))),
			["operatori_select"] = Array(ops.Select(op => OperatorJson(op, chosen))),
		};
	}

	/// <summary>An order as the admin's pages read it (Reservation).</summary>
	JsonObject ReservationJson(ShopOrder o)
	{
		var a = S.AdminOf(o);
		var cliente = S.FindUser(o.Viewer);
		double tot = Money(o.Totale), netto = Money(o.DaPagare);
		var luogo = Campi(o.IdCap, o.IdComune, o.IdProvincia);
		var metodo = S.PaymentMethods.OfType<JsonObject>().FirstOrDefault(m => (string)m["id"] == o.IdPagamento);
		return new JsonObject
		{
			["id"] = o.Id, ["id_attivita"] = ActivityId, ["id_cliente"] = o.Viewer, ["last_insert"] = o.Viewer, ["progressivo"] = o.Id,
			["data_richiesta"] = o.DataRichiesta, ["data_inserimento"] = o.DataRichiesta,
			["stato_testo"] = a.StatoTesto, ["letto"] = a.Letto ? "1" : "0", ["background_colore"] = a.Letto ? "#FFFFFF" : "#F8F8FA", ["cambio_stato"] = 1, ["show_price"] = true, ["can_edit_campi"] = true,
			["num_prodotti"] = o.Lines.Count, ["prezzo"] = tot.ToString(CultureInfo.InvariantCulture), ["totale"] = tot, ["totale_dapagare"] = tot,
			["coupon"] = o.Coupon, ["sconto_coupon_netto"] = Money(o.ScontoCoupon), ["totale_dapagare_netto_agg"] = netto,
			["pagato"] = o.Pagato ? "1" : "0", ["saldato"] = o.Pagato, ["vis_pagamenti"] = true, ["metodo"] = (string)metodo?["metodo"],
			["pagamenti"] = new JsonArray(new JsonObject
			{
				["id"] = o.Id, ["pagato"] = o.Pagato ? "1" : "0", ["importo"] = netto.ToString(CultureInfo.InvariantCulture), ["id_metodo"] = o.IdPagamento,
				["metodo"] = (string)metodo?["metodo"] ?? "Pagamento in sede", ["gateway"] = (string)metodo?["gateway"], ["data"] = o.DataRichiesta,
			}),
			["consegna"] = o.Indirizzo != null ? 1 : 0, ["destinatario_consegna"] = o.Destinatario, ["indirizzo_consegna"] = o.Indirizzo, ["data_consegna"] = o.DataConsegna,
			["provincia_consegna"] = (string)luogo[0]["valore"], ["comune_consegna"] = (string)luogo[1]["valore"], ["cap_consegna"] = (string)luogo[2]["valore"],
			["iscritto"] = cliente == null ? null : AdminCustomerJson(cliente),
			["prodotti"] = Array(o.Lines.Select(l => AdminLineJson(o, l))),
			["edit_tracking"] = true, ["is_agente"] = 0,
			["tracking"] = Array(a.Tracking.Select(t => (JsonNode)new JsonObject
			{
				["id"] = t.Id, ["testo"] = t.Testo, ["data"] = t.Data, ["solo_operatori"] = t.SoloOperatori ? "1" : "0",
				["utente"] = new JsonObject { ["nome_utente"] = S.FindUser(t.IdUtente)?.Nome, ["cognome_utente"] = S.FindUser(t.IdUtente)?.Cognome },
				["allegati"] = Array(t.Allegati.Select(f => (JsonNode)new JsonObject { ["valore"] = f, ["file"] = "https://console.example/tracking/" + f })),
			})),
		};
	}

	/// <summary>A block of the agenda as a row of the day's list.</summary>
	JsonNode BloccoJson(BloccoAgenda b) => new JsonObject
	{
		["id"] = "b" + b.Id, ["tipo"] = "blocco", ["data_inizio"] = b.DataInizio, ["data_fine"] = b.DataFine, ["motivazione"] = b.Motivazione,
		["id_cliente"] = b.IdUtente, ["last_insert"] = b.IdUtente,
		["iscritto"] = S.FindUser(b.IdUtente) is { } u ? new JsonObject { ["id"] = u.Id, ["nome_utente"] = u.Nome, ["cognome_utente"] = u.Cognome } : null,
	};

	static IEnumerable<string> Days(string from, string to)
	{
		if (Day(from) is not { } f) yield break;
		var d = DateTime.ParseExact(f, "yyyy-MM-dd", CultureInfo.InvariantCulture);
		var end = Day(to) is { } t ? DateTime.ParseExact(t, "yyyy-MM-dd", CultureInfo.InvariantCulture) : d;
		for (int i = 0; d <= end && i < 366; d = d.AddDays(1), i++)
			yield return d.ToString("yyyy-MM-dd");
	}

	JsonObject Reservations(IEnumerable<JsonNode> list) => Ok(new() { ["prenotazioni"] = Array(list), ["stati_prenotazione"] = S.StatiPrenotazione.DeepClone() });

	/// <summary>api_azienda_prenotazioni_v3.php: the orders (a segment, one by id_order, a customer's), the month's marks and a day's list of the calendar,
	/// the closing fields of a line, the tables and a table's orders grouped by session.</summary>
	JsonObject PrenotazioniV3()
	{
		if (NotAdmin() is { } no) return no;
		switch (Action)
		{
			case "get_reservation_list":
				if (Get("id_order") is { } idOrder)
				{
					if (OrderOf(idOrder) is not { } one) return Error("Ordine non trovato", "404");
					S.AdminOf(one).Letto = true;
					return Reservations(new[] { (JsonNode)ReservationJson(one) });
				}
				int.TryParse(Get("segmento"), out var seg);
				var all = BusinessOrders.Where(o => Blank(Get("id_cliente")) || o.Viewer == Get("id_cliente"))
					.OrderByDescending(o => o.DataRichiesta, StringComparer.Ordinal).ToList();
				return Reservations(all.Skip(Math.Max(seg, 0) * 10).Take(10).Select(o => (JsonNode)ReservationJson(o)));
			case "get_reservation_list_for_calendar":
				var month = $"{Get("year_selected")}-{Get("month_selected")}-";
				var marks = BusinessOrders.SelectMany(o => o.Lines.Select(l => (day: ServiceDay(o, l), tipo: l.DataServizio != null ? "prenotazione" : "ordine")))
					.Concat(S.Blocchi.SelectMany(b => Days(b.DataInizio, b.DataFine).Select(d => (day: d, tipo: "blocco"))))
					.Where(x => x.day?.StartsWith(month) == true);
				return Ok(new() { ["prenotazioni"] = Array(marks.Select(x => (JsonNode)new JsonObject { ["data_servizio"] = x.day, ["tipo"] = x.tipo })) });
			case "get_reservation_list_for_day":
				var day = Day(Get("day_selected"));
				if (day == null) return Error("Giorno non valido");
				return Reservations(S.Blocchi.Where(b => Days(b.DataInizio, b.DataFine).Contains(day)).Select(BloccoJson)
					.Concat(BusinessOrders.Where(o => o.Lines.Any(l => ServiceDay(o, l) == day)).Select(o => (JsonNode)ReservationJson(o))));
			case "get_closing_fields_list":
			case "get_closing_fields_edit":
				var (order, line) = LineOf(Get("id_prenotazione_prodotto"));
				if (line == null) return Error("Prodotto non trovato", "404");
				var answers = S.AdminOf(order).Righe[line.Id].Chiusura;
				return Ok(new()
				{
					["campi_chiusura"] = Array(S.CampiChiusura.OfType<JsonObject>().Select(f =>
					{
						var c = (JsonObject)f.DeepClone();
						c["risposta"] = answers.GetValueOrDefault((string)f["id"]);
						return (JsonNode)c;
					})),
					["can_edit_campi_final"] = true, ["id_prenotazione"] = order.Id, ["indice"] = line.Id, ["intestazione"] = "Chiusura " + line.Nome, ["valori_condizionali_campi"] = new JsonArray(),
				});
			case "get_table_list":
				return Ok(new()
				{
					["tavoli"] = Array(S.Tavoli.Select(t => (JsonNode)new JsonObject
					{
						["id"] = t.Id, ["numero"] = t.Numero, ["id_attivita"] = ActivityId, ["nome_attivita"] = S.Activity["nome"]?.ToString(), ["PeopleNumber"] = t.Posti,
					})),
				});
			case "get_reservation_by_table":
				if (S.Tavoli.All(t => t.Id != Get("table_id"))) return Error("Tavolo non trovato", "404");
				var groups = BusinessOrders.Where(o => S.AdminOf(o).IdTavolo == Get("table_id")).GroupBy(o => Day(o.DataRichiesta))
					.OrderByDescending(g => g.Key, StringComparer.Ordinal);
				return Ok(new()
				{
					["prenotazioni_raggruppate"] = Array(groups.Select(g => (JsonNode)new JsonObject
					{
						["data_richiesta"] = g.Key, ["prenotazioni"] = Array(g.Select(o => (JsonNode)ReservationJson(o))),
					})),
				});
		}
		return UnknownAction();
	}

	/// <summary>The closing fields still to answer before a line is closed.</summary>
	List<JsonObject> MissingClosing(LineAdmin la) => S.CampiChiusura.OfType<JsonObject>()
		.Where(f => (string)f["obbligatorio"] == "1" && Blank(la.Chiusura.GetValueOrDefault((string)f["id"]))).ToList();

	static JsonObject StateError(string error, string code = "error")
	{
		var e = Error(error, code);
		e["campi_chiusura"] = new JsonArray();
		return e;
	}

	/// <summary>campo stato_testo: the order's status (or, with indice, a line's: only to a state its present one admits, and to "evasa" once the
	/// closing fields are answered); pagato_pagamento: the order paid; operatori: who serves a line.</summary>
	JsonObject AggiornaPrenotazione()
	{
		if (NotAdmin() is { } no) return StateError((string)no["error"], (string)no["error_code"]);
		switch (Get("campo"))
		{
			case "stato_testo":
				var o = OrderOf(Get("id_prenotazione"));
				if (o == null) return StateError("Ordine non trovato", "404");
				if (Stato(Get("valore")) is not { } stato) return StateError("Stato non valido", "invalid_state");
				var a = S.AdminOf(o);
				string testo = (string)stato["stato"], logico = (string)stato["stato_logico"];
				if (Blank(Get("indice")))
				{
					a.StatoTesto = testo;
					foreach (var r in a.Righe.Values) { r.StatoTesto = testo; r.Stato = logico; }
					return Ok(new() { ["id_prenotazione"] = o.Id });
				}
				if (!a.Righe.TryGetValue(Get("indice"), out var la)) return StateError("Prodotto non trovato", "404");
				var index = S.StatiPrenotazione.IndexOf(stato).ToString() + ",";
				var ammessi = (string)Stato(la.StatoTesto)?["stati_ammessi"] ?? "";
				if (!ammessi.Split(',').Contains(index.TrimEnd(','))) return StateError("Passaggio di stato non consentito", "state_not_allowed");
				if (logico == "evasa" && Get("skip_field_check") != "true" && MissingClosing(la).Count > 0)
				{
					var e = StateError("Compila i campi di chiusura", "closing_fields");
					e["campi_chiusura"] = Array(S.CampiChiusura.Select(f => f.DeepClone()));
					e["intestazione"] = "Chiusura " + o.Lines.First(l => l.Id == Get("indice")).Nome;
					e["id_prenotazione"] = o.Id;
					e["indice"] = Get("indice");
					return e;
				}
				la.StatoTesto = testo;
				la.Stato = logico;
				return Ok(new() { ["id_prenotazione"] = o.Id, ["indice"] = Get("indice") });
			case "pagato_pagamento":
				var paid = OrderOf(Get("id_prenotazione"));
				if (paid == null || Get("id_prenotazione_pagamento") != paid.Id) return StateError("Pagamento non trovato", "404");
				paid.Pagato = true;
				return Ok(new() { ["success_punti"] = 0 });
			case "operatori":
				var (_, line) = LineOf(Get("id_prenotazione_prodotto"));
				if (line == null) return StateError("Prodotto non trovato", "404");
				var ids = (Get("valore") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				line.IdOperatore = ids.Length == 0 ? null : string.Join(",", ids);
				return Ok();
		}
		return StateError("Campo non valido", "invalid_field");
	}

	/// <summary>_api_delete_reservation.php: the order is gone for the business and its customer.</summary>
	JsonObject DeleteReservation()
	{
		if (NotAdmin() is { } no) return no;
		if (OrderOf(Get("res_id")) is not { } o) return Error("Ordine non trovato", "404");
		S.Orders.Remove(o);
		S.OrdiniAdmin.Remove(o.Id);
		return Ok();
	}

	/// <summary>api_azienda_prenotazione_fields.php save: the answers (campo_{id}) to a line's closing fields; the required ones must be there.</summary>
	JsonObject ClosingFieldsSave()
	{
		if (NotAdmin() is { } no) return no;
		if (Action is "save_file" or "modify_files") return Ok();
		if (Action != "save") return UnknownAction();
		var o = OrderOf(Get("id_prenotazione"));
		if (o == null || !S.AdminOf(o).Righe.TryGetValue(Get("indice") ?? "", out var la)) return Error("Prodotto non trovato", "404");
		var answers = new Dictionary<string, string>(la.Chiusura);
		foreach (var f in S.CampiChiusura.OfType<JsonObject>())
			if (Get("campo_" + f["id"]) is { } v)
				answers[(string)f["id"]] = v;
		if (S.CampiChiusura.OfType<JsonObject>().FirstOrDefault(f => (string)f["obbligatorio"] == "1" && Blank(answers.GetValueOrDefault((string)f["id"]))) is { } gap)
			return Error("Compila il campo " + gap["intestazione"], "missing_field");
		la.Chiusura = answers;
		return Ok(new() { ["id_prenotazione"] = o.Id });
	}

	/// <summary>api_tracking.php: a new update of an order (testo, solo_operatori), its attachments, the mail that tells the customer, an attachment removed.</summary>
	JsonObject Tracking()
	{
		if (NotAdmin() is { } no) return no;
		TrackingEntry Entry() => S.OrdiniAdmin.Values.SelectMany(a => a.Tracking).FirstOrDefault(t => t.Id == Get("id_tracking"));
		switch (Action)
		{
			case "":
				var o = OrderOf(Get("id_prenotazione"));
				if (o == null) return Error("Ordine non trovato", "404");
				if (Blank(Get("testo"))) return Error("Scrivi il testo dell'aggiornamento", "missing_text");
				var t = new TrackingEntry { Id = S.NewOrdersId(), Testo = Get("testo").Trim(), Data = Now(), IdUtente = U.Id, SoloOperatori = Get("solo_operatori") is { } so && so.Contains("SI", StringComparison.OrdinalIgnoreCase) };
				S.AdminOf(o).Tracking.Add(t);
				return Ok(new() { ["id_tracking"] = t.Id });
			case "save_file":
				if (Entry() is not { } withFile) return Error("Aggiornamento non trovato", "404");
				if ((Get("file") ?? P.Values.LastOrDefault()) is { } name) withFile.Allegati.Add(name);
				return Ok(new() { ["id_tracking"] = withFile.Id });
			case "modify_files":
				return Ok();
			case "send_mail":
				if (Entry() is not { } sent) return Error("Aggiornamento non trovato", "404");
				sent.MailInviata = true;
				return Ok();
			case "delete_file":
				if (Entry() is not { } del || !del.Allegati.Remove(Get("file") ?? "")) return Error("Allegato non trovato", "404");
				return Ok();
		}
		return UnknownAction();
	}

	JsonNode CodaJson(QueueTicket t)
	{
		var u = S.FindUser(t.IdCliente);
		return new JsonObject
		{
			["id"] = t.Id, ["numero"] = t.Numero, ["in_coda"] = Flag(t, "in_coda"), ["tuo_turno"] = Flag(t, "tuo_turno"), ["in_gestione"] = Flag(t, "in_gestione"), ["gestito"] = Flag(t, "gestito"),
			["nome_utente"] = u?.Nome ?? "Ospite", ["cognome_utente"] = u?.Cognome ?? "",
		};
	}

	/// <summary>api_azienda_coda_casse.php: the tills; one till with its queue; the customers it is serving; a till opened or closed; the next customer called
	/// (the one at the till is then being served, the next is told over the socket); a customer served.</summary>
	JsonObject CodaCasseAdmin()
	{
		if (NotAdmin() is { } no) return no;
		if (Action == "get_casse")
			return Ok(new() { ["casse"] = Array(S.Casse.Select(c => (JsonNode)new JsonObject { ["id"] = c.Id, ["cassa"] = c.Nome, ["aperta"] = c.Aperta })) });
		var cassa = S.Casse.FirstOrDefault(c => c.Id == Get("id_cassa"));
		if (cassa == null) return Error("Cassa non trovata", "404");
		var mine = S.Queue.Where(t => t.Cassa == cassa.Nome);
		switch (Action)
		{
			case "get_cassa":
				var at = mine.LastOrDefault(t => t.Stato == "tuo_turno");
				return Ok(new()
				{
					["cassa"] = new JsonObject { ["id"] = cassa.Id, ["cassa"] = cassa.Nome, ["aperta"] = cassa.Aperta }, ["attivo_incassa"] = cassa.Aperta,
					["quanti_coda"] = S.Queue.Count(t => t.Stato == "in_coda").ToString(), ["quanti_gestione"] = mine.Count(t => t.Stato == "in_gestione").ToString(),
					["id_coda_next"] = at?.Id, ["cliente"] = at == null ? null : CodaJson(at),
				});
			case "get_gestione":
				return Ok(new() { ["code"] = Array(mine.Where(t => t.Stato == "in_gestione").Select(CodaJson)) });
			case "apri_cassa":
			case "chiudi_cassa":
				if (Action == "chiudi_cassa" && mine.Any(t => t.Stato is "tuo_turno" or "in_gestione"))
					return Error("Servi prima i clienti alla cassa", "customers_at_till");
				cassa.Aperta = Action == "apri_cassa";
				cassa.ApertaDa = cassa.Aperta ? U.Id : null;
				return Ok();
			case "chiama_successivo":
				if (!cassa.Aperta) return Error("La cassa è chiusa", "till_closed");
				foreach (var t in mine.Where(t => t.Stato == "tuo_turno").ToList())
					t.Stato = "in_gestione";
				var next = S.Queue.FirstOrDefault(t => t.Stato == "in_coda");
				if (next != null)
				{
					next.Stato = "tuo_turno";
					next.Cassa = cassa.Nome;
					S.PushTuoTurno(next.Id);
				}
				S.PushRefreshCoda();
				return Ok(new() { ["id_coda_next"] = next?.Id });
			case "gestito":
				var done = mine.FirstOrDefault(t => t.Id == Get("id_coda") && t.Stato is "in_gestione" or "tuo_turno");
				if (done == null) return Error("Cliente non trovato alla cassa", "404");
				done.Stato = "gestito";
				S.PushRefreshCoda();
				return Ok();
		}
		return UnknownAction();
	}

	/// <summary>api_azienda_get_ordinable_products.php: the categories (tipo categoria) or a category's products the admin can order for a customer, searched
	/// (ricerca), one segment at a time; product_code: the product of a scanned code.</summary>
	JsonObject OrdinableProducts()
	{
		if (NotAdmin() is { } no) return no;
		if (Get("product_code") is { } code)
		{
			if (!S.CodiciProdotto.TryGetValue(code.Trim(), out var id) || S.Products.All(p => p.Id != id)) return Error("Nessun prodotto con questo codice", "404");
			return Ok(new() { ["id_prodotto"] = id, ["id_variante"] = "1" });
		}
		bool Has(string s) => Blank(Get("ricerca")) || s?.Contains(Get("ricerca").Trim(), StringComparison.OrdinalIgnoreCase) == true;
		var list = Get("tipo") == "categoria"
			? S.Categories.Where(c => Has(c.Nome)).Select(c => (JsonNode)new JsonObject { ["id"] = c.Id, ["nome"] = c.Nome })
			: S.Products.Where(p => p.IdCategoria == Get("id_categoria") && Has(p.Nome)).Select(p => (JsonNode)new JsonObject { ["id"] = p.Id, ["nome"] = p.Nome, ["prezzo"] = Price(p) });
		int.TryParse(Get("segmento"), out var seg);
		return Ok(new() { ["products"] = Array(list.Skip(Math.Max(seg, 0) * 20).Take(20)) });
	}

	/// <summary>A staff member's attendance of today (User.Presenza): the times registered and which registration comes next.</summary>
	JsonObject PresenzaJson(User u)
	{
		var today = DateTime.Now.ToString("yyyy-MM-dd");
		if (!S.Presenze.TryGetValue(u.Id, out var p) || p.Data != today)
			S.Presenze[u.Id] = p = new PresenzaGiorno { Data = today };
		static double Hours(string from, string to) => from == null || to == null ? 0 : (TimeSpan.Parse(to) - TimeSpan.Parse(from)).TotalHours;
		bool openAm = p.InizioAm == null, closeAm = p.InizioAm != null && p.FineAm == null, openPm = p.FineAm != null && p.InizioPm == null, closePm = p.InizioPm != null && p.FinePm == null;
		return new JsonObject
		{
			["data"] = p.Data, ["inizio_am"] = p.InizioAm, ["fine_am"] = p.FineAm, ["inizio_pm"] = p.InizioPm, ["fine_pm"] = p.FinePm,
			["ore_tot"] = Math.Round(Hours(p.InizioAm, p.FineAm) + Hours(p.InizioPm, p.FinePm), 2), ["ore_break"] = Math.Round(Hours(p.FineAm, p.InizioPm), 2),
			["open_presenza_am"] = openAm, ["close_presenza_am"] = closeAm, ["open_presenza_pm"] = openPm, ["close_presenza_pm"] = closePm,
			["alert_presenza_str"] = openAm || closeAm || openPm || closePm ? S.AvvisoPresenza : null,
		};
	}

	/// <summary>api_azienda_presenze.php registra_presenza: the time now as the entry or exit (tipo) that comes next for the staff member.</summary>
	JsonObject Presenze()
	{
		if (NotAdmin() is { } no) return no;
		if (Action != "registra_presenza") return UnknownAction();
		var now = PresenzaJson(U);
		if ((bool?)now[Get("tipo") ?? ""] != true) return Error("Questa presenza non si può registrare ora", "not_allowed");
		var p = S.Presenze[U.Id];
		var ora = DateTime.Now.ToString("HH:mm");
		switch (Get("tipo"))
		{
			case "open_presenza_am": p.InizioAm = ora; break;
			case "close_presenza_am": p.FineAm = ora; break;
			case "open_presenza_pm": p.InizioPm = ora; break;
			default: p.FinePm = ora; break;
		}
		return Ok(new() { ["presenza"] = PresenzaJson(U) });
	}

	/// <summary>The day (yyyy-MM-dd) falls in a block of the agenda.</summary>
	bool Bloccato(string day) => day != null && S.Blocchi.Any(b => Days(b.DataInizio, b.DataFine).Contains(day));

	/// <summary>api_add_item.php get_data_blocco: the hours a block can start and end at; save_blocco: the days (data_inizio to data_fine) blocked, with the reason.</summary>
	JsonObject Blocco()
	{
		if (NotAdmin() is { } no) return no;
		if (Action == "get_data_blocco")
			return Ok(new() { ["gg_settimana"] = "0;1;2;3;4;5;6", ["fasce_orarie"] = Array(Enumerable.Range(7, 15).Select(h => (JsonNode)new JsonObject { ["id"] = h.ToString(), ["dalle"] = $"{h:00}:00", ["alle"] = "" })) });
		string from = Day(Get("data_inizio")), to = Day(Get("data_fine")) ?? from;
		if (from == null) return Error("Scegli la data di inizio", "missing_date");
		if (string.CompareOrdinal(to, from) < 0) return Error("La data di fine precede quella di inizio", "invalid_dates");
		if (Blank(Get("motivazione"))) return Error("Scrivi la motivazione", "missing_reason");
		var b = new BloccoAgenda
		{
			Id = S.NewOrdersId(), DataInizio = $"{from} {Get("ora_inizio") ?? "00:00"}", DataFine = $"{to} {Get("ora_fine") ?? "23:59"}",
			Motivazione = Get("motivazione").Trim(), IdUtente = U.Id,
		};
		S.Blocchi.Add(b);
		return Ok(new() { ["id_prenotazione"] = b.Id });
	}
}
