// Stand-in of the app's backend for local runs and tests: the business data, accounts and sessions held in memory.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Backend;

public class User
{
	public string Id { get; set; }
	public string Email { get; set; }
	public string Password { get; set; }
	public string Nome { get; set; }
	public string Cognome { get; set; }
	public string Telefono { get; set; }
	public string CustomerCode { get; set; }
	public bool IsAdmin { get; set; }
	/// <summary>Admin: takes video calls, is available for them now; vetrina_abilitata (null, or 0 while the contract is unsigned).</summary>
	public bool EnabledChiamate { get; set; }
	public bool DisponibileChiamate { get; set; }
	/// <summary>Admin: may broadcast a live.</summary>
	public bool CanLive { get; set; }
	public int? VetrinaAbilitata { get; set; }
	/// <summary>Answers to the account fields, by field id.</summary>
	public Dictionary<string, string> Fields { get; set; } = new();
	/// <summary>Invitations: the user's own friend code; an agent's code; who invited the user (a friend's or an agent's code).</summary>
	public string CodiceAmico { get; set; }
	public bool IsAgente { get; set; }
	public bool InvitaAgente { get; set; }
	public string CodiceAgente { get; set; }
	public string Cellulare { get; set; }
	public string FromCodiceAmico { get; set; }
	public string FromCodiceAgente { get; set; }
}

public class Category
{
	public string Id { get; set; }
	public string Nome { get; set; }
}

public class Product
{
	public string Id { get; set; }
	public string IdCategoria { get; set; }
	public string Nome { get; set; }
	public string Descrizione { get; set; }
	public decimal Prezzo { get; set; }
}

public class Notification
{
	public string Id { get; set; }
	/// <summary>The addressee; null for every user and guest.</summary>
	public string IdUtente { get; set; }
	public string Titolo { get; set; }
	public string Messaggio { get; set; }
	public string Tipo { get; set; }
	public string IdElemento { get; set; }
	public string Data { get; set; }
	/// <summary>Viewers (user id, or "d:" + device for guests) who read or deleted it.</summary>
	public HashSet<string> ReadBy { get; set; } = new();
	public HashSet<string> DeletedBy { get; set; } = new();
}

public class Rating
{
	public string Viewer, Action, Target, Comment;
	public double Value;
}

public class QueueTicket
{
	public string Id, Numero, Device, IdCliente, Cassa;
	/// <summary>in_coda, tuo_turno, in_gestione or gestito.</summary>
	public string Stato = "in_coda";
}

public class SocketClient
{
	public string IdAttivita, Device, IdCliente;
	internal WebSocket Socket;
	readonly SemaphoreSlim _gate = new(1, 1);

	internal async Task SendAsync(string text)
	{
		await _gate.WaitAsync();
		try
		{
			if (Socket.State == WebSocketState.Open)
				await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
		}
		catch { }
		finally { _gate.Release(); }
	}
}

/// <summary>
/// Everything the stand-in knows, loaded from the seed file (the areas' data are in BackendState.*.cs). Lock on it before changing it from outside a request.
/// </summary>
public partial class BackendState
{
	internal static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, PropertyNameCaseInsensitive = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, ReadCommentHandling = JsonCommentHandling.Skip };

	/// <summary>The fields api_app_configuration.php returns (the per-user ones are added per request).</summary>
	public JsonObject Configuration { get; set; }
	/// <summary>The business profile (api_activity_profile.php "activity").</summary>
	public JsonObject Activity { get; set; }
	/// <summary>XAML of the CMS blocks, by template name.</summary>
	public JsonObject Templates { get; set; }
	/// <summary>CMS pages by "type/id": pageTitle, PageBackgroundColor, login_required, blocks [{template, texts, urls}].</summary>
	public JsonObject Pages { get; set; }
	/// <summary>Pages of the /webpage/{id} links (api_new_qrcode.php "webpage"), by id: title, url.</summary>
	public JsonObject WebPages { get; set; }
	/// <summary>Blocks per section of a dynamic page.</summary>
	public int SectionSize { get; set; } = 3;
	public List<Category> Categories { get; set; } = new();
	public List<Product> Products { get; set; } = new();
	public List<Notification> Notifications { get; set; } = new();
	/// <summary>Server popups (type, priority, is_blocking, params, buttons; once, login_required).</summary>
	public JsonArray Popups { get; set; } = new();
	/// <summary>Promo popups of the configuration reply (titolo, testo, url, image): each shown once to a viewer.</summary>
	public JsonArray PromoPopups { get; set; } = new();
	/// <summary>What's-new popups, each served once to a viewer running its app_version.</summary>
	public JsonArray InfoPopups { get; set; } = new();
	/// <summary>The account fields every user must fill (MissingField shape: id, campo, intestazione, tipo, obbligatorio "1"/"0").</summary>
	public JsonArray MissingFields { get; set; } = new();
	public List<User> Users { get; set; } = new();

	/// <summary>Token → user id.</summary>
	public Dictionary<string, string> Sessions { get; } = new();
	/// <summary>"viewer|popup id" of popups already served.</summary>
	public HashSet<string> PopupsSeen { get; } = new();
	public List<Rating> Ratings { get; } = new();
	public List<QueueTicket> Queue { get; } = new();
	public List<SocketClient> Sockets { get; } = new();
	/// <summary>Endpoints (e.g. "api_activity_profile.php") that answer with a server error while listed.</summary>
	public HashSet<string> Failing { get; } = new();
	/// <summary>Every call received: "endpoint" or "endpoint:action".</summary>
	public List<string> Calls { get; } = new();

	public static BackendState Load(string path)
	{
		var s = JsonSerializer.Deserialize<BackendState>(File.ReadAllText(path), Json);
		s.Configuration ??= new(); s.Activity ??= new(); s.Templates ??= new(); s.Pages ??= new(); s.WebPages ??= new();
		return s;
	}

	public User FindUser(string id) => Users.FirstOrDefault(u => u.Id == id);

	public User UserOfToken(string token) =>
		token != null && Sessions.TryGetValue(token, out var id) ? FindUser(id) : null;

	public string Login(User u)
	{
		var token = Guid.NewGuid().ToString("N");
		Sessions[token] = u.Id;
		return token;
	}

	/// <summary>Sends {type, id_coda_next, title, message} to every connected app; returns how many got it.</summary>
	public int PushSocket(string type, string idCodaNext = null, string title = null, string message = null)
	{
		var text = new JsonObject { ["type"] = type, ["id_coda_next"] = idCodaNext, ["title"] = title, ["message"] = message }.ToJsonString(BackendServer.Out);
		List<SocketClient> to;
		lock (this) to = Sockets.ToList();
		foreach (var c in to)
			_ = c.SendAsync(text);
		return to.Count;
	}

	public int PushRefreshCoda() => PushSocket("refresh_coda");
	public int PushTuoTurno(string idCodaNext, string title = null, string message = null) => PushSocket("tuo_turno", idCodaNext, title ?? "È il tuo turno", message ?? "Recati alla cassa");
	public int PushInGestione(string idCodaNext, string title = null, string message = null) => PushSocket("in_gestione", idCodaNext, title ?? "In gestione", message ?? "La tua richiesta è in gestione");

	/// <summary>The till calls the next waiting ticket: the one called before is served, the next gets its turn and is told so.</summary>
	public QueueTicket CallNext(string cassa = "Cassa 1", string title = null, string message = null)
	{
		QueueTicket next;
		lock (this)
		{
			foreach (var t in Queue.Where(t => t.Stato == "tuo_turno" || t.Stato == "in_gestione"))
				t.Stato = "gestito";
			next = Queue.FirstOrDefault(t => t.Stato == "in_coda");
			if (next != null) { next.Stato = "tuo_turno"; next.Cassa = cassa; }
		}
		if (next != null) PushTuoTurno(next.Id, title, message);
		PushRefreshCoda();
		return next;
	}

	/// <summary>The till takes a ticket in hand and tells its app.</summary>
	public QueueTicket StartHandling(string id, string title = null, string message = null)
	{
		QueueTicket t;
		lock (this)
		{
			t = Queue.FirstOrDefault(x => x.Id == id);
			if (t != null) t.Stato = "in_gestione";
		}
		if (t != null) PushInGestione(t.Id, title, message);
		return t;
	}
}
