// Stand-in of the app's backend for local runs and tests: the customer's chats (list, agents, support), the project folders with their documents and chat, the community.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	// ---- the customer's chats (api_chat.php, served with CustomerChat) ----

	string IdAssistenza => S.Configuration["id_attivita_assistenza"]?.ToString();

	/// <summary>Which of the customer's chats a request of api_chat.php is about: with an agent (destinatario_id; "all" writes to every agent), with the support activity (its activity_id), or with the business.</summary>
	string CustomerChatTipo() => !Blank(Get("destinatario_id")) ? "agente:" + Get("destinatario_id")
		: !Blank(IdAssistenza) && Get("activity_id") == IdAssistenza ? "assistenza" : "cliente";

	/// <summary>The window title of a customer chat: the agent's name, the support activity's or the business's.</summary>
	string CustomerChatTitolo(string tipo) => tipo == "assistenza" ? S.Configuration["nome_attivita_assistenza"]?.ToString()
		: tipo.StartsWith("agente:") ? S.FindUser(tipo[7..]) is { IsAgente: true } a ? a.Nome + " " + a.Cognome : null
		: S.Activity["nome"]?.ToString();

	/// <summary>A file sent with a message: its bytes (as the request carried them) are served under /files/ from now on.</summary>
	string KeepFile(string file)
	{
		if (file != null && Get("file:" + file) is { } bytes) S.PublicFiles[file] = bytes;
		return file;
	}

	/// <summary>get_chats: the customer's conversations with the business and with the support activity; the id is the activity's, which the app opens the chat with.</summary>
	JsonObject CustomerChats(string cliente) => Ok(new()
	{
		["chats"] = Array(S.Chats.Where(c => c.Cliente == cliente && (c.Tipo is "cliente" or "assistenza") && c.Messaggi.Count > 0)
			.OrderByDescending(c => c.Messaggi[^1].Data, StringComparer.Ordinal).Select(c => (JsonNode)new JsonObject
			{
				["id"] = c.Tipo == "assistenza" ? IdAssistenza : ActivityId, ["indice_sede"] = "0",
				["nome"] = c.Tipo == "assistenza" ? S.Configuration["nome_attivita_assistenza"]?.ToString() : S.Activity["nome"]?.ToString(), ["sede"] = "",
				["testo"] = c.Messaggi[^1].Testo ?? c.Messaggi[^1].Tipo, ["data"] = c.Messaggi[^1].Data[..16],
				["non_letti"] = c.Messaggi.Count(m => m.Recipient == "iscritto" && !m.LettoDa.Contains(cliente)),
			})),
	});

	/// <summary>The agents (api_chat_agenti.php get_agenti) with the viewer's last message to each; while a chat with one agent is open the others are not available.</summary>
	JsonObject ChatAgenti()
	{
		if (Action != "get_agenti") return UnknownAction();
		if (BadToken) return InvalidLogin();
		ChatThread Thread(string id) => S.Chats.FirstOrDefault(c => c.Cliente == Viewer && c.Tipo == "agente:" + id);
		var aperta = S.Chats.FirstOrDefault(c => c.Cliente == Viewer && c.Tipo.StartsWith("agente:") && c.Tipo != "agente:all" && !c.Chiusa && c.Messaggi.Count > 0);
		return Ok(new()
		{
			["titolo"] = "I nostri agenti", ["testo_1"] = "Scegli con chi parlare", ["testo_2"] = "Scrivi a tutti gli agenti",
			["agenti"] = Array(S.Users.Where(a => a.IsAgente && a.Id != U?.Id).Select(a => Thread(a.Id) is var t ? (JsonNode)new JsonObject
			{
				["id"] = a.Id, ["id_attivita"] = ActivityId, ["email"] = a.Email, ["nome"] = a.Nome, ["cognome"] = a.Cognome, ["presentazione"] = "Agente",
				["testo"] = t?.Messaggi.LastOrDefault()?.Testo ?? "", ["data"] = t?.Messaggi.LastOrDefault()?.Data[..19] ?? "",
				["disponibile"] = aperta == null || aperta == t, ["enabled"] = true,
				["non_letti"] = t?.Messaggi.Count(m => m.Recipient == "iscritto" && !m.LettoDa.Contains(Viewer)) ?? 0,
			} : null)),
		});
	}

	/// <summary>api_new_qrcode.php chat_agente: the agent of a /chat_agente/{id} link.</summary>
	JsonObject ChatAgente() => S.FindUser(Get("id")) is { IsAgente: true } a
		? Ok(new() { ["agente_name"] = a.Nome + " " + a.Cognome, ["id_attivita"] = ActivityId })
		: Error("Agente non trovato", "404");

	// ---- project folders and documents (api_user_data.php) and the project chat (api_chat_progetto.php) ----

	IEnumerable<Progetto> CartelleUtente() => U == null ? Enumerable.Empty<Progetto>() : S.Progetti.Where(p => p.Utenti.Contains(U.Id));

	JsonArray CartelleJson() => Array(CartelleUtente().Select(p => (JsonNode)new JsonObject
	{
		["id"] = p.Id, ["id_cartella"] = p.Id, ["id_attivita"] = ActivityId, ["cartella"] = p.Cartella, ["titolo"] = p.Titolo, ["testo"] = p.Testo, ["cancellato"] = "0",
		["chat_progetto"] = p.ChatProgetto ? "1" : "0", ["carica_foto"] = p.CaricaFoto ? "1" : "0",
		["categorie"] = Array(p.Categorie.Select(c => (JsonNode)new JsonObject
		{
			["id"] = c.Id, ["id_progetto"] = p.Id, ["id_attivita"] = ActivityId, ["titolo"] = c.Titolo, ["testo"] = c.Testo, ["cancellato"] = "0",
			["documenti"] = Array(c.Documenti.Select(d => (JsonNode)new JsonObject
			{
				["id"] = d.Id, ["id_progetto"] = p.Id, ["id_categoria"] = c.Id, ["id_attivita"] = ActivityId, ["titolo"] = d.Titolo, ["testo"] = d.Testo,
				["file"] = S.PublicUrl + "/files/" + d.File, ["data"] = d.Data,
			})),
		})),
	}));

	/// <summary>get_messages (the app polls it), send_message, send_media (pubblica_allegato "true" also files it among the project's documents, under "Allegati").</summary>
	JsonObject ProjectChat()
	{
		if (U == null) return InvalidLogin();
		var p = CartelleUtente().FirstOrDefault(x => x.Id == Get("id_progetto"));
		if (p == null) return Error("Progetto non trovato", "404");
		var t = p.Chat;
		var pubblica = Action == "send_media" && Get("pubblica_allegato") == "true";
		if (!p.ChatProgetto && !pubblica) return Error("La chat non è attiva per questo progetto", "chat_disabled");
		switch (Action)
		{
			case "get_messages":
				var page = Page(t, 20);
				var letti = t.Messaggi.Count(m => m.LettoDa.Add(U.Id));
				return Ok(new()
				{
					["messages"] = Array(page.Select(m => MessageJson(t, m, m.Mittente == U.Id ? "reception" : "iscritto"))), ["limit_number"] = 20,
					["project_name"] = p.Titolo, ["messaggi_letti"] = letti,
				});
			case "send_message":
			case "send_media":
				var file = Action == "send_media" ? KeepFile(SentFile) : null;
				if (Action == "send_message" ? Blank(Get("testo")) : file == null) return Error("Scrivi un messaggio", "empty_message");
				if (pubblica && Blank(Get("nome_allegato"))) return Error("Per poter inviare l'allegato inserire un nome.", "empty_name");
				var data = Now();
				if (pubblica)
				{
					var allegati = p.Categorie.FirstOrDefault(c => c.Titolo == "Allegati");
					if (allegati == null) p.Categorie.Add(allegati = new CategoriaDocumenti { Id = S.NewMessagingId(), Titolo = "Allegati" });
					allegati.Documenti.Add(new Documento { Id = S.NewMessagingId(), Titolo = Get("nome_allegato").Trim(), File = file, Data = data });
				}
				if (!p.ChatProgetto) return Ok(new() { ["data"] = data });
				var sent = AddMessage(t, U.Id, "reception", Action == "send_media" ? Get("nome_allegato") : Get("testo"), Action == "send_media" ? MediaKind(file) : "testo", file);
				return Ok(new() { ["data"] = sent.Data });
		}
		return UnknownAction();
	}

	// ---- community (api_community.php; its private chats are CommunityChat's) ----

	/// <summary>The user's community fields in the user data the app keeps.</summary>
	JsonObject WithCommunity(User u, JsonObject o)
	{
		var profilo = S.Community.GetValueOrDefault(u.Id);
		o["community"] = profilo == null ? "0" : "1";
		o["nome_community"] = profilo?.Nome;
		o["presentazione_iscritto"] = profilo?.Presentazione;
		o["community_avvisa"] = profilo == null && S.CommunityAvvisa.Contains(u.Id);
		return o;
	}

	/// <summary>join: the user becomes a member (nome_community, or the first name); get_users_list: the other members, or the one of user_id;
	/// get_posts: the board, newest first (seen from now on); new_post: a text and the photos sent (media[]).</summary>
	JsonObject CommunityApi()
	{
		if (U == null) return InvalidLogin();
		if (Action == "join")
		{
			if (S.Configuration["community"]?.ToString() != "1") return Error("La community non è attiva", "no_community");
			S.Community.TryAdd(U.Id, new ProfiloCommunity { Nome = Blank(Get("nome_community")) ? U.Nome : Get("nome_community").Trim(), Presentazione = Get("presentazione_iscritto") });
			return Ok(new() { ["user"] = UserJson(U) });
		}
		if (!S.Community.ContainsKey(U.Id)) return Error("Entra nella community per continuare", "not_member");
		switch (Action)
		{
			case "get_users_list":
				var membri = S.Community.Keys.Where(id => Blank(Get("user_id")) ? id != U.Id : id == Get("user_id")).Select(S.FindUser).Where(u => u != null);
				return Ok(new() { ["utenti"] = Array(membri.OrderBy(u => S.Community[u.Id].Nome).Select(u => (JsonNode)UserJson(u))) });
			case "get_posts":
				var posts = S.CommunityPosts.OrderByDescending(x => x.Data, StringComparer.Ordinal).ToList();
				foreach (var x in posts) x.VistoDa.Add(U.Id);
				return Ok(new()
				{
					["posts"] = Array(posts.Select(x => (JsonNode)new JsonObject
					{
						["id"] = x.Id, ["utente"] = S.FindUser(x.Utente) is { } a ? UserJson(a) : null, ["data"] = x.Data, ["testo"] = x.Testo,
						["immagini"] = Array(x.Immagini.Select(f => (JsonNode)new JsonObject { ["file"] = f, ["preview"] = S.PublicUrl + "/files/" + f, ["previewBig"] = S.PublicUrl + "/files/" + f })),
					})),
				});
			case "new_post":
				var foto = KeepFile(Get("media[]"));
				if (Blank(Get("testo")) && foto == null) return Error("Scrivi qualcosa da pubblicare", "empty_post");
				var post = new PostCommunity { Id = S.NewMessagingId(), Utente = U.Id, Data = Now(), Testo = Get("testo")?.Trim() };
				if (foto != null) post.Immagini.Add(foto);
				post.VistoDa.Add(U.Id);
				S.CommunityPosts.Add(post);
				return Ok(new() { ["id"] = post.Id });
		}
		return UnknownAction();
	}
}
