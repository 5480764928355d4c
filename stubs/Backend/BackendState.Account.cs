// Stand-in of the app's backend for local runs and tests: the account's data (registration codes, password resets, memberships, pictures, properties, settings, form files) held in memory.
using System.Text.Json.Nodes;

namespace Backend;

public partial class BackendState
{
	/// <summary>Registrations waiting for their e-mailed code: e-mail (lower case) → code.</summary>
	public Dictionary<string, string> RegistrationCodes { get; set; } = new();
	/// <summary>E-mails a new password was sent to.</summary>
	public List<string> PasswordResets { get; } = new();
	/// <summary>Each customer's membership (IscrittoCorso shape: loyalty card and its movements, credit, movimenti, premi, gift_cards, badge), by user id.</summary>
	public Dictionary<string, JsonObject> Iscritti { get; set; } = new();
	/// <summary>The profile picture file each user sent, by user id.</summary>
	public Dictionary<string, string> ProfilePictures { get; } = new();
	/// <summary>Provinces, towns and postcodes a property can be in (id_root: the province of a town, the town of a postcode; ammissibile: the co-host service covers it).</summary>
	public List<Zona> Zone { get; set; } = new();
	/// <summary>The customers' properties.</summary>
	public List<Immobile> Immobili { get; set; } = new();
	/// <summary>Notification preferences by viewer: "categoria_{id}" and "news" → on.</summary>
	public Dictionary<string, Dictionary<string, bool>> Settings { get; set; } = new();
	/// <summary>Files sent with the forms: "id_form_iscritti|field id" → file names.</summary>
	public Dictionary<string, List<string>> FormFiles { get; } = new();
}

public class Zona
{
	/// <summary>provincia, comune or cap.</summary>
	public string Tipo { get; set; }
	public string Id { get; set; }
	public string IdRoot { get; set; }
	public string Nome { get; set; }
	public bool Ammissibile { get; set; } = true;
}

/// <summary>A customer's property (the links' names keep the underscore before their number, which the snake case of the seed drops).</summary>
public class Immobile
{
	public string Id { get; set; }
	public string IdUtente { get; set; }
	public string Indirizzo { get; set; }
	public string IdProvincia { get; set; }
	public string IdComune { get; set; }
	public string IdCap { get; set; }
	public string Attivo { get; set; } = "1";
	public string NCamere { get; set; }
	public string NBagni { get; set; }
	[System.Text.Json.Serialization.JsonPropertyName("link_sito_1")] public string LinkSito1 { get; set; }
	[System.Text.Json.Serialization.JsonPropertyName("link_1")] public string Link1 { get; set; }
	[System.Text.Json.Serialization.JsonPropertyName("link_sito_2")] public string LinkSito2 { get; set; }
	[System.Text.Json.Serialization.JsonPropertyName("link_2")] public string Link2 { get; set; }
}
