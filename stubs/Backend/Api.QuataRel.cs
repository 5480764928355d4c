// Stand-in of the app's backend for local runs and tests: co-hosting (QuataRel): candidatures, the job's management (keys, stays, guests, cleaning, votes, stepping down) and its chat.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{

	/// <summary>The file sent with the request (its part is named after the field).</summary>
	string QrFile() => P.Keys.FirstOrDefault(k => k.StartsWith("file:"))?[5..];

	QuataRelJob QrJob(string id) => S.Quatarel.FirstOrDefault(j => j.Id == id);

	/// <summary>The viewer's part in the job: HOST, COHOST1, COHOST2, EXCOHOST1 (a former co-host 1), or null.</summary>
	string QrTipo(QuataRelJob j) =>
		U == null ? null : j.IdCliente == U.Id ? "HOST" : j.IdCohost1 == U.Id ? "COHOST1" : j.IdCohost2 == U.Id ? "COHOST2"
		: j.Storico.Any(x => x.IdUtente == U.Id) ? "EXCOHOST1" : null;

	JsonObject QrPhoto(string file) => new() { ["file"] = file, ["path"] = "/public/quatarel/" + file, ["foto"] = "/public/quatarel/" + file, ["preview"] = "/public/quatarel/" + file, ["previewBig"] = "/public/quatarel/" + file, ["previewMini"] = "/public/quatarel/" + file, ["show"] = true };

	JsonObject QrCohost(QuataRelJob j, string id, string dal, string al, QuataRelVoto votoHost, string deact = QuataRelJob.NoDate, string sw = QuataRelJob.NoDate)
	{
		var u = S.FindUser(id);
		return new()
		{
			["id_prenotazioni_prodotti"] = j.Id, ["id_cliente"] = id, ["nome_utente"] = u?.Nome, ["cognome_utente"] = u?.Cognome,
			["accepted_cohost1"] = id != "0" && id == j.IdCohost1 ? "1" : "0", ["accepted_cohost2"] = id != "0" && id == j.IdCohost2 ? "1" : "0", ["attivo"] = "1",
			["dal"] = dal, ["al"] = al, ["deact_from"] = deact, ["problem_from"] = QuataRelJob.NoDate, ["switch_from"] = sw,
			["voto_host"] = votoHost.Voto, ["voto_host_commento"] = votoHost.Commento, ["voto_host_data"] = votoHost.Data,
		};
	}

	/// <summary>A stay as the viewer sees it: what may be done now follows the keys and the stay's steps (check-in, check-out, cleaning).</summary>
	JsonObject QrPeriodo(QuataRelJob j, QuataRelPeriodo p) => new()
	{
		["id"] = p.Id, ["dal"] = p.Dal, ["al"] = p.Al, ["tipo"] = "soggiorno", ["pagato"] = p.Pagato, ["note"] = p.Note,
		["n_notti"] = (DateTime.Parse(p.Al, CultureInfo.InvariantCulture) - DateTime.Parse(p.Dal, CultureInfo.InvariantCulture)).Days.ToString(),
		["checkin"] = p.Checkin, ["checkout"] = p.Checkout, ["pulizie"] = p.Pulizie,
		["can_checkin"] = j.HasKeys && p.Checkin == "0" ? "1" : "0",
		["can_checkout"] = j.HasKeys && p.Checkin == "1" && p.Checkout == "0" ? "1" : "0",
		["can_pulizie"] = j.HasKeys && p.Checkout == "1" ? "1" : "0",
		["foto"] = Array(p.Foto.Select(f => (JsonNode)QrPhoto(f))),
		["ospiti"] = Array(p.Ospiti.Select(o => (JsonNode)new JsonObject
		{
			["id"] = o.Id, ["id_periodo"] = p.Id, ["nome"] = o.Nome, ["cognome"] = o.Cognome, ["dob"] = o.Dob, ["sesso"] = o.Sesso, ["nazionalita"] = o.Nazionalita,
			["tipo_documento"] = o.TipoDocumento, ["n_documento"] = o.NDocumento, ["rilasciato_da"] = o.RilasciatoDa,
			["foto_documento"] = Array(o.FotoDocumento.Select(f => (JsonNode)QrPhoto(f))),
		})),
	};

	/// <summary>The stays are over once each one is checked out and cleaned: the keys go back and the votes open.</summary>
	static bool QrOver(QuataRelJob j) => j.Periodi.Count > 0 && j.Periodi.All(p => p.Checkout == "1" && p.Pulizie == "1");

	JsonObject QrJobJson(QuataRelJob j, string tipo)
	{
		var host = S.FindUser(j.IdCliente);
		var c1 = S.FindUser(j.IdCohost1);
		var c2 = S.FindUser(j.IdCohost2);
		var immobile = S.Immobili.FirstOrDefault(i => i.Id == j.IdImmobile) ?? new Immobile();
		var cohost = tipo is "COHOST1" or "COHOST2";
		return new()
		{
			["id"] = j.Id, ["progressivo"] = j.Progressivo, ["id_cliente"] = j.IdCliente, ["id_attivita"] = ActivityId, ["nome_utente"] = host?.Nome, ["cognome_utente"] = host?.Cognome,
			["data_servizio"] = j.DataServizio, ["data_servizio_fine"] = j.DataServizioFine, ["stato"] = j.Stato, ["data"] = j.Data,
			["indirizzo"] = immobile.Indirizzo, ["cap"] = ZonaOf("cap", immobile.IdCap)?.Nome, ["comune"] = ZonaOf("comune", immobile.IdComune)?.Nome, ["sigla"] = immobile.IdProvincia,
			["id_cohost1"] = j.IdCohost1, ["id_cohost2"] = j.IdCohost2, ["accepted_cohost1"] = j.IdCohost1 != "0" ? "1" : "0", ["accepted_cohost2"] = j.IdCohost2 != "0" ? "1" : "0",
			["prodotto"] = j.Prodotto, ["id_prodotto"] = j.IdProdotto,
			["nome_cohost1"] = c1?.Nome, ["cognome_cohost1"] = c1?.Cognome, ["nome_cohost2"] = c2?.Nome, ["cognome_cohost2"] = c2?.Cognome,
			["tipo_quatarel"] = tipo, ["backup"] = j.Backup,
			["cohost1"] = QrCohost(j, j.IdCohost1, j.DataServizio, j.DataServizioFine, j.VotoHost, j.DeactFrom1),
			["cohost2"] = j.IdCohost2 == "0" ? null : QrCohost(j, j.IdCohost2, j.DataServizio, j.DataServizioFine, new QuataRelVoto(), j.DeactFrom2, j.SwitchFrom),
			["history_cohost1"] = Array(j.Storico.Select(x => (JsonNode)QrCohost(j, x.IdUtente, x.Dal, x.Al, x.VotoHost))),
			["history_cohost2"] = new JsonArray(),
			["consegna_chiavi"] = new JsonObject
			{
				["consegna"] = j.Consegna, ["conferma_consegna"] = j.ConfermaConsegna, ["riconsegna"] = j.Riconsegna,
				["can_riconsegna"] = j.HasKeys && QrOver(j) ? "1" : "0", ["conferma_riconsegna"] = j.ConfermaRiconsegna,
			},
			["periodi"] = Array(j.Periodi.Select(p => (JsonNode)QrPeriodo(j, p))),
			["can_voto"] = QrOver(j) ? "1" : "0", ["can_voto_host"] = cohost ? "1" : "0",
			["mio_voto_host"] = new JsonObject { ["voto"] = j.VotoCohost.Voto, ["voto_commento"] = j.VotoCohost.Commento, ["voto_data"] = j.VotoCohost.Data },
		};
	}

	/// <summary>
	/// get_candidature: the jobs the viewer hosts or has asked to co-host; join: asks to co-host a job; decline: withdraws from one;
	/// get_quatarel: one job as the viewer's part sees it; consegna_chiavi / riconsegna_chiavi: the host hands the keys over and the co-host confirms, then back;
	/// checkin_conferma, checkout_conferma, pulizie_conferma: co-host 1 confirms a stay's step; nuovo_ospite (+ _file): a guest checked in;
	/// save_questionario (+ _file): the co-host's note and photos of the cleaned property; voto: the host votes a co-host, a co-host the host;
	/// deact_cohost / switch_cohost: a co-host steps down from a date, the backup and the primary switch from a date.
	/// </summary>
	JsonObject QuataRel()
	{
		if (U == null) return InvalidLogin();
		var j = QrJob(Get("id_prenotazioni_prodotti"));
		var tipo = j == null ? null : QrTipo(j);
		var periodo = S.Quatarel.SelectMany(x => x.Periodi.Select(p => (Job: x, P: p))).FirstOrDefault(x => x.P.Id == Get("id_periodo") && QrTipo(x.Job) == "COHOST1");
		switch (Action)
		{
			case "get_candidature":
				return Ok(new()
				{
					// the jobs under way first, then the candidatures waiting, the latest first
					["candidature"] = Array(S.Quatarel.Where(x => x.IdCliente == U.Id || x.Candidature.Any(c => c.IdUtente == U.Id))
						.OrderBy(x => QrTipo(x) == null).ThenByDescending(x => x.Candidature.FirstOrDefault(c => c.IdUtente == U.Id)?.Data ?? x.Data, StringComparer.Ordinal).Select(x =>
					{
						var immobile = S.Immobili.FirstOrDefault(i => i.Id == x.IdImmobile) ?? new Immobile();
						return (JsonNode)new JsonObject
						{
							["id"] = x.Id, ["progressivo"] = x.Progressivo, ["id_cliente"] = x.IdCliente, ["id_attivita"] = ActivityId, ["stato"] = x.Stato,
							["accepted_cohost1"] = x.IdCohost1 == U.Id || x.IdCliente == U.Id && x.IdCohost1 != "0" ? "1" : "0", ["accepted_cohost2"] = x.IdCohost2 == U.Id ? "1" : "0",
							["data"] = x.Candidature.FirstOrDefault(c => c.IdUtente == U.Id)?.Data ?? x.Data,
							["data_servizio"] = x.DataServizio, ["data_servizio_fine"] = x.DataServizioFine,
							["cap"] = ZonaOf("cap", immobile.IdCap)?.Nome, ["comune"] = ZonaOf("comune", immobile.IdComune)?.Nome, ["sigla"] = immobile.IdProvincia,
							["switch_cohost"] = x.SwitchFrom != QuataRelJob.NoDate, ["data_switch"] = x.SwitchFrom,
						};
					})),
				});
			case "join":
				if (j == null) return Error("Servizio non trovato", "404");
				if (j.IdCliente == U.Id) return Error("Non puoi candidarti come co-host del tuo immobile", "own_job");
				if (j.Candidature.Any(c => c.IdUtente == U.Id)) return Error("Ti sei già candidato per questo servizio", "already_joined");
				j.Candidature.Add(new QuataRelCandidatura { IdUtente = U.Id, Data = Now() });
				return Ok();
			case "decline":
				if (j == null || !j.Candidature.Any(c => c.IdUtente == U.Id)) return Error("Candidatura non trovata", "404");
				if (j.IdCohost1 == U.Id || j.IdCohost2 == U.Id) return Error("La candidatura è già stata accettata: usa DISATTIVA dall'area di gestione", "accepted");
				j.Candidature.RemoveAll(c => c.IdUtente == U.Id);
				return Ok();
			case "get_quatarel":
				if (tipo == null && j?.Candidature.Any(c => c.IdUtente == U.Id) == true) return Error("La tua candidatura non è ancora stata accettata", "not_accepted");
				if (tipo == null) return Error("Servizio non trovato", "404");
				return Ok(new() { ["quatarel"] = QrJobJson(j, tipo) });
			case "consegna_chiavi":
				if (tipo == "HOST" && j.IdCohost1 != "0" && j.Consegna == QuataRelJob.NoTime) { j.Consegna = Now(); return Ok(); }
				if (tipo == "COHOST1" && j.Consegna != QuataRelJob.NoTime && !j.HasKeys) { j.ConfermaConsegna = "1"; return Ok(); }
				return Error("Operazione non consentita", "not_allowed");
			case "riconsegna_chiavi":
				if (tipo == "COHOST1" && j.HasKeys && QrOver(j) && j.Riconsegna == QuataRelJob.NoTime) { j.Riconsegna = Now(); return Ok(); }
				if (tipo == "HOST" && j.Riconsegna != QuataRelJob.NoTime && j.ConfermaRiconsegna == "0") { j.ConfermaRiconsegna = "1"; j.Stato = "evasa"; return Ok(); }
				return Error("Operazione non consentita", "not_allowed");
			case "checkin_conferma":
			case "checkout_conferma":
			case "pulizie_conferma":
				if (periodo.P == null || periodo.Job.Id != Get("id_prenotazioni_prodotti")) return Error("Periodo non trovato", "404");
				var p = periodo.P;
				if (!periodo.Job.HasKeys) return Error("Conferma prima la presa in carico dell'immobile", "no_keys");
				if (Action == "checkin_conferma")
				{
					if (p.Ospiti.Count == 0) return Error("Inserisci almeno un ospite", "no_guests");
					p.Checkin = "1";
				}
				else if (Action == "checkout_conferma")
				{
					if (p.Checkin != "1") return Error("Il check-in non è stato confermato", "no_checkin");
					p.Checkout = "1";
				}
				else
				{
					if (p.Checkout != "1") return Error("Il check-out non è stato confermato", "no_checkout");
					p.Pulizie = "1";
				}
				return Ok();
			case "nuovo_ospite":
				if (periodo.P == null) return Error("Periodo non trovato", "404");
				if (new[] { "nome", "cognome", "dob", "sesso", "nazionalita", "tipo_documento", "n_documento", "rilasciato_da" }.FirstOrDefault(k => Blank(Get(k))) is { } gap)
					return Error("Compila il campo " + gap, "missing_field");
				var o = periodo.P.Ospiti.FirstOrDefault(x => x.Id == Get("id_ospite"));
				if (o == null)
					periodo.P.Ospiti.Add(o = new QuataRelOspite { Id = (S.Quatarel.SelectMany(x => x.Periodi).SelectMany(x => x.Ospiti).Select(x => int.TryParse(x.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1).ToString() });
				o.Nome = Get("nome"); o.Cognome = Get("cognome"); o.Dob = Get("dob"); o.Sesso = Get("sesso"); o.Nazionalita = Get("nazionalita");
				o.TipoDocumento = Get("tipo_documento"); o.NDocumento = Get("n_documento"); o.RilasciatoDa = Get("rilasciato_da");
				return Ok(new() { ["id_ospite"] = o.Id });
			case "nuovo_ospite_file":
				var ospite = periodo.P?.Ospiti.FirstOrDefault(x => x.Id == Get("id_ospite"));
				if (ospite == null) return Error("Ospite non trovato", "404");
				if (QrFile() == null) return Error("Nessun file ricevuto", "no_file");
				ospite.FotoDocumento.Add(QrFile());
				return Ok(new() { ["id_ospite"] = ospite.Id });
			case "save_questionario":
				if (periodo.P == null) return Error("Periodo non trovato", "404");
				if (Blank(Get("note"))) return Error("Compila il campo note", "missing_field");
				periodo.P.Note = Get("note");
				return Ok();
			case "save_questionario_file":
				if (periodo.P == null) return Error("Periodo non trovato", "404");
				if (QrFile() == null) return Error("Nessun file ricevuto", "no_file");
				periodo.P.Foto.Add(QrFile());
				return Ok();
			case "voto":
				if (tipo == null) return Error("Servizio non trovato", "404");
				if (!int.TryParse(Get("voto"), out var voto) || voto < 5 || voto > 10) return Error("Specifica un numero da 5 a 10", "invalid_vote");
				if (!QrOver(j)) return Error("Potrai votare al termine del servizio", "not_over");
				QuataRelVoto v = null;
				if (Get("voto_tipo") == "HOST" && tipo is "COHOST1" or "COHOST2" && Get("id_utente") == j.IdCliente) v = j.VotoCohost;
				else if (Get("voto_tipo") == "COHOST" && tipo == "HOST")
					v = Get("id_utente") == j.IdCohost1 ? j.VotoHost : j.Storico.FirstOrDefault(x => x.IdUtente == Get("id_utente"))?.VotoHost;
				if (v == null) return Error("Operazione non consentita", "not_allowed");
				if (v.Data != QuataRelJob.NoTime) return Error("Hai già espresso il tuo voto", "already_voted");
				v.Voto = voto.ToString(); v.Commento = Get("commento"); v.Data = Now();
				return Ok();
			case "deact_cohost":
			case "switch_cohost":
				if (!DateTime.TryParseExact(Get("data"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from) || from.Date < DateTime.Today)
					return Error("Indica una data da oggi in poi", "invalid_date");
				if (Action == "switch_cohost")
				{
					if (tipo != "HOST" || j.IdCohost2 == "0" || j.Backup != "1") return Error("Operazione non consentita", "not_allowed");
					j.SwitchFrom = Get("data");
				}
				else if (tipo == "COHOST1") j.DeactFrom1 = Get("data");
				else if (tipo == "COHOST2") j.DeactFrom2 = Get("data");
				else return Error("Operazione non consentita", "not_allowed");
				return Ok();
		}
		return UnknownAction();
	}

	/// <summary>get_messages: the job's chat (new ones after last_message, older ones before oldest_id); send_message: adds the viewer's text. Only the host and the job's co-hosts (former ones read only).</summary>
	JsonObject QuataRelChat()
	{
		if (U == null) return InvalidLogin();
		var j = QrJob(Get("id_quatarel"));
		var tipo = j == null ? null : QrTipo(j);
		if (tipo == null) return Error("Chat non trovata", "404");
		switch (Action)
		{
			case "get_messages":
				const int limit = 20;
				var list = j.Chat.OrderBy(m => m.Data, StringComparer.Ordinal).ToList();
				var page = !Blank(Get("oldest_id")) ? list.Where(m => string.CompareOrdinal(m.Data, Get("oldest_id")) < 0).TakeLast(limit).ToList()
					: !Blank(Get("last_message")) ? list.Where(m => string.CompareOrdinal(m.Data, Get("last_message")) > 0).ToList()
					: list.TakeLast(limit).ToList();
				foreach (var m in j.Chat) m.LettoDa.Add(U.Id);
				return Ok(new()
				{
					["messages"] = Array(page.Select(m => (JsonNode)new JsonObject
					{
						["id"] = m.Id, ["id_attivita"] = ActivityId, ["indice_sede"] = "0", ["id_utente"] = m.Mittente, ["id_room"] = j.Id,
						["recipient"] = m.Mittente == U.Id ? "utente" : "iscritto", ["tipo"] = m.Tipo, ["testo"] = m.Testo, ["_data"] = m.Data,
						["letto"] = m.LettoDa.Any(x => x != m.Mittente) ? "1" : "0", ["letto_crm"] = m.LettoDa.Any(x => x != m.Mittente) ? "1" : "0", ["nome"] = NameOf(m.Mittente),
					})),
					["limit_number"] = limit, ["messaggi_letti"] = 0, ["bannato"] = "0", ["project_name"] = "#" + j.Progressivo + " - " + j.Prodotto,
				});
			case "send_message":
				if (tipo is "EXCOHOST1") return Error("La chat è in sola lettura", "read_only");
				if (Blank(Get("testo"))) return Error("Scrivi un messaggio", "empty");
				var stamp = StampAfter(j.Chat.Select(m => m.Data).DefaultIfEmpty("").Max(StringComparer.Ordinal));
				var msg = new ChatMessage { Id = (j.Chat.Count + 1).ToString(), Data = stamp, Mittente = U.Id, Recipient = "iscritto", Testo = Get("testo").Trim() };
				msg.LettoDa.Add(U.Id);
				j.Chat.Add(msg);
				return Ok(new() { ["last_message"] = stamp });
		}
		return UnknownAction();
	}
}
