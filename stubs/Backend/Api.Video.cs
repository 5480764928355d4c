// Stand-in of the app's backend for local runs and tests: api_videocall_utils.php's live broadcast and one-to-one call actions (the admin's availability and calls to a customer are in Api.Admin.cs).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	/// <summary>The messaging account of the viewer: the user's, or the device's for a guest.</summary>
	string RtmAccount => U != null ? "utente_" + U.Id : "ospite_" + Get("device");

	/// <summary>user_token: the messaging account and the token issued to it (the same for the account's later requests).</summary>
	JsonObject RtmUserToken(string idLive = null)
	{
		var account = RtmAccount;
		if (!S.RtmTokens.TryGetValue(account, out var token))
			S.RtmTokens[account] = token = Guid.NewGuid().ToString("N");
		S.RtmOwners[account] = U?.Id;
		return new()
		{
			["channel_name"] = account, ["token"] = token, ["id_cliente"] = U?.Id, ["id_live"] = idLive, ["in_call"] = "0", ["in_queue"] = "0",
			["is_admin"] = U?.IsAdmin == true ? "1" : "0", ["token_expiration_date"] = DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
		};
	}

	JsonObject LiveJson(string id, string channel, string token, string titolo, string titoloCall) => new()
	{
		["id"] = id, ["id_attivita"] = ActivityId, ["app_id"] = S.Video.AppId, ["channel_name"] = channel, ["rtm_channel_name"] = channel + "_rtm", ["token"] = token,
		["titolo"] = titolo, ["titolo_call"] = titoloCall, ["disponibile"] = "1", ["online"] = "1", ["interactive"] = S.Video.Interactive ? "1" : "0",
		["channel_name_communication"] = channel + "_com", ["token_communication"] = token,
	};

	/// <summary>The live as its viewers and its host get it, with the stream and the waiting callers.</summary>
	JsonObject LiveReply(Diretta d) => Ok(new()
	{
		["current_video_live"] = LiveJson(d.Id, d.Canale, d.Token, S.Video.Titolo, S.Video.TitoloCall),
		["streams"] = d.IdStream == null ? new JsonArray() : new JsonArray(new JsonObject { ["id_stream"] = d.IdStream }),
		["user_token"] = RtmUserToken(d.Id), ["in_coda"] = CallsWaiting(d.IdHost),
	});

	/// <summary>The calls ringing for an operator, not yet taken.</summary>
	string CallsWaiting(string operatore) => S.VideoCalls.Count(c => c.Chiamato == operatore && c.Stato == "squilla").ToString();

	VideoCall MyCall() => S.VideoCalls.FirstOrDefault(c => c.Id == Get("call_id") && (c.Chiamante == U.Id || c.Chiamato == U.Id));
	static bool Open(VideoCall c) => c.Stato is "squilla" or "in_corso";

	/// <summary>The call as the admin's or the customer's call screen gets it: answering a ringing call puts it in progress.</summary>
	JsonObject CallReply(VideoCall c)
	{
		if (c == null) return Error("Chiamata non trovata", "404");
		if (!Open(c)) return Error("La chiamata è terminata", "call_ended");
		if (c.Stato == "squilla" && c.Chiamato == U.Id) c.Stato = "in_corso";
		var other = c.Chiamante == U.Id ? c.Chiamato : c.Chiamante;
		var reply = Ok(new()
		{
			["current_video_live"] = LiveJson(c.Id, "chiamata_" + c.Id, Guid.NewGuid().ToString("N"), S.Video.TitoloCall, NameOf(other)),
			["streams"] = S.CallStreams.TryGetValue(c.Id, out var st) ? new JsonArray(new JsonObject { ["id_stream"] = st }) : new JsonArray(),
			["in_coda"] = CallsWaiting(U.IsAdmin ? U.Id : other),
		});
		reply["user_token"] = RtmUserToken();
		return reply;
	}

	/// <summary>The actions of api_videocall_utils.php other than the admin's availability and calls to a customer.</summary>
	JsonObject Videocall()
	{
		var d = S.DirettaInCorso;
		switch (Action)
		{
			// the viewer's live
			case "get_variables":
				if (d == null) return Ok();
				d.Spettatori.Add(RtmAccount);
				return LiveReply(d);
			case "fix_online":
				d?.Spettatori.Remove(RtmAccount);
				return Ok();
		}
		if (U == null) return InvalidLogin();
		bool host = d != null && d.IdHost == U.Id;
		switch (Action)
		{
			// the host's live
			case "start_live":
				if (!U.CanLive) return Error("Non sei abilitato alle dirette", "not_enabled");
				if (d != null && !host) return Error("È già in corso una diretta", "live_running");
				if (d == null) S.Dirette.Add(d = new Diretta { Id = S.NewVideoId(), IdHost = U.Id, Token = Guid.NewGuid().ToString("N"), Inizio = Now() });
				var live = LiveReply(d);
				live["rtmp"] = S.Video.RtmpUrl.Count > 0;
				live["rtmp_url"] = new JsonArray(S.Video.RtmpUrl.Select(u => (JsonNode)u).ToArray());
				return live;
			case "set_stream":
				if (!host) return Error("Nessuna diretta in corso", "no_live");
				if (Blank(Get("id_stream"))) return Error("Stream non valido");
				d.IdStream = Get("id_stream");
				d.Quality = Get("quality");
				return LiveReply(d);
			case "stay_up":
				if (!host) return Error("Nessuna diretta in corso", "no_live");
				d.UltimoStayUp = Now();
				return LiveReply(d);
			case "stop_live":
				if (!host) return Error("Nessuna diretta in corso", "no_live");
				d.Chiusa = true;
				return Ok();
			case "enqueue":
				if (!host) return Error("Nessuna diretta in corso", "no_live");
				var device = Get("device");
				if (device == null || !S.RtmOwners.TryGetValue(device, out var owner)) return Error("Utente non trovato", "404");
				return Ok(new() { ["user"] = NameOf(owner), ["device"] = device, ["immagine"] = "", ["time"] = DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture) });
			case "message_send":
				if (Blank(Get("message"))) return Error("Scrivi un messaggio", "empty_message");
				if (Get("call_id") != null ? MyCall() == null : !host) return Error("Nessuna diretta in corso", "no_live");
				if (Get("call_id") == null) d.Messaggi.Add(Get("message"));
				return Ok(new() { ["message"] = Get("message"), ["user_display_name"] = NameOf(U.Id), ["immagine"] = "" });
			case "send_push":
				if (!host) return Error("Nessuna diretta in corso", "no_live");
				S.LivePushes.Add(S.Video.Titolo);
				return Ok();

			// one-to-one calls
			case "check_call":
				return MyCall() is { } c && Open(c) ? Ok() : Error("La chiamata è terminata", "call_ended");
			case "call_busy":
				var declined = MyCall();
				if (declined == null || declined.Chiamato != U.Id) return Error("Chiamata non trovata", "404");
				if (declined.Stato == "squilla") declined.Stato = "occupata";
				return Ok(new() { ["id_call"] = declined.Id, ["busy"] = true });
			case "start_call_admin":
			case "get_variables_user_call":
				return CallReply(MyCall());
			case "set_stream_call":
				var streamed = MyCall();
				if (streamed == null || streamed.Stato != "in_corso") return Error("La chiamata è terminata", "call_ended");
				if (Blank(Get("id_stream"))) return Error("Stream non valido");
				S.CallStreams[streamed.Id] = Get("id_stream");
				return CallReply(streamed);
			case "stay_up_call":
			case "stay_up_call_client":
				var up = MyCall();
				return up?.Stato == "in_corso" ? CallReply(up) : Error("La chiamata è terminata", "call_ended");
			case "stop_call":
				var stopped = MyCall();
				if (stopped == null) return Error("Chiamata non trovata", "404");
				if (Open(stopped)) stopped.Stato = "conclusa";
				return Ok();
			case "make_call_next":
				// the operator takes the customer who has waited longest
				var next = S.VideoCalls.FirstOrDefault(c => c.Id == Get("call_id") && c.Chiamato == U.Id)
					?? S.VideoCalls.FirstOrDefault(c => c.Chiamato == U.Id && c.Stato == "squilla" && c.Id != Get("call_id_current"));
				if (next == null) return Ok(new() { ["no_user"] = true });
				if (next.Stato == "squilla") next.Stato = "in_corso";
				return Ok(new() { ["id_call"] = next.Id, ["username"] = NameOf(next.Chiamante), ["start_call"] = next.Stato == "in_corso", ["num_da_chiamare"] = "1", ["num_giro"] = "1", ["busy"] = false, ["no_user"] = false });
		}
		return UnknownAction();
	}

	/// <summary>make_call_client from a customer (the call page, or the live's request button): the call rings for an available operator, the least busy, until one answers.</summary>
	JsonObject CallOperator()
	{
		var call = S.VideoCalls.FirstOrDefault(c => c.Id == Get("call_id") && c.Chiamante == U.Id);
		if (call == null)
		{
			var op = S.Users.Where(u => u.IsAdmin && u.EnabledChiamate && u.DisponibileChiamate && u.Id != U.Id)
				.OrderBy(u => S.VideoCalls.Count(c => c.Chiamato == u.Id && Open(c))).FirstOrDefault();
			if (op == null) return Ok(new() { ["no_user"] = true });
			S.VideoCalls.Add(call = new VideoCall { Id = S.NewAdminId(), Chiamante = U.Id, Chiamato = op.Id });
		}
		return Ok(new() { ["id_call"] = call.Id, ["username"] = NameOf(call.Chiamato), ["start_call"] = call.Stato == "in_corso", ["squilla"] = call.Stato == "squilla" ? "1" : "0", ["busy"] = call.Stato == "occupata", ["no_user"] = false });
	}
}
