// Stand-in of the app's backend for local runs and tests: the project folders with their documents and chat, the community's members and posts, the files sent in the chats.
namespace Backend;

/// <summary>A project folder shared with some customers: its document categories and its chat.</summary>
public class Progetto
{
	public string Id { get; set; }
	public string Cartella { get; set; }
	public string Titolo { get; set; }
	public string Testo { get; set; }
	public bool ChatProgetto { get; set; }
	public bool CaricaFoto { get; set; }
	/// <summary>The customers who see the folder.</summary>
	public List<string> Utenti { get; set; } = new();
	public List<CategoriaDocumenti> Categorie { get; set; } = new();
	/// <summary>The project chat: the customers' messages go to "reception", the business's to "iscritto".</summary>
	public ChatThread Chat { get; set; } = new() { Tipo = "progetto" };
}

public class CategoriaDocumenti
{
	public string Id { get; set; }
	public string Titolo { get; set; }
	public string Testo { get; set; }
	public List<Documento> Documenti { get; set; } = new();
}

public class Documento
{
	public string Id { get; set; }
	public string Titolo { get; set; }
	public string Testo { get; set; }
	public string File { get; set; }
	public string Data { get; set; }
}

/// <summary>A member's community profile (the user joined the community).</summary>
public class ProfiloCommunity
{
	public string Nome { get; set; }
	public string Presentazione { get; set; }
}

public class PostCommunity
{
	public string Id { get; set; }
	public string Utente { get; set; }
	public string Data { get; set; }
	public string Testo { get; set; }
	public List<string> Immagini { get; set; } = new();
	/// <summary>Members who have seen it on the board.</summary>
	public HashSet<string> VistoDa { get; set; } = new();
}

public partial class BackendState
{
	public List<Progetto> Progetti { get; set; } = new();
	/// <summary>Community members by user id.</summary>
	public Dictionary<string, ProfiloCommunity> Community { get; set; } = new();
	/// <summary>Users who are reminded to join the community after their login.</summary>
	public HashSet<string> CommunityAvvisa { get; set; } = new();
	public List<PostCommunity> CommunityPosts { get; set; } = new();
	public int NextMessagingId { get; set; } = 500;

	public string NewMessagingId() => (NextMessagingId++).ToString();
}
