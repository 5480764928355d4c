// Stand-in of the app's backend for local runs and tests: the loyalty endpoints (the card and its prizes, the credit links, the lottery, the instant wins and their slot plays).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	static int Int(JsonNode n) => int.TryParse(n?.ToString(), out var i) ? i : 0;

	/// <summary>The card the user holds, if they joined it.</summary>
	JsonObject CardOf(User u) => S.Iscritti.TryGetValue(u.Id, out var m) ? m["tessera_fidelity"] as JsonObject : null;

	JsonArray CardPrizes(string idTessera) => Array(S.PremiCatalogo.Where(p => p.IdTessera == idTessera).Select(p => (JsonNode)new JsonObject
	{
		["id_premio"] = p.Id, ["id_tessera_master"] = idTessera, ["soglia"] = p.Soglia, ["premio"] = p.Premio, ["premio_testo"] = p.Nome,
	}));

	/// <summary>The card part of the account data: the business's current card (to join), and the prizes of the card the member holds.</summary>
	void CardData(JsonObject iscritto)
	{
		if (S.TesseraFidelity == null) return;
		iscritto["has_tessera_punti"] = true;
		var activity = (JsonObject)S.TesseraFidelity.DeepClone();
		activity["punti"] = "0";
		activity["premi"] = CardPrizes((string)activity["id"]);
		iscritto["tessera_fidelity_activity"] = activity;
		if (iscritto["tessera_fidelity"] is JsonObject mine)
			mine["premi"] = CardPrizes((string)mine["id"]);
	}

	/// <summary>join_tessera: the user gets the business's current card, with no points; collect_prize: qta of a catalogue prize, paid with the card's points.</summary>
	JsonObject JoinTessera()
	{
		if (U == null) return InvalidLogin();
		switch (Action)
		{
			case "join_tessera":
				if (S.TesseraFidelity == null) return Error("Nessuna tessera attiva", "no_card");
				if (CardOf(U) is { } held && (string)held["id"] == (string)S.TesseraFidelity["id"]) return Error("Hai già aderito alla tessera", "already_joined");
				var m = Membership(U);
				var card = (JsonObject)S.TesseraFidelity.DeepClone();
				card["numero"] = (string)card["prefisso"] + U.Id.PadLeft(4, '0');
				card["punti"] = "0";
				card["data"] = DateTime.Now.ToString("yyyy-MM-dd");
				m["tessera_fidelity"] = card;
				m["has_tessera_punti"] = true;
				m["tessera_fidelity_movimenti"] = new JsonArray();
				return Ok();
			case "collect_prize":
				var mine = CardOf(U);
				var prize = S.PremiCatalogo.FirstOrDefault(p => p.Id == Get("id_premio"));
				if (mine == null) return Error("Non hai aderito alla tessera", "no_card");
				if (prize == null || prize.IdTessera != (string)mine["id"]) return Error("Premio non trovato", "404");
				if (!int.TryParse(Get("qta")?.Trim(), out var qta) || qta <= 0) return Error("Specifica la quantità", "invalid_qta");
				int cost = Int(prize.Soglia) * qta, points = Int(mine["punti"]);
				if (cost > points) return Error("Punti insufficienti per questo premio", "no_points");
				mine["punti"] = (points - cost).ToString();
				CardMovementList(U).Insert(0, new JsonObject { ["data"] = Now(), ["id_tessera"] = mine["id"]?.DeepClone(), ["punti"] = (-cost).ToString(), ["note"] = qta + " x " + prize.Nome, ["vis_spesa"] = false });
				PrizeList(U).Insert(0, new JsonObject
				{
					["id"] = Guid.NewGuid().ToString("N")[..8], ["data"] = Now(), ["id_attivita"] = ActivityId, ["id_cliente"] = U.Id,
					["causale"] = "PREMIO_TESSERA", ["variazione"] = "0", ["note"] = qta + " x " + prize.Nome, ["premio"] = PrizeJson(prize),
				});
				return Ok();
		}
		return UnknownAction();
	}

	/// <summary>A catalogue prize as the user sees it: their points, and whether (and how many times) they can collect it.</summary>
	JsonObject PrizeJson(PremioCatalogo p)
	{
		var card = U == null ? null : CardOf(U);
		bool member = card != null && (string)card["id"] == p.IdTessera;
		int points = member ? Int(card["punti"]) : 0, soglia = Int(p.Soglia);
		int quanti = member && soglia > 0 ? points / soglia : 0;
		return new JsonObject
		{
			["id"] = p.Id, ["nome"] = p.Nome, ["descrizione"] = p.Descrizione, ["foto"] = p.Foto.DeepClone(), ["punti"] = points.ToString(),
			["premio"] = p.Premio, ["soglia"] = p.Soglia, ["id_tessera"] = Int(p.IdTessera), ["id_tessera_cliente"] = member ? Int(card["id"]) : 0,
			["ritira"] = quanti > 0, ["quanti"] = quanti,
		};
	}

	/// <summary>get_list: one page (segmento) of a card's catalogue; get_premio: one prize.</summary>
	JsonObject Premi()
	{
		if (BadToken) return InvalidLogin();
		switch (Action)
		{
			case "get_list":
				int.TryParse(Get("segmento"), out var page);
				var list = S.PremiCatalogo.Where(p => p.IdTessera == Get("id_tessera")).Skip(Math.Max(page, 0) * S.PremiPerPagina).Take(S.PremiPerPagina);
				return Ok(new() { ["premi"] = Array(list.Select(p => (JsonNode)PrizeJson(p))) });
			case "get_premio":
				var prize = S.PremiCatalogo.FirstOrDefault(p => p.Id == Get("id_premio"));
				if (prize == null) return Error("Premio non trovato", "404");
				return Ok(new() { ["premio"] = PrizeJson(prize) });
		}
		return UnknownAction();
	}

	/// <summary>The gift movement of a code (the giver's gift card) and its giver, if the code exists.</summary>
	(JsonObject mov, User from) GiftOf(string code)
	{
		foreach (var (id, m) in S.Iscritti)
			foreach (var g in (m["gift_cards"] as JsonArray ?? new()).OfType<JsonObject>())
				if (!Blank(code) && string.Equals((string)g["gift_code"], code.Trim(), StringComparison.OrdinalIgnoreCase))
					return (g, S.FindUser(id));
		return (null, null);
	}

	/// <summary>verify_link: the transfer of a gift code, for the user to confirm; activate_link: its value goes to the user's credit, once.</summary>
	JsonObject CreditLink()
	{
		var (gift, from) = GiftOf(Get("code"));
		if (gift == null) return Error("Coupon non valido", "invalid_code");
		var code = ((string)gift["gift_code"]).ToUpperInvariant();
		if (S.CouponUsati.ContainsKey(code)) return Error("Coupon già utilizzato", "used_code");
		var value = Math.Abs(Num(gift["variazione"]));
		var mov = new JsonObject
		{
			["id"] = gift["id"]?.DeepClone(), ["data"] = gift["data"]?.DeepClone(), ["id_attivita"] = ActivityId, ["causale"] = "CARICO_USER",
			["variazione"] = Euro(value), ["note"] = gift["note"]?.DeepClone(), ["gift_code"] = code, ["name_modified"] = from == null ? null : from.Nome + " " + from.Cognome,
		};
		if (Action == "activate_link")
		{
			S.CouponUsati[code] = U.Id;
			AddMovement(U, value, "CARICO_USER", (string)gift["note"], (string)mov["name_modified"], code);
		}
		return Ok(new() { ["movimento"] = mov });
	}

	/// <summary>get_lottery: the current draw with its numbers (none once the user has played) and the past draws; save_number: the user's number for the draw.</summary>
	JsonObject LotteriaApi()
	{
		if (BadToken) return InvalidLogin();
		var l = S.Lotteria;
		if (l == null) return Error("Nessuna lotteria in corso", "no_lottery");
		switch (Action)
		{
			case "get_lottery":
				bool played = U != null && l.Giocate.ContainsKey(U.Id);
				bool open = l.NumeroEstratto == "0";
				return Ok(new()
				{
					["lotteria"] = LotteriaJson(l),
					["numeri"] = played || !open ? null : Array(Enumerable.Range(1, l.Numeri).Select(n => (JsonNode)new JsonObject { ["numero"] = n, ["enabled"] = !l.Giocate.ContainsValue(n.ToString()) })),
					["lotterie_storico"] = S.LotterieStorico.Count == 0 ? null : Array(S.LotterieStorico.Select(s => (JsonNode)LotteriaJson(s))),
				});
			case "save_number":
				if (U == null) return InvalidLogin();
				if (Get("id_lotteria") != l.Id || l.NumeroEstratto != "0") return Error("La lotteria è chiusa", "closed");
				if (l.Giocate.ContainsKey(U.Id)) return Error("Hai già giocato un numero", "already_played");
				if (!int.TryParse(Get("numero"), out var n) || n < 1 || n > l.Numeri) return Error("Numero non valido", "invalid_number");
				if (l.Giocate.ContainsValue(n.ToString())) return Error("Il numero è già stato scelto", "number_taken");
				if (l.MinimumPurchase > 0 && Spent(U) < l.MinimumPurchase) return Error("Spesa minima non raggiunta", "minimum_purchase");
				l.Giocate[U.Id] = n.ToString();
				l.DateGiocate[U.Id] = Now();
				return Ok(new() { ["lotteria"] = LotteriaJson(l) });
		}
		return UnknownAction();
	}

	/// <summary>What the user spent: the card's spending movements.</summary>
	double Spent(User u) => S.Iscritti.TryGetValue(u.Id, out var m) ? (m["tessera_fidelity_movimenti"] as JsonArray ?? new()).Sum(x => Num(x?["spesa"])) : 0;

	JsonObject LotteriaJson(Lotteria l) => new()
	{
		["id"] = l.Id, ["titolo"] = l.Titolo, ["testo"] = l.Testo, ["regolamento"] = l.Regolamento, ["data_inizio"] = l.DataInizio, ["data_fine"] = l.DataFine,
		["data_estrazione"] = l.DataEstrazione, ["data_estrazione_effettiva"] = l.DataEstrazioneEffettiva, ["numero_estratto"] = l.NumeroEstratto,
		["premio"] = l.Premio, ["premio_testo"] = l.PremioTesto, ["minimum_purchase"] = l.MinimumPurchase, ["image"] = l.Image,
		["numero_giocato"] = U != null && l.Giocate.TryGetValue(U.Id, out var g) ? g : null, ["data_giocata"] = U != null && l.DateGiocate.TryGetValue(U.Id, out var d) ? d : null,
		["can_play"] = l.NumeroEstratto == "0" && (l.MinimumPurchase <= 0 || U != null && Spent(U) >= l.MinimumPurchase),
	};

	int PlaysLeft(InstantWin w) => U != null && w.GiocateRestanti.TryGetValue(U.Id, out var n) ? n : 0;

	/// <summary>get_instantwin: the game, its prizes, the plays a spend earns and the user's plays left.</summary>
	JsonObject InstantWinApi()
	{
		if (BadToken) return InvalidLogin();
		if (Action != "get_instantwin") return UnknownAction();
		var w = S.InstantWins.FirstOrDefault(x => x.Id == Get("id_instant_win"));
		if (w == null) return Error("Gioco non trovato", "404");
		return Ok(new()
		{
			["instant_win"] = new JsonObject
			{
				["id"] = w.Id, ["titolo"] = w.Titolo, ["testo"] = w.Testo, ["regolamento"] = w.Regolamento, ["dal"] = w.Dal, ["al"] = w.Al, ["image"] = w.Image,
				["premi"] = Array(w.Premi.Where(p => p.Numero > 0).Select(p => (JsonNode)new JsonObject
				{
					["id"] = p.Id, ["numero"] = p.Numero.ToString(), ["premio"] = p.Premio, ["id_premio"] = p.IdPremio, ["premio_testo"] = p.PremioTesto, ["image"] = p.Image,
				})),
				["n_giocate"] = w.NGiocate.DeepClone(), ["can_play"] = w.Attivo, ["giocate_restanti"] = PlaysLeft(w),
			},
			["premi_lbl"] = "Premi in palio", ["premi_txt"] = "Ogni giocata può vincere uno di questi premi",
			["giocate_lbl"] = "Come ottenere giocate", ["giocate_txt"] = "Le giocate si ottengono con la spesa",
		});
	}

	JsonObject FileJson(string file) => new() { ["file"] = file, ["file_path"] = S.PublicUrl + "/files/" + file };

	/// <summary>play: spends one of the user's plays; the server decides now whether it wins (the winning banner is sent) and the reels to show; end_play: confirms the play, and the prize won is credited.</summary>
	JsonObject Slot()
	{
		if (U == null) return InvalidLogin();
		switch (Action)
		{
			case "play":
				var w = S.InstantWins.FirstOrDefault(x => x.Id == Get("id_instant_win"));
				if (w == null) return Error("Gioco non trovato", "404");
				if (!w.Attivo) return Error("Il gioco non è attivo", "closed");
				if (PlaysLeft(w) <= 0) return Error("Non hai giocate disponibili", "no_plays");
				w.GiocateRestanti[U.Id] = PlaysLeft(w) - 1;
				w.GiocateFatte++;
				var g = new Giocata { Id = (S.Giocate.Count + 1).ToString(), IdInstantWin = w.Id, IdUtente = U.Id };
				if (w.GiocateVincenti.Contains(w.GiocateFatte)) g.Vinto = w.Premi.FirstOrDefault(p => p.Numero > 0);
				if (g.Vinto != null) g.Vinto.Numero--;
				S.Giocate.Add(g);
				var winners = new JsonArray();
				if (g.Vinto != null)
				{
					var b = FileJson(w.BannerVincente);
					b["premio"] = g.Vinto.Premio; b["premio_testo"] = g.Vinto.PremioTesto;
					winners.Add(b);
				}
				return Ok(new()
				{
					["wheels"] = Array(w.Ruote.Select(r => (JsonNode)new JsonObject { ["images"] = Array(r.Select(f => (JsonNode)FileJson(f))), ["wheel_speed"] = w.WheelSpeed })),
					["winners"] = winners, ["wheel_spind_duration"] = w.Durata, ["id_giocata"] = g.Id, ["id_instant_win"] = w.Id,
					["play_again"] = PlaysLeft(w) > 0, ["giocate_restanti"] = PlaysLeft(w).ToString(), ["advertise"] = w.Advertise,
				});
			case "end_play":
				var play = S.Giocate.FirstOrDefault(x => x.Id == Get("id_giocata") && x.IdUtente == U.Id);
				if (play == null) return Error("Giocata non trovata", "404");
				if (play.Effettiva) return Error("Giocata già conclusa", "already_ended");
				play.Effettiva = true;
				if (play.Vinto is { } won)
				{
					var note = Blank(won.PremioTesto) ? "Buono vinto" : won.PremioTesto;
					if (Num(won.Premio) > 0) AddMovement(U, Num(won.Premio), "PREMIO_WIN", note);
					PrizeList(U).Insert(0, new JsonObject { ["id"] = "w" + play.Id, ["data"] = Now(), ["id_attivita"] = ActivityId, ["id_cliente"] = U.Id, ["causale"] = "PREMIO_WIN", ["variazione"] = won.Premio, ["note"] = note });
				}
				return Ok();
		}
		return UnknownAction();
	}
}
