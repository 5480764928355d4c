// Stand-in of the app's backend for local runs and tests: event invitations, the events and their private photo galleries, and the customers checked in at the tables, held in memory.
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>An invitation link to an order (the event) of a customer: whoever activates it joins its participants.</summary>
public class InvitoEvento
{
	public string Codice { get; set; }
	/// <summary>The order the invitation is to (a ShopOrder id).</summary>
	public string IdPrenotazione { get; set; }
	/// <summary>A link the host has closed answers "not valid".</summary>
	public bool Attivo { get; set; } = true;
	/// <summary>The users who accepted it.</summary>
	public List<string> Partecipanti { get; set; } = new();
}

/// <summary>An event: a booked line of an order (id_prenotazione_prodotto), its hour, the host's answers and its private photos.</summary>
public class Evento
{
	public string IdPrenotazioneProdotto { get; set; }
	public string Orario { get; set; }
	/// <summary>The host's answers (MissingField shape: campo, tipo, risposta).</summary>
	public JsonArray Campi { get; set; } = new();
	public List<FotoEvento> Foto { get; set; } = new();
}

public class FotoEvento
{
	public int Id { get; set; }
	public string File { get; set; }
	public string Path { get; set; }
	/// <summary>Who sent it (a user id), and the bytes sent (base64; none for the seed's).</summary>
	public string Autore { get; set; }
	public string Dati { get; set; }
}

/// <summary>The customers sitting at a table from the first check-in to the last check-out: their orders, and those sent to the kitchen.</summary>
public class SessioneTavolo
{
	public string Id { get; set; }
	public string IdTavolo { get; set; }
	/// <summary>Viewer (user id, or "d:" + device for a guest) and the name given.</summary>
	public Dictionary<string, string> Clienti { get; set; } = new();
	public List<string> Ordini { get; set; } = new();
	public List<string> Comande { get; set; } = new();
	/// <summary>Until when orders can still be added (yyyy-MM-dd HH:mm:ss), from the first order on.</summary>
	public string Chiusura { get; set; }
}

public partial class BackendState
{
	public List<InvitoEvento> InvitiEvento { get; set; } = new();
	public List<Evento> Eventi { get; set; } = new();
	/// <summary>The password of the tables that ask one, by table id.</summary>
	public Dictionary<string, string> PasswordTavoli { get; set; } = new();
	/// <summary>Minutes a table has, from its first order, to add to it.</summary>
	public int MinutiTavolo { get; set; } = 15;
	public List<SessioneTavolo> SessioniTavolo { get; } = new();

	public SessioneTavolo TavoloDi(string viewer) => SessioniTavolo.FirstOrDefault(s => s.Clienti.ContainsKey(viewer));
}
