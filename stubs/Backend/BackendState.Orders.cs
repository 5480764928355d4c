// Stand-in of the app's backend for local runs and tests: the business's side of the orders (status, tracking, closing fields), the agenda blocks, its tills, tables and the staff's attendance, held in memory.
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>What the business keeps of a customer's order beyond its lines (the shop's ShopOrder).</summary>
public class OrderAdmin
{
	/// <summary>The status text of the whole order (one of the StatiPrenotazione).</summary>
	public string StatoTesto { get; set; } = "Inviata";
	/// <summary>Opened by the staff since it came in.</summary>
	public bool Letto { get; set; }
	public List<TrackingEntry> Tracking { get; set; } = new();
	/// <summary>The status of each line and the answers to its closing fields, by line id.</summary>
	public Dictionary<string, LineAdmin> Righe { get; set; } = new();
	/// <summary>The table it was ordered at, if any.</summary>
	public string IdTavolo { get; set; }
}

public class LineAdmin
{
	public string Stato { get; set; } = "inviata";
	public string StatoTesto { get; set; } = "Inviata";
	/// <summary>Closing field answers, by field id.</summary>
	public Dictionary<string, string> Chiusura { get; set; } = new();
}

/// <summary>An update of an order written by the staff.</summary>
public class TrackingEntry
{
	public string Id { get; set; }
	public string Testo { get; set; }
	public string Data { get; set; }
	public string IdUtente { get; set; }
	public bool SoloOperatori { get; set; }
	public List<string> Allegati { get; set; } = new();
	public bool MailInviata { get; set; }
}

/// <summary>An agenda block: days the business takes no booking.</summary>
public class BloccoAgenda
{
	public string Id { get; set; }
	public string DataInizio { get; set; }
	public string DataFine { get; set; }
	public string Motivazione { get; set; }
	public string IdUtente { get; set; }
}

/// <summary>A till of the queue, open or closed, and who opened it.</summary>
public class CassaCoda
{
	public string Id { get; set; }
	public string Nome { get; set; }
	public bool Aperta { get; set; }
	public string ApertaDa { get; set; }
}

public class Tavolo
{
	public string Id { get; set; }
	public string Numero { get; set; }
	public int Posti { get; set; }
}

/// <summary>A day's attendance of a staff member: the times registered (HH:mm).</summary>
public class PresenzaGiorno
{
	public string Data { get; set; }
	public string InizioAm { get; set; }
	public string FineAm { get; set; }
	public string InizioPm { get; set; }
	public string FinePm { get; set; }
}

public partial class BackendState
{
	/// <summary>The states an order or a line can be in (stato, stato_logico, stati_ammessi: the indexes it may move to).</summary>
	public JsonArray StatiPrenotazione { get; set; } = new();
	/// <summary>The fields the staff fill in when a line is closed (MissingField shape).</summary>
	public JsonArray CampiChiusura { get; set; } = new();
	/// <summary>The business's side of each order, by order id (made on first use).</summary>
	public Dictionary<string, OrderAdmin> OrdiniAdmin { get; set; } = new();
	public List<BloccoAgenda> Blocchi { get; set; } = new();
	public List<CassaCoda> Casse { get; set; } = new();
	public List<Tavolo> Tavoli { get; set; } = new();
	/// <summary>Attendance of the staff, by user id.</summary>
	public Dictionary<string, PresenzaGiorno> Presenze { get; set; } = new();
	/// <summary>Bar codes of the catalogue's products (code → product id), scanned when the admin orders for a customer.</summary>
	public Dictionary<string, string> CodiciProdotto { get; set; } = new();
	/// <summary>The reminder the staff's app shows while an attendance is still to register (none when null).</summary>
	public string AvvisoPresenza { get; set; }

	public OrderAdmin AdminOf(ShopOrder o)
	{
		if (!OrdiniAdmin.TryGetValue(o.Id, out var a))
			OrdiniAdmin[o.Id] = a = new OrderAdmin();
		foreach (var l in o.Lines)
			if (!a.Righe.ContainsKey(l.Id))
				a.Righe[l.Id] = new LineAdmin();
		return a;
	}

	int _nextOrdersId = 900;
	public string NewOrdersId() => (++_nextOrdersId).ToString();
}
