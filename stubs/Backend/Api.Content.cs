// Stand-in of the app's backend for local runs and tests: the business content endpoints (favourites, check-in, announcements, surveys, forms, galleries, records, business cards).
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	/// <summary>get: the user's favourite businesses; create / delete: marks or unmarks activity_id.</summary>
	JsonObject Favourites()
	{
		if (U == null) return InvalidLogin();
		if (!S.Favourites.TryGetValue(U.Id, out var mine)) S.Favourites[U.Id] = mine = new();
		var id = Get("activity_id");
		switch (Action)
		{
			case "get":
				return Ok(new() { ["favourites"] = Array(mine.Where(f => f == ActivityId).Select(f => S.Activity.DeepClone())) });
			case "create":
			case "delete":
				if (id != ActivityId) return Error("Attività non trovata", "404");
				if (Action == "create") mine.Add(id); else mine.Remove(id);
				return Ok();
		}
		return UnknownAction();
	}

	/// <summary>The user with their check-ins, as the check-in reply carries it.</summary>
	JsonObject UserWithCheckins(User u)
	{
		var j = UserJson(u);
		foreach (var (type, key) in new[] { ("room", "room"), ("ombrellone", "ombrellone") })
			if (S.Checkins.TryGetValue(u.Id + "|" + type, out var c))
				j["checkin_" + type] = new JsonObject { [key] = c.Oggetto, ["id"] = c.Id, ["data_in"] = c.DataIn, ["id_sede"] = c.IdSede, ["success"] = 1 };
		return j;
	}

	/// <summary>The code of a room or beach spot checks the user in; terms not yet accepted come back first as a disclaimer (accepted=0).</summary>
	JsonObject Checkin()
	{
		if (U == null) return InvalidLogin();
		string code = Get("code")?.Trim(), type = Blank(Get("type")) ? "room" : Get("type");
		if (Get("accepted") == "1") S.CheckinAccepted.Add(U.Id);
		else if (!Blank(S.CheckinDisclaimer) && !S.CheckinAccepted.Contains(U.Id))
			return Ok(new() { ["checkin_effettuato"] = 0, ["disclaimer"] = S.CheckinDisclaimer });
		if (Blank(code)) return Error("Inserisci il codice", "empty_code");
		var found = S.CheckinCodes.FirstOrDefault(c => c.Type == type && string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
		if (found == null) return Error("Codice di check-in non valido", "wrong_code");
		var done = new CheckinDone { Oggetto = found.Oggetto, Id = (S.Checkins.Count + 1).ToString(), DataIn = DateTime.Now.ToString("dd/MM/yyyy HH:mm"), IdSede = found.IdSede };
		S.Checkins[U.Id + "|" + type] = done;
		return Ok(new()
		{
			["checkin_effettuato"] = 1, ["id_attivita"] = ActivityId, ["id_oggetto"] = done.Id, ["oggetto"] = found.Oggetto, ["user"] = UserWithCheckins(U),
		});
	}

	/// <summary>One announcement by id_comunicazione, if the viewer may read it; it and its notification count as read.</summary>
	JsonObject Comunicazione()
	{
		if (BadToken) return InvalidLogin();
		var c = S.Comunicazioni.OfType<JsonObject>().FirstOrDefault(x => x["id"]?.ToString() == Get("id_comunicazione"));
		if (c == null) return Error("Comunicazione non trovata", "404");
		if (c["id_utente"] is { } to && to.ToString() != U?.Id) return Error("Comunicazione riservata", "403");
		S.ComunicazioniLette.Add(Viewer + "|" + c["id"]);
		foreach (var n in Visible().Where(n => n.Tipo == "comunicazione" && n.IdElemento == c["id"]?.ToString()))
			n.ReadBy.Add(Viewer);
		return Ok(new() { ["comunicazioni"] = new JsonArray(c.DeepClone()) });
	}

	JsonObject Survey(string id) => S.Sondaggi.OfType<JsonObject>().FirstOrDefault(x => x["id"]?.ToString() == id);
	static List<JsonObject> Questions(JsonObject survey) => (survey["domande"] as JsonArray ?? new()).OfType<JsonObject>().ToList();

	/// <summary>A question as the app reads it; with counts, each answer carries how many gave it and its share.</summary>
	JsonObject QuestionJson(JsonObject survey, JsonObject q, bool counts = false)
	{
		string sid = survey["id"]?.ToString(), qid = q["id"]?.ToString();
		var given = S.SurveyAnswers.Where(a => a.IdSondaggio == sid && a.IdDomanda == qid).ToList();
		var risposte = (q["risposte"] as JsonArray ?? new()).OfType<JsonObject>().Select((r, i) =>
		{
			var c = (JsonObject)r.DeepClone();
			c["id_domanda"] = qid; c["id_risposta"] = c["id"]?.DeepClone(); c["ordine"] = (i + 1).ToString(); c["libera"] ??= "0";
			if (counts)
			{
				var n = given.Count(a => a.IdRisposta == r["id"]?.ToString());
				c["numero_risposte"] = n.ToString();
				c["perc"] = given.Count == 0 ? 0 : Math.Round(100.0 * n / given.Count, 1);
			}
			return (JsonNode)c;
		});
		return new() { ["id"] = qid, ["id_domanda"] = qid, ["id_sondaggio"] = sid, ["testo"] = q["testo"]?.DeepClone(), ["risposte"] = Array(risposte), ["risposte_totali"] = given.Count };
	}

	/// <summary>get_survey: the survey as this user stands with it; send_answer: stores the answer to id_domanda (if any) and returns the next question, none once completed; get_prev_answer: the question answered before id_domanda; get_result: the counts of every question.</summary>
	JsonObject Sondaggi()
	{
		if (BadToken) return InvalidLogin();
		var survey = Survey(Get("id_sondaggio") ?? Get("survey_id"));
		if (survey == null && Action != "get_prev_answer") return Error("Sondaggio non trovato", "404");
		string sid = survey?["id"]?.ToString();
		List<SurveyAnswer> Mine(string s) => S.SurveyAnswers.Where(a => a.IdUtente == U?.Id && a.IdSondaggio == s).ToList();
		switch (Action)
		{
			case "get_survey":
				var c = (JsonObject)survey.DeepClone();
				c.Remove("domande");
				c["id_attivita"] = ActivityId;
				c["data_completato"] = U != null && S.SurveysCompleted.TryGetValue(U.Id + "|" + sid, out var when) ? when : null;
				c["da_completare"] = U != null && c["data_completato"] == null && Mine(sid).Count > 0;
				return Ok(new() { ["sondaggi"] = new JsonArray(c) });
			case "send_answer":
				if (U == null) return InvalidLogin();
				var questions = Questions(survey);
				if (S.SurveysCompleted.ContainsKey(U.Id + "|" + sid)) return Ok(new() { ["domanda"] = null });
				JsonObject next;
				if (!Blank(Get("id_domanda")))
				{
					var q = questions.FirstOrDefault(x => x["id"]?.ToString() == Get("id_domanda"));
					var r = (q?["risposte"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => x["id"]?.ToString() == Get("risposta"));
					if (r == null) return Error("Risposta non valida", "wrong_answer");
					if ((string)r["libera"] == "1" && Blank(Get("risposta_libera"))) return Error("Scrivi la tua risposta", "empty_answer");
					// answering a question again (after going back) replaces the earlier answer and those after it
					var mine = Mine(sid);
					var at = mine.FindIndex(a => a.IdDomanda == Get("id_domanda"));
					if (at >= 0) foreach (var a in mine.Skip(at)) S.SurveyAnswers.Remove(a);
					S.SurveyAnswers.Add(new SurveyAnswer { IdUtente = U.Id, IdSondaggio = sid, IdDomanda = Get("id_domanda"), IdRisposta = Get("risposta"), Libera = (string)r["libera"] == "1" ? Get("risposta_libera") : null });
					var succ = r["id_domanda_succ"]?.ToString();
					next = !Blank(succ) ? questions.FirstOrDefault(x => x["id"]?.ToString() == succ) : questions.SkipWhile(x => x != q).Skip(1).FirstOrDefault();
				}
				else
				{
					// the first question not answered yet
					var done = Mine(sid);
					next = done.Count == 0 ? questions.FirstOrDefault() : null;
					if (done.Count > 0)
					{
						var q = questions.First(x => x["id"]?.ToString() == done[^1].IdDomanda);
						var r = (q["risposte"] as JsonArray).OfType<JsonObject>().First(x => x["id"]?.ToString() == done[^1].IdRisposta);
						var succ = r["id_domanda_succ"]?.ToString();
						next = !Blank(succ) ? questions.FirstOrDefault(x => x["id"]?.ToString() == succ) : questions.SkipWhile(x => x != q).Skip(1).FirstOrDefault();
					}
				}
				if (next == null)
				{
					S.SurveysCompleted[U.Id + "|" + sid] = Now();
					return Ok(new() { ["domanda"] = null });
				}
				return Ok(new() { ["domanda"] = QuestionJson(survey, next) });
			case "get_prev_answer":
				if (U == null) return InvalidLogin();
				var current = S.Sondaggi.OfType<JsonObject>().FirstOrDefault(s => Questions(s).Any(x => x["id"]?.ToString() == Get("id_domanda")));
				if (current == null) return Error("Domanda non trovata", "404");
				var path = Mine(current["id"]?.ToString());
				var idx = path.FindIndex(a => a.IdDomanda == Get("id_domanda"));
				var prev = idx > 0 ? path[idx - 1] : idx < 0 && path.Count > 0 ? path[^1] : null;
				if (prev == null) return Error("Questa è la prima domanda", "first_question");
				return Ok(new() { ["domanda"] = QuestionJson(current, Questions(current).First(x => x["id"]?.ToString() == prev.IdDomanda)) });
			case "get_result":
				return Ok(new() { ["domande"] = Array(Questions(survey).Select(q => (JsonNode)QuestionJson(survey, q, true))) });
		}
		return UnknownAction();
	}

	JsonObject Form(string id) => S.Forms.OfType<JsonObject>().FirstOrDefault(x => x["id"]?.ToString() == id);

	/// <summary>get: the form id_form with its fields; send_mail: mails the business the form sent as id_form_iscritti.</summary>
	JsonObject Forms()
	{
		if (BadToken) return InvalidLogin();
		switch (Action)
		{
			case "get":
				var f = Form(Get("id_form"));
				if (f == null) return Error("Form non trovata", "404");
				var c = (JsonObject)f.DeepClone();
				c["id_attivita"] = ActivityId;
				c["id_form_iscritto"] = Get("id_form_iscritto");
				c["ultimo_invio"] = S.FormsSent.LastOrDefault(s => s.IdForm == Get("id_form") && s.Viewer == Viewer) is { } last ? last.Id : null;
				return Ok(new() { ["forms"] = new JsonArray(c) });
			case "send_mail":
				var sent = S.FormsSent.FirstOrDefault(s => s.Id == Get("id_form_iscritti") && s.Viewer == Viewer);
				if (sent == null) return Error("Form non trovata", "404");
				sent.Mailed = true;
				return Ok(new() { ["form"] = Form(sent.IdForm)?["titolo"]?.DeepClone() });
		}
		return UnknownAction();
	}

	/// <summary>save of a form (api_user_fields_v2.php with id_form): the "campo_{id}" answers, every required one filled, are kept as one form sent.</summary>
	JsonObject FormSave()
	{
		if (BadToken) return InvalidLogin();
		if (Action != "save") return UnknownAction();
		var f = Form(Get("id_form"));
		if (f == null) return Error("Form non trovata", "404");
		var sent = new FormSent { Id = (S.FormsSent.Count + 1).ToString(), IdForm = f["id"].ToString(), Viewer = Viewer };
		foreach (var d in (f["campi"] as JsonArray ?? new()).OfType<JsonObject>())
		{
			var v = Get("campo_" + d["id"]);
			if ((string)d["obbligatorio"] == "1" && Blank(v)) return Error("Compila il campo " + d["intestazione"], "missing_field");
			sent.Valori[d["id"].ToString()] = v;
		}
		S.FormsSent.Add(sent);
		return FormToPay(f, Ok(new() { ["id_form_iscritti"] = sent.Id, ["obbligatorio"] = false, ["da_pagare"] = false, ["totale_da_pagare"] = 0, ["id_prenotazione"] = "0" }));
	}

	static JsonObject ById(JsonArray list, string id) => list.OfType<JsonObject>().FirstOrDefault(x => x["id"]?.ToString() == id);

	/// <summary>The item, counted as seen by this viewer, with the business's id.</summary>
	JsonObject Seen(string kind, JsonObject item)
	{
		S.Visualizzazioni.Add(kind + "|" + item["id"] + "|" + Viewer);
		var c = (JsonObject)item.DeepClone();
		c["id_attivita"] = ActivityId;
		return c;
	}

	/// <summary>One photo gallery by gallery_id.</summary>
	JsonObject Gallery()
	{
		if (BadToken) return InvalidLogin();
		var g = ById(S.Gallerie, Get("gallery_id"));
		if (g == null) return Error("Galleria non trovata", "404");
		return Ok(new() { ["gallerie"] = new JsonArray(Seen("gallery", g)), ["titolo"] = g["titolo"]?.DeepClone(), ["testo"] = g["testo"]?.DeepClone() });
	}

	/// <summary>video_gallery_id: one video gallery; video_id: one video of any gallery.</summary>
	JsonObject VideoGallery()
	{
		if (BadToken) return InvalidLogin();
		if (!Blank(Get("video_id")))
		{
			var v = S.GallerieVideo.OfType<JsonObject>().SelectMany(g => (g["video"] as JsonArray ?? new()).OfType<JsonObject>()).FirstOrDefault(x => x["id"]?.ToString() == Get("video_id"));
			return v == null ? Error("Video non trovato", "404") : Ok(new() { ["video"] = Seen("video", v) });
		}
		var g = ById(S.GallerieVideo, Get("video_gallery_id"));
		if (g == null) return Error("Galleria non trovata", "404");
		return Ok(new() { ["gallerie_video"] = new JsonArray(Seen("video_gallery", g)), ["titolo"] = g["titolo"]?.DeepClone(), ["testo"] = g["testo"]?.DeepClone() });
	}

	/// <summary>The video galleries of the category sent as video_gallery_id, with the category's title and text.</summary>
	JsonObject VideoCategory()
	{
		if (BadToken) return InvalidLogin();
		var cat = ById(S.CategorieVideo, Get("video_gallery_id"));
		if (cat == null) return Error("Categoria non trovata", "404");
		S.Visualizzazioni.Add("video_category|" + cat["id"] + "|" + Viewer);
		var list = S.GallerieVideo.OfType<JsonObject>().Where(g => g["id_categoria"]?.ToString() == cat["id"]?.ToString()).Select(g => (JsonNode)g.DeepClone());
		return Ok(new() { ["gallerie_video"] = Array(list), ["titolo"] = cat["titolo"]?.DeepClone(), ["testo"] = cat["testo"]?.DeepClone() });
	}

	/// <summary>One live stream by video_id.</summary>
	JsonObject VideoLive()
	{
		if (BadToken) return InvalidLogin();
		var v = ById(S.VideoLive, Get("video_id"));
		return v == null ? Error("Diretta non trovata", "404") : Ok(new() { ["video"] = Seen("videolive", v) });
	}

	/// <summary>set_impression: counts the banner id as seen and answers where it leads.</summary>
	JsonObject Banner()
	{
		if (BadToken) return InvalidLogin();
		if (Action != "set_impression") return UnknownAction();
		var b = ById(S.Banners, Get("id"));
		if (b == null) return Error("Banner non trovato", "404");
		S.Impressions.Add("banner|" + b["id"] + "|" + Viewer);
		return Ok(new() { ["title"] = b["title"]?.DeepClone(), ["url"] = b["url"]?.DeepClone() });
	}

	/// <summary>check_qrcode: what the scanned code leads to, with its scans counted.</summary>
	JsonObject QrCode()
	{
		if (BadToken) return InvalidLogin();
		var q = S.QrCodes.OfType<JsonObject>().FirstOrDefault(x => string.Equals(x["code"]?.ToString(), Get("code")?.Trim(), StringComparison.OrdinalIgnoreCase));
		if (q == null) return Error("Codice QR non valido", "wrong_code");
		S.Impressions.Add("qr|" + q["code"] + "|" + Viewer);
		var c = (JsonObject)q.DeepClone();
		c["id_attivita"] = ActivityId;
		c["visite"] = S.Impressions.Count(i => i.StartsWith("qr|" + q["code"] + "|")).ToString();
		return Ok(new() { ["code"] = c });
	}

	/// <summary>The viewer's profile (the id of their answers) for the questionnaire of a CMS page, if they answered it.</summary>
	string Profilo(string questionario) =>
		questionario == "0" ? null : S.QuestionariCompilati.LastOrDefault(q => q.IdForm == questionario && q.Viewer == Viewer)?.Id;

	/// <summary>A code scanned at a reserved CMS page: one of the business's access codes grants the access.</summary>
	JsonObject AccessoRiservato()
	{
		if (BadToken) return InvalidLogin();
		var code = S.CodiciAccesso.FirstOrDefault(c => string.Equals(c, Get("code")?.Trim(), StringComparison.OrdinalIgnoreCase));
		if (code == null) return Error("Codice di accesso non valido", "wrong_code");
		S.AccessiRiservati.Add(Viewer + "|" + code);
		return Ok();
	}

	/// <summary>get: the questionnaire id_questionario with its fields; save: the "campo_{id}" answers, every required one filled, become the viewer's profile.</summary>
	JsonObject Questionario()
	{
		if (BadToken) return InvalidLogin();
		var f = ById(S.Questionari, Get("id_questionario"));
		if (f == null) return Error("Questionario non trovato", "404");
		switch (Action)
		{
			case "get":
				var c = (JsonObject)f.DeepClone();
				c["id_attivita"] = ActivityId;
				return Ok(new() { ["forms"] = new JsonArray(c) });
			case "save":
				var sent = new FormSent { Id = (S.QuestionariCompilati.Count + 1).ToString(), IdForm = f["id"].ToString(), Viewer = Viewer };
				foreach (var d in (f["campi"] as JsonArray ?? new()).OfType<JsonObject>())
				{
					var v = Get("campo_" + d["id"]);
					if ((string)d["obbligatorio"] == "1" && Blank(v)) return Error("Compila il campo " + d["intestazione"], "missing_field");
					sent.Valori[d["id"].ToString()] = v;
				}
				S.QuestionariCompilati.Add(sent);
				return Ok(new() { ["id_questionario_iscritti"] = sent.Id, ["id_profilo"] = sent.Id, ["obbligatorio"] = false, ["da_pagare"] = false, ["totale_da_pagare"] = 0, ["id_prenotazione"] = "0" });
		}
		return UnknownAction();
	}

	/// <summary>get_schede: the records whose owner or answers hold testo (a login first, when the records' configuration asks for one).</summary>
	JsonObject Schede()
	{
		if (BadToken) return InvalidLogin();
		if (Action != "get_schede") return UnknownAction();
		if ((bool?)S.Configuration["schede_config"]?["login_required"] == true && U == null) return InvalidLogin();
		var q = (Get("testo") ?? "").Trim();
		if (q.Length == 0) return Error("Inserisci il testo da cercare");
		bool Has(JsonNode n) => n?.ToString().Contains(q, StringComparison.OrdinalIgnoreCase) == true;
		var found = S.Schede.OfType<JsonObject>().Where(s => Has(s["utente"]) || (s["campi"] as JsonArray ?? new()).OfType<JsonObject>().Any(c => Has(c["risposta"])));
		return Ok(new() { ["schede"] = Array(found.Select(s => s.DeepClone())) });
	}
}
