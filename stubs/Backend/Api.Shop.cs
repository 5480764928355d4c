// Stand-in of the app's backend for local runs and tests: the shop's endpoints (add to cart, cart, orders).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	ShopProduct ShopOf(Product p) => S.ShopProducts.TryGetValue(p.Id, out var sp) ? sp : new ShopProduct();

	static double Money(decimal d) => (double)d;

	/// <summary>Items in the viewer's cart (the cart badge).</summary>
	int CartCount() => S.Cart(Viewer)?.Lines.Sum(l => l.Qta) ?? 0;

	/// <summary>get_product: the texts of the quantity popup; save_data_direct: a product into the viewer's cart, once the age is confirmed where asked and while the stock lasts.</summary>
	JsonObject AddItem()
	{
		if (BadToken) return InvalidLogin();
		var p = S.Products.FirstOrDefault(x => x.Id == Get("id_prodotto"));
		if (Action is "get_data_edit" or "save_data_edit") return EditLine();
		if (Action is "get_data_blocco" or "save_blocco") return Blocco();
		if (Action is "get_data" or "get_giorni_out" or "get_giacenza" or "valida_codice_prenotazione" or "save_data" or "save_file")
			return Book(p);
		switch (Action)
		{
			case "get_product":
				if (p == null) return Error("Prodotto non trovato", "404");
				var sp = ShopOf(p);
				var r = Ok(new()
				{
					["titolo"] = p.Nome, ["descrizione"] = p.Descrizione + " - " + Price(p), ["dicitura_quantita"] = sp.DicituraQuantita,
					["bottone_ordina"] = sp.BottoneOrdina, ["maggiore_eta"] = sp.MaggioreEta ? "1" : "0",
				});
				if (sp.Giacenza is <= 0 && !sp.Prenotazione) { r = Error("Prodotto esaurito", "not_available"); r["not_available"] = true; }
				r["go_to_book"] = sp.Prenotazione;
				return r;
			case "save_data_direct":
				if (p == null) return Error("Prodotto non trovato", "404");
				sp = ShopOf(p);
				if (!int.TryParse(Get("quantita"), out var qta) || qta <= 0) return Error("Quantità non valida", "invalid_quantity");
				if (sp.MaggioreEta && Get("maggiore_eta") != "1")
				{
					var e = Error("Prodotto riservato ai maggiorenni", "maggiore_eta");
					e["maggiore_eta"] = true;
					return e;
				}
				if (sp.Prenotazione) return Ok(new() { ["go_to_book"] = true });
				var cart = S.Cart(Viewer, true);
				var line = cart.Lines.FirstOrDefault(l => l.IdProdotto == p.Id);
				if (sp.Giacenza is { } g && qta + (line?.Qta ?? 0) > g)
				{
					var e = Error(g > 0 ? $"Disponibili solo {g} pezzi" : "Prodotto esaurito", "not_available");
					e["not_available"] = true;
					return e;
				}
				if (line == null)
					cart.Lines.Add(line = new OrderLine { Id = NextLineId(), IdProdotto = p.Id, Nome = p.Nome, Prezzo = p.Prezzo });
				line.Qta += qta;
				return Ok(new() { ["product"] = p.Nome, ["badge"] = CartCount(), ["maggiore_eta"] = false });
		}
		return UnknownAction();
	}

	string NextLineId() => (S.Orders.SelectMany(o => o.Lines).Select(l => int.Parse(l.Id)).DefaultIfEmpty().Max() + 1).ToString();

	JsonNode LineJson(ShopOrder o, OrderLine l) => new JsonObject
	{
		["id"] = l.Id, ["id_prenotazione"] = o.Id, ["id_prodotto"] = l.IdProdotto, ["nome"] = l.Nome, ["nome_it"] = l.Nome, ["titolo"] = l.Nome,
		["qta"] = l.Qta.ToString(), ["prezzo"] = Money(l.Prezzo), ["totale"] = Money(l.Prezzo * l.Qta), ["ordine_pietanza"] = l.Portata,
		["id_variante"] = "1", ["id_sede"] = "1", ["pagamento"] = S.PaymentMethods.DeepClone(), ["stato"] = o.Stato, ["variante"] = new JsonObject { ["id"] = "0", ["consegna"] = S.ShopProducts.TryGetValue(l.IdProdotto, out var sp) && sp.Consegna ? 1 : 0 }, ["is_editable"] = o.Stato == "carrello", ["is_eraseable"] = o.Stato == "carrello", ["data_servizio"] = l.DataServizio ?? o.DataRichiesta,
	};

	JsonObject OrderJson(ShopOrder o)
	{
		double tot = Money(o.Totale);
		bool consegna = o.Lines.Any(l => S.ShopProducts.TryGetValue(l.IdProdotto, out var sp) && sp.Consegna);
		var luogo = Campi(o.IdCap, o.IdComune, o.IdProvincia);
		return new JsonObject
		{
			["id"] = o.Id, ["id_attivita"] = ActivityId, ["id_cliente"] = U?.Id, ["stato"] = o.Stato, ["pagato"] = o.Pagato ? "1" : "0",
			["data_richiesta"] = o.DataRichiesta, ["data_inserimento"] = o.DataRichiesta,
			["prodotti"] = Array(o.Lines.Select(l => LineJson(o, l))),
			["prezzo"] = tot, ["totale"] = tot, ["totale_dapagare"] = tot, ["totale_dapagare_siva"] = tot, ["totale_dapagare_netto"] = tot, ["totale_dapagare_netto_agg"] = Money(o.DaPagare),
			["vis_prezzo"] = true, ["vis_coupon"] = true, ["coupon"] = o.Coupon, ["sconto_coupon"] = o.Sconto, ["sconto_coupon_netto"] = Money(o.ScontoCoupon), ["id_pagamento"] = o.IdPagamento, ["costo_pagamento"] = "0", ["costo_spedizione_peso"] = "0", ["da_confermare"] = o.Stato == "carrello" && o.Lines.Count > 0, ["reload"] = false,
			["metodi_pagamento"] = S.PaymentMethods.DeepClone(), ["opzioni"] = new JsonArray(), ["opzioni_destinazione"] = consegna ? Destinazione(o) : new JsonArray(),
			["consegna"] = consegna ? 1 : 0, ["destinatario_consegna"] = o.Destinatario, ["indirizzo_consegna"] = o.Indirizzo, ["data_consegna"] = o.DataConsegna,
			["provincia_consegna"] = (string)luogo[0]["valore"], ["comune_consegna"] = (string)luogo[1]["valore"], ["cap_consegna"] = (string)luogo[2]["valore"],
			["opzioni_consegna"] = new JsonObject { ["id"] = "1", ["scelta_consegna"] = 1, ["fasce_orarie"] = S.FasceConsegna.DeepClone() }, ["portate"] = Array(S.Portate.OfType<JsonObject>().Select(c => (JsonNode)new JsonObject { ["order"] = (string)c["order"], ["name"] = (string)c["name"], ["products"] = Array(o.Lines.Where(l => l.Portata == (string)c["order"]).Select(l => LineJson(o, l))) })),
			["campi"] = Array(CampiOrdine(o).Select(c => { var f = (JsonObject)c.DeepClone(); f["risposta"] = o.Risposte.GetValueOrDefault((string)c["id"]); return (JsonNode)f; })), ["valori_condizionali_campi"] = new JsonArray(),
			["show_notify_checkbox"] = o.Lines.Any(l => S.ShopProducts.TryGetValue(l.IdProdotto, out var sp) && sp.PrezzoVariabile), ["notifica_prezzo_changed"] = o.NotificaPrezzo ? "1" : "0",
		};
	}

	/// <summary>The fields the products of an order ask, each once.</summary>
	IEnumerable<JsonObject> CampiOrdine(ShopOrder o) => o.Lines.SelectMany(l => S.ShopProducts.TryGetValue(l.IdProdotto, out var sp) ? sp.Campi.OfType<JsonObject>() : Enumerable.Empty<JsonObject>()).DistinctBy(c => (string)c["id"]);

	/// <summary>Where an order is delivered: who, the address, a note, and the province, town and postcode (the viewer's delivery preference until others are picked).</summary>
	JsonArray Destinazione(ShopOrder o)
	{
		JsonNode Campo(string id, string nome, string valore, string obbligatorio = "1") => new JsonObject { ["id"] = id, ["opzione"] = nome, ["selezione"] = "text", ["obbligatorio"] = obbligatorio, ["valore"] = valore };
		var luogo = o.IdCap == null && o.IdComune == null && o.IdProvincia == null && S.PreferenzeConsegna.TryGetValue(o.Viewer, out var pref) ? Campi(pref, null, null) : Campi(o.IdCap, o.IdComune, o.IdProvincia);
		var campi = new JsonArray(Campo("destinatario_consegna", "Destinatario", o.Destinatario), Campo("indirizzo_consegna", "Indirizzo", o.Indirizzo), Campo("note_consegna", "Note", o.Note, "0"));
		foreach (var c in luogo.ToList()) { luogo.Remove(c); campi.Add(c); }
		return campi;
	}

	/// <summary>api_destinazione.php: the province or town picked in the cart, kept; the delivery fields again, with the towns and postcodes that go with them.</summary>
	JsonObject DestinazioneCarrello()
	{
		if (BadToken) return InvalidLogin();
		var cart = S.Cart(Viewer);
		if (cart == null || cart.Lines.Count == 0) return Error("Il carrello è vuoto", "need_refresh");
		if (Get("id_provincia_consegna") is { } prov && ById(S.Province, prov) == null) return Error("Provincia non trovata", "404");
		cart.Destinatario = Get("destinatario_consegna"); cart.Indirizzo = Get("indirizzo_consegna"); cart.Note = Get("note");
		cart.IdProvincia = Blank(Get("id_provincia_consegna")) ? null : Get("id_provincia_consegna");
		cart.IdComune = Blank(Get("id_comune_consegna")) ? null : Get("id_comune_consegna");
		cart.IdCap = Blank(Get("id_cap_consegna")) ? null : Get("id_cap_consegna");
		// a town of another province, a postcode of another town: not kept
		if ((string)ById(S.Comuni, cart.IdComune)?["id_root"] != cart.IdProvincia) cart.IdComune = null;
		if ((string)ById(S.CapConsegna, cart.IdCap)?["id_root"] != cart.IdComune) cart.IdCap = null;
		return Ok(new() { ["opzioni_destinazione"] = Destinazione(cart) });
	}

	/// <summary>get_cart: the viewer's open cart; empty_cart: its lines dropped.</summary>
	JsonObject Carrello()
	{
		if (BadToken) return InvalidLogin();
		// what a guest put in the cart is the user's once logged in
		if (U != null && S.Cart("d:" + Get("device")) is { } guest)
		{
			S.Orders.Remove(guest);
			S.Cart(Viewer, true).Lines.AddRange(guest.Lines);
		}
		var cart = S.Cart(Viewer, true);
		switch (Action)
		{
			case "get_cart":
				return Ok(new() { ["prenotazioni"] = OrderJson(cart), ["IsCustomerOfTable"] = false });
			case "empty_cart":
				cart.Lines.Clear();
				cart.Coupon = null;
				return Ok();
			case "moove_prod":
				var moved = cart.Lines.FirstOrDefault(l => l.Id == Get("id_prodotto_prenotazione"));
				if (moved == null) return Error("Prodotto non trovato nel carrello", "need_refresh");
				if (!S.Portate.Any(c => (string)c["order"] == Get("ordine_pietanza"))) return Error("Portata non trovata", "404");
				moved.Portata = Get("ordine_pietanza");
				return Ok(new() { ["prenotazioni"] = OrderJson(cart), ["IsCustomerOfTable"] = false });
			case "notify_price_changed":
				if (U == null) return InvalidLogin();
				if (Get("id_prenotazione") != cart.Id) return Error("Carrello non trovato", "need_refresh");
				cart.NotificaPrezzo = Get("value") == "1";
				return Ok();
			case "delete_prod":
				if (cart.Lines.RemoveAll(l => l.Id == Get("id_prodotto_prenotazione")) == 0) return Error("Prodotto non trovato nel carrello", "404");
				return Ok(new() { ["prenotazione"] = OrderJson(cart) });
			case "check_coupon":
				if (!S.Coupons.TryGetValue(Get("coupon")?.Trim().ToUpperInvariant() ?? "", out var sconto)) return Error("Coupon non valido", "invalid_coupon");
				cart.Coupon = Get("coupon").Trim().ToUpperInvariant();
				cart.Sconto = sconto;
				return Ok(new() { ["sconto"] = $"{cart.Coupon}%{sconto}%0" });
			case "get_hourlist_consegna":
				return Ok(new() { ["fasce_orarie"] = S.FasceConsegna.DeepClone() });
			case "save_consegna":
				var giorno = Day(Get("data_consegna"));
				if (giorno == null || string.Compare(giorno, DateTime.Today.ToString("yyyy-MM-dd"), StringComparison.Ordinal) < 0) return Error("Scegli il giorno di consegna", "missing_date");
				if (!S.FasceConsegna.Any(f => (string)f["id"] == Get("id_fascia"))) return Error("Scegli l'orario di consegna", "missing_hour");
				cart.DataConsegna = giorno;
				cart.IdFascia = Get("id_fascia");
				// the order's fields, when its products ask any, are answered next
				return Ok(new() { ["id_order"] = cart.Id, ["campi"] = OrderJson(cart)["campi"].DeepClone(), ["valori_condizionali_campi"] = new JsonArray() });
			case "save_file":
			case "save_fields":
				if (U == null) return InvalidLogin();
				if (!Blank(Get("id_order")) && Get("id_order") != cart.Id) return Error("Carrello non trovato", "need_refresh");
				var campi = CampiOrdine(cart).ToList();
				if (Action == "save_file")
				{
					// the file field is tagged "campo_{id}"
					var campo = campi.FirstOrDefault(c => "campo_" + (string)c["id"] == Get("id_campo"));
					if (campo == null) return Error("Campo non trovato", "404");
					if (Blank(Get("media"))) return Error("Nessun file ricevuto", "no_file");
					cart.Risposte[(string)campo["id"]] = Get("media");
					return Ok(new() { ["id_order"] = cart.Id });
				}
				foreach (var c in campi.Where(c => (string)c["tipo"] is not ("file" or "multifile")))
				{
					var risposta = Get("campo_" + (string)c["id"]);
					if ((string)c["obbligatorio"] == "1" && Blank(risposta)) return Error("Compila il campo " + (string)c["campo"], "missing_field");
					cart.Risposte[(string)c["id"]] = risposta;
				}
				return Ok(new() { ["id_order"] = cart.Id });
			case "confirm_order":
				if (U == null) return InvalidLogin();
				if (cart.Lines.Any(l => S.ShopProducts.TryGetValue(l.IdProdotto, out var sp) && sp.Consegna))
				{
					cart.Destinatario = Get("opzione_destinatario_consegna") ?? cart.Destinatario;
					cart.Indirizzo = Get("opzione_indirizzo_consegna") ?? cart.Indirizzo;
					// the postcode picked, one of the town's
					if (ById(S.CapConsegna, Get("opzione_id_cap_consegna")) is { } cap && (cart.IdComune == null || (string)cap["id_root"] == cart.IdComune)) cart.IdCap = (string)cap["id"];
					if (Blank(cart.Indirizzo)) return Error("Indica l'indirizzo di consegna", "missing_address");
				}
				var ids = (Get("products") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
				var chosen = cart.Lines.Where(l => ids.Count == 0 || ids.Contains(l.Id)).ToList();
				if (chosen.Count == 0) return Error("Il carrello è vuoto", "need_refresh");
				var order = new ShopOrder
				{
					Id = (S.Orders.Select(o => int.Parse(o.Id)).Max() + 1).ToString(), Viewer = Viewer, Stato = "confermato",
					DataRichiesta = Now(), IdPagamento = Get("id_pagamento"), Coupon = cart.Coupon, Sconto = cart.Sconto,
					Destinatario = cart.Destinatario, Indirizzo = cart.Indirizzo, DataConsegna = cart.DataConsegna, IdFascia = cart.IdFascia,
					Lines = chosen,
				};
				order.Risposte = new(cart.Risposte);
				order.Note = cart.Note; order.IdCap = cart.IdCap; order.IdComune = cart.IdComune; order.IdProvincia = cart.IdProvincia;
				cart.Risposte.Clear();
				cart.Lines.RemoveAll(chosen.Contains);
				cart.Coupon = null; cart.Sconto = 0; cart.DataConsegna = cart.IdFascia = null;
				S.Orders.Add(order);
				return Ok(new() { ["prenotazioni"] = OrderJson(order), ["id_prenotazioni_pagamenti"] = order.Id, ["IsCustomerOfTable"] = false });
		}
		return UnknownAction();
	}

	static readonly string[] DayFormats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };

	/// <summary>The day of a date the app sends, as yyyy-MM-dd; null when it is no date.</summary>
	static string Day(string s) =>
		DateTime.TryParseExact(s?.Trim(), DayFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
		|| DateTime.TryParse(s, CultureInfo.GetCultureInfo("it-IT"), DateTimeStyles.None, out d) ? d.ToString("yyyy-MM-dd") : null;

	/// <summary>The places asked: the booking's total when a new booking is made, else the quantity.</summary>
	int Places() => int.TryParse(Get("qta_prenotazione"), out var n) && n > 0 ? n : int.TryParse(Get("qta"), out n) ? n : 0;

	/// <summary>The booked line of a product holding a booking code (or, byId, the line's id).</summary>
	OrderLine Booked(Product p, string code, bool byId = false) => Blank(code) ? null :
		S.Orders.SelectMany(o => o.Lines).FirstOrDefault(l => l.IdProdotto == p.Id && l.Codice != null && (byId ? l.Id == code : string.Equals(l.Codice, code.Trim(), StringComparison.OrdinalIgnoreCase)));

	/// <summary>Places of a bookable product left on a day.</summary>
	int Left(Product p, ShopProduct sp, string day) =>
		(sp.Giacenza ?? int.MaxValue) - S.Orders.SelectMany(o => o.Lines).Where(l => l.IdProdotto == p.Id && l.DataServizio == day).Sum(l => l.Qta);

	static JsonObject PrezzoReale(decimal unit, int q) => new() { ["tipo"] = "normal", ["unitario"] = Money(unit), ["totale"] = Money(unit * q), ["totale_siva"] = Money(unit * q), ["sconto"] = 0 };

	JsonObject Variante(Product p, ShopProduct sp) => new()
	{
		["id"] = "1", ["id_prodotto"] = p.Id, ["nome"] = p.Nome, ["descrizione"] = p.Descrizione, ["prezzo"] = p.Prezzo.ToString(CultureInfo.InvariantCulture),
		["prezzo_reale"] = PrezzoReale(p.Prezzo, 1), ["giacenza_reale"] = new JsonObject { ["check"] = true, ["giacenza"] = sp.Giacenza }, ["data_ora_inizio"] = sp.Prenotazione ? "1" : "0", ["data_ora_fine"] = "0", ["orario"] = "0", ["richiedi_codice"] = sp.RichiediCodice ? 1 : 0, ["quantita"] = "1", ["dicitura_quantita"] = "Posti",
		["maggiore_eta"] = sp.MaggioreEta ? "1" : "0", ["giacenza"] = sp.Giacenza?.ToString(), ["consegna"] = 0, ["has_coupon"] = false,
		["campi"] = new JsonArray(), ["opzioni"] = new JsonArray(), ["fasce_orarie"] = new JsonArray(), ["valori_condizionali_campi"] = new JsonArray(),
	};

	/// <summary>The booking form of a product (get_data), its days out, the places and price of a day and quantity (get_giacenza), a booking code, and the booking put into the cart (save_data).</summary>
	JsonObject Book(Product p)
	{
		if (p == null) return Error("Prodotto non trovato", "404");
		var sp = ShopOf(p);
		var sede = S.Activity["sedi"] is JsonArray sedi && sedi.Count > 0 ? sedi[0].DeepClone() : null;
		switch (Action)
		{
			case "get_data":
				var v = Variante(p, sp);
				return Ok(new()
				{
					["prodotto"] = new JsonObject { ["id"] = p.Id, ["nome"] = p.Nome, ["descrizione"] = p.Descrizione, ["prezzo"] = p.Prezzo.ToString(CultureInfo.InvariantCulture), ["varianti"] = new JsonArray(v.DeepClone()), ["quatarel"] = "0" },
					["prodotto_variante"] = v, ["sede"] = sede, ["id_var"] = "1", ["id_sede"] = (string)sede?["indice"] ?? "1",
					["operatori"] = sp.Operatori.DeepClone(), ["ombrelloni"] = new JsonArray(), ["immobili"] = new JsonArray(),
				});
			case "get_giorni_out":
				return Ok(new() { ["giorni_out"] = Array(sp.GiorniOut.Select(d => (JsonNode)(d + "T00:00:00"))) });
			case "get_giacenza":
				var gv = Variante(p, sp);
				var day = Day(Get("data_servizio"));
				var joined = Booked(p, Get("id_codice_prenotazione"), byId: true);
				int q = Math.Max(Places(), 1);
				if (day != null)
				{
					int left = joined?.Qta ?? Math.Max(Left(p, sp, day), 0);
					gv["giacenza"] = left.ToString();
					gv["giacenza_reale"] = sp.GiorniOut.Contains(day) ? new JsonObject { ["check"] = false, ["error"] = "Il giorno scelto non è disponibile" }
						: q > left ? new JsonObject { ["check"] = false, ["error"] = $"Disponibili solo {left} posti" }
						: new JsonObject { ["check"] = true, ["giacenza"] = left - q };
				}
				int.TryParse(Get("qta"), out var paid);
				gv["prezzo_reale"] = PrezzoReale(p.Prezzo, Math.Max(paid, 1));
				return Ok(new() { ["prodotto_variante"] = gv, ["operatori"] = sp.Operatori.DeepClone(), ["ombrelloni"] = new JsonArray(), ["fasce_orarie"] = new JsonArray() });
			case "valida_codice_prenotazione":
				var booked = Booked(p, Get("codice_prenotazione"));
				if (booked == null) return Ok(new() { ["valid"] = false });
				return Ok(new() { ["valid"] = true, ["id"] = booked.Id, ["qta_prenotazione"] = booked.Qta.ToString() });
			case "save_file":
				return Ok(new() { ["id_prenotazione"] = "0" });
			case "save_data":
				day = Day(Get("data_servizio"));
				if (!int.TryParse(Get("qta") ?? "1", out q) || q <= 0) return Error("Quantità non valida", "invalid_quantity");
				if (day == null && sp.Prenotazione) return Error("Scegli la data", "missing_date");
				if (sp.GiorniOut.Contains(day) || Bloccato(day)) return Error("Il giorno scelto non è disponibile", "day_out");
				joined = Booked(p, Get("codice_prenotazione"));
				// joining a booking takes seats of its places; a new one takes its places from the day's
				int places = joined != null ? q : Math.Max(Places(), q);
				if (joined != null ? q > joined.Qta : places > Left(p, sp, day))
					return Error($"Disponibili solo {(joined != null ? joined.Qta : Math.Max(Left(p, sp, day), 0))} posti", "not_available");
				var cart = S.Cart(Viewer, true);
				var line = new OrderLine { Id = NextLineId(), IdProdotto = p.Id, Nome = p.Nome, Prezzo = p.Prezzo, Qta = places, DataServizio = joined?.DataServizio ?? day, IdOperatore = Blank(Get("operatori")) ? null : Get("operatori").TrimEnd(',') };
				if (sp.RichiediCodice) line.Codice = joined?.Codice ?? "PR" + line.Id.PadLeft(4, '0');
				cart.Lines.Add(line);
				return Ok(new() { ["id_prenotazione"] = cart.Id, ["count"] = CartCount().ToString() });
		}
		return UnknownAction();
	}

	/// <summary>get_data_edit: a line of the viewer's cart to change; save_data_edit: its new day (and quantity, when sent), within the stock.</summary>
	JsonObject EditLine()
	{
		if (BadToken) return InvalidLogin();
		var cart = S.Cart(Viewer);
		var line = cart?.Lines.FirstOrDefault(l => l.Id == (Get("id") ?? Get("id_prenotazione_prodotto")));
		// the admin changes a line of a customer's order
		if (line == null && U?.IsAdmin == true && LineOf(Get("id") ?? Get("id_prenotazione_prodotto")) is ({ } order, { } booked)) (cart, line) = (order, booked);
		if (line == null) return Error("Prodotto non trovato nel carrello", "404");
		if (Action == "get_data_edit")
			return Ok(new() { ["prenotazione"] = LineJson(cart, line) });
		// the edit page changes the day, the hour and the operators: without a quantity the line keeps its own
		var q = line.Qta;
		if (Get("qta") != null && (!int.TryParse(Get("qta"), out q) || q <= 0)) return Error("Quantità non valida", "invalid_quantity");
		var p = S.Products.First(x => x.Id == line.IdProdotto);
		var sp = ShopOf(p);
		var day = Day(Get("data_servizio")) ?? line.DataServizio;
		int left = sp.Prenotazione ? Left(p, sp, day) + (day == line.DataServizio ? line.Qta : 0) : (sp.Giacenza ?? int.MaxValue);
		if (q > left) return Error($"Disponibili solo {left} pezzi", "not_available");
		line.Qta = q;
		line.DataServizio = day;
		return Ok(new() { ["id_prenotazione"] = cart.Id, ["count"] = CartCount().ToString() });
	}

	JsonObject Select(string id, string nome, JsonArray list, JsonObject chosen) => new()
	{
		["id"] = id, ["opzione"] = nome, ["selezione"] = "select", ["obbligatorio"] = "1",
		["valore"] = (string)chosen?["valore"], ["valore_id"] = (string)chosen?["id"], ["valori"] = list.DeepClone(),
	};
	JsonArray Campi(string idCap, string idComune, string idProvincia)
	{
		var cap = ById(S.CapConsegna, idCap);
		var comune = ById(S.Comuni, idComune ?? (string)cap?["id_root"]);
		var provincia = ById(S.Province, idProvincia ?? (string)comune?["id_root"]);
		return new JsonArray(Select("id_provincia_consegna", "Provincia", S.Province, provincia), Select("id_comune_consegna", "Comune", S.Comuni, comune), Select("id_cap_consegna", "CAP", S.CapConsegna, cap));
	}

	/// <summary>get_data: the viewer's delivery place as province, town and postcode choices; get_destinazioni: the same for the ones picked; save_consegna: the postcode kept.</summary>
	JsonObject PreferenzeConsegna()
	{
		if (BadToken) return InvalidLogin();
		S.PreferenzeConsegna.TryGetValue(Viewer, out var mine);
		switch (Action)
		{
			case "get_data":
				return Ok(new() { ["opzioni_destinazione"] = Campi(mine, null, null), ["id_cap"] = mine });
			case "get_destinazioni":
				return Ok(new() { ["opzioni_destinazione"] = Campi(Get("id_cap_consegna"), Get("id_comune_consegna"), Get("id_provincia_consegna")) });
			case "save_consegna":
				if (ById(S.CapConsegna, Get("id_cap")) == null) return Error("Scegli il CAP di consegna", "missing_cap");
				S.PreferenzeConsegna[Viewer] = Get("id_cap");
				return Ok(new() { ["id_cap"] = Get("id_cap") });
		}
		return UnknownAction();
	}

	/// <summary>The day an order is seen on in the calendar: its booked day, else its delivery day, else the day it was made.</summary>
	static string OrderDay(ShopOrder o) => o.Lines.Select(l => l.DataServizio).FirstOrDefault(d => d != null) ?? o.DataConsegna ?? Day(o.DataRichiesta);

	/// <summary>An order as the orders list and its detail read it: one payment (the whole total), open to a choice of method while unpaid.</summary>
	JsonObject OrderListJson(ShopOrder o)
	{
		var j = OrderJson(o);
		var met = S.PaymentMethods.OfType<JsonObject>().FirstOrDefault(m => (string)m["id"] == o.IdPagamento);
		j["tipo"] = "order"; j["progressivo"] = o.Id; j["saldato"] = o.Pagato; j["vis_pagamenti"] = true;
		j["pagamenti"] = new JsonArray(new JsonObject
		{
			["id"] = o.Id, ["pagato"] = o.Pagato ? "1" : "0", ["importo"] = Money(o.DaPagare).ToString("0.00", CultureInfo.InvariantCulture), ["costo_metodo"] = 0,
			["id_metodo"] = o.IdPagamento, ["metodo"] = (string)met?["metodo"], ["gateway"] = (string)met?["gateway"], ["testo"] = (string)met?["testo"],
			["choose"] = o.Pagato ? "0" : "1", ["data"] = o.Pagato ? o.DataRichiesta : null,
		});
		return j;
	}

	/// <summary>The viewer's orders (the open cart is not one), one by id_prenotazione; for the calendar the days of a month, and the orders of a day.</summary>
	JsonObject OrderList()
	{
		if (BadToken || U == null) return InvalidLogin();
		var mine = S.Orders.Where(o => o.Viewer == Viewer && o.Stato != "carrello").OrderByDescending(o => o.DataRichiesta).ToList();
		switch (Action)
		{
			case "get_reservation_list_for_calendar":
				var month = Get("year_selected") + "-" + Get("month_selected") + "-";
				return Ok(new() { ["prenotazioni"] = Array(mine.Select(OrderDay).Where(d => d != null && d.StartsWith(month)).Select(d => (JsonNode)new JsonObject { ["data_servizio"] = d })) });
			case "get_reservation_list_for_day":
				var day = Day(Get("day_selected"));
				if (day == null) return Error("Scegli il giorno", "missing_date");
				return Ok(new() { ["prenotazioni"] = Array(mine.Where(o => OrderDay(o) == day).Select(OrderListJson)) });
			case "":
				if (Get("id_prenotazione") is { } id) mine = mine.Where(o => o.Id == id).ToList();
				return Ok(new() { ["prenotazioni"] = Array(mine.Select(OrderListJson)) });
		}
		return UnknownAction();
	}

	/// <summary>The viewer's order holding the payment id_pagamento (one payment an order, of the same id).</summary>
	ShopOrder OrderOfPayment(string id) => S.Orders.FirstOrDefault(o => o.Id == id && o.Viewer == Viewer && o.Stato != "carrello");

	/// <summary>api_do_payment.php: the method id_metodo chosen for the payment id_pagamento; an online one answers its gateway, whose page then takes the payment.</summary>
	JsonObject DoPayment()
	{
		if (BadToken || U == null) return InvalidLogin();
		var o = OrderOfPayment(Get("id_pagamento"));
		if (o == null) return Error("Pagamento non trovato", "404");
		if (o.Pagato) return Error("L'ordine è già pagato", "already_paid");
		var met = S.PaymentMethods.OfType<JsonObject>().FirstOrDefault(m => (string)m["id"] == Get("id_metodo"));
		if (met == null) return Error("Scegli il metodo di pagamento", "missing_method");
		o.IdPagamento = (string)met["id"];
		// this answer spells ClearPay as "Clearpay"
		return Ok(new() { ["pagamento"] = (string)met["ecommerce"] != "1" ? "" : (string)met["gateway"] == "ClearPay" ? "Clearpay" : (string)met["gateway"] });
	}

	/// <summary>api_payment.php: pay_without_ecommerce confirms the order with a method paid at the shop; check_if_paypal_payment_success asks the gateway, which never took the payment.</summary>
	JsonObject Payment()
	{
		if (BadToken || U == null) return InvalidLogin();
		switch (Action)
		{
			case "pay_without_ecommerce":
				var o = S.Orders.FirstOrDefault(x => x.Id == Get("id_prenotazione") && x.Viewer == Viewer);
				if (o == null) return Error("Ordine non trovato", "404");
				var met = S.PaymentMethods.OfType<JsonObject>().FirstOrDefault(m => (string)m["id"] == Get("payment_id"));
				if (met == null || (string)met["ecommerce"] == "1") return Error("Metodo di pagamento non valido", "invalid_method");
				o.IdPagamento = (string)met["id"];
				o.Stato = "confermato";
				return Ok();
			case "check_if_paypal_payment_success":
				return Error("Pagamento non effettuato", "not_paid");
		}
		return UnknownAction();
	}

	/// <summary>satispay_(do_)payment.php: the address of the gateway's page (the stand-in's page, which takes no payment).</summary>
	JsonObject Satispay()
	{
		if (BadToken || U == null) return InvalidLogin();
		return Ok(new() { ["url"] = $"{S.PublicUrl}/{S.Activity["htaccess"]}/version_2/satispay_checkout.php?id={Get("id_pagamento") ?? Get("id_prenotazione")}" });
	}

	/// <summary>A form with a price (a course, an event) is an order of the viewer to pay once sent: the reply asks the payment, in cents, by the methods the shop takes.</summary>
	JsonObject FormToPay(JsonObject form, JsonObject reply)
	{
		if (form["prezzo"] is not { } prezzo || U == null) return reply;
		var o = new ShopOrder
		{
			Id = (S.Orders.Select(x => int.Parse(x.Id)).DefaultIfEmpty().Max() + 1).ToString(), Viewer = Viewer, Stato = "inviata", DataRichiesta = Now(),
			Lines = { new OrderLine { Id = NextLineId(), IdProdotto = "", Nome = (string)form["titolo"], Qta = 1, Prezzo = prezzo.GetValue<decimal>() } },
		};
		S.Orders.Add(o);
		reply["da_pagare"] = true; reply["totale_da_pagare"] = (int)(o.Totale * 100); reply["id_prenotazione"] = o.Id; reply["metodi_pagamento"] = S.PaymentMethods.DeepClone();
		return reply;
	}
}
