// Stand-in of the app's backend for local runs and tests: the admin's data (the business's customer cards, credit movements, spending, gift cards, contacts, chats).
namespace Backend;

/// <summary>The business's card of one customer (a user): the spending recorded (the credit, its movements and the prizes are the account's iscritto).</summary>
public class CustomerCard
{
	public string IdCliente { get; set; }
	public string DataAssociazione { get; set; }
	public List<Spending> Spese { get; set; } = new();
}

public class Spending
{
	public string Id { get; set; }
	public decimal Importo { get; set; }
	public string Data { get; set; }
	public string Note { get; set; }
	public string NameModified { get; set; }
	/// <summary>The card points it earned.</summary>
	public int Punti { get; set; }
}

public class GiftCard
{
	public string Codice { get; set; }
	public bool Attiva { get; set; }
	public decimal Valore { get; set; }
	public string IdCliente { get; set; }
}

/// <summary>A contact form received before the seed (forms sent from the app are the content's FormsSent).</summary>
public class ReceivedForm
{
	public string Id { get; set; }
	public string IdForm { get; set; }
	public string IdCliente { get; set; }
	public string Data { get; set; }
	/// <summary>The answers, by field id.</summary>
	public Dictionary<string, string> Valori { get; set; } = new();
}

/// <summary>A conversation: a customer's with the business (Tipo "cliente"), the staff's (Tipo "staff"), or two customers' of the community (Tipo "community").</summary>
public class ChatThread
{
	public string Id { get; set; }
	public string Tipo { get; set; } = "cliente";
	/// <summary>The customer (user id) of a customer chat, or the device of a guest ("d:" + device).</summary>
	public string Cliente { get; set; }
	/// <summary>The users of a staff or community chat.</summary>
	public List<string> Partecipanti { get; set; } = new();
	/// <summary>The admins a customer chat is assigned to.</summary>
	public List<string> Assegnati { get; set; } = new();
	public string NomeGruppo { get; set; }
	public bool Chiusa { get; set; }
	public bool Bannato { get; set; }
	public bool Archiviata { get; set; }
	/// <summary>Community: 2 while the request waits for the other user, 1 accepted, 4 declined; who asked.</summary>
	public string Amicizia { get; set; } = "2";
	public string RichiestaDa { get; set; }
	public List<ChatMessage> Messaggi { get; set; } = new();
}

public class ChatMessage
{
	public string Id { get; set; }
	/// <summary>"yyyy-MM-dd HH:mm:ss.fff": the order of the messages and the app's cursor (last_message).</summary>
	public string Data { get; set; }
	/// <summary>The user who wrote it ("d:" + device for a guest); for a customer chat the business's messages carry the admin's id.</summary>
	public string Mittente { get; set; }
	/// <summary>Customer chat: "reception" from the customer, "iscritto" to the customer.</summary>
	public string Recipient { get; set; }
	public string Testo { get; set; }
	public string Tipo { get; set; } = "testo";
	public string File { get; set; }
	/// <summary>Users who read it.</summary>
	public HashSet<string> LettoDa { get; set; } = new();
}

/// <summary>A video call the admin places to a customer: it rings (squilla) until it is answered or cancelled.</summary>
public class VideoCall
{
	public string Id { get; set; }
	public string Chiamante { get; set; }
	public string Chiamato { get; set; }
	/// <summary>squilla, in_corso, annullata (the caller hung up), occupata (the called one declined), conclusa.</summary>
	public string Stato { get; set; } = "squilla";
}

public partial class BackendState
{
	public List<VideoCall> VideoCalls { get; } = new();
	public List<ChatThread> Chats { get; set; } = new();
	public List<ReceivedForm> ReceivedForms { get; set; } = new();
	/// <summary>The staff's last access, by user id.</summary>
	public Dictionary<string, string> LastLogins { get; set; } = new();
	/// <summary>Ids of the received contacts the admin opened ("s" + id for the forms sent from the app).</summary>
	public HashSet<string> FormsRead { get; set; } = new();
	/// <summary>When each form sent from the app was first listed, by its id.</summary>
	public Dictionary<string, string> FormsSentDates { get; } = new();
	public List<CustomerCard> CustomerCards { get; set; } = new();
	/// <summary>Customers listed per segment of api_azienda_clienti_v2.php.</summary>
	public int CustomerSegmentSize { get; set; } = 20;
	public List<GiftCard> GiftCards { get; set; } = new();
	public int NextAdminId { get; set; } = 100;
	/// <summary>Customer id → id of the admin who registered it.</summary>
	public Dictionary<string, string> CustomersCreatedBy { get; set; } = new();

	/// <summary>The card of a customer, made on first use.</summary>
	public CustomerCard CardOf(User u)
	{
		var c = CustomerCards.FirstOrDefault(x => x.IdCliente == u.Id);
		if (c == null) CustomerCards.Add(c = new CustomerCard { IdCliente = u.Id, DataAssociazione = "2024-01-10 10:00:00" });
		return c;
	}

	public string NewAdminId() => (NextAdminId++).ToString();
}
