// Stand-in of the app's backend for local runs and tests: the loyalty card and its prize catalogue, the lottery, the instant wins with their slot plays, and the credit links redeemed, held in memory.
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>A prize of the catalogue (PremioCatalogo shape): soglia is its cost in points; premio a voucher amount ("0.00" for a thing).</summary>
public class PremioCatalogo
{
	public string Id { get; set; }
	/// <summary>The card whose catalogue lists it (empty: an instant win's prize, shown only on its own page).</summary>
	public string IdTessera { get; set; }
	public string Nome { get; set; }
	public string Descrizione { get; set; }
	public string Soglia { get; set; }
	public string Premio { get; set; } = "0.00";
	public JsonArray Foto { get; set; } = new();
}

public class Lotteria
{
	public string Id { get; set; }
	public string Titolo { get; set; }
	public string Testo { get; set; }
	public string Regolamento { get; set; }
	public string DataInizio { get; set; }
	public string DataFine { get; set; }
	public string DataEstrazione { get; set; }
	public string DataEstrazioneEffettiva { get; set; } = "0000-00-00 00:00:00";
	/// <summary>"0" until the draw.</summary>
	public string NumeroEstratto { get; set; } = "0";
	public decimal Premio { get; set; }
	public string PremioTesto { get; set; }
	public double MinimumPurchase { get; set; }
	public string Image { get; set; }
	/// <summary>The numbers on offer: 1 to Numeri.</summary>
	public int Numeri { get; set; }
	/// <summary>The number each user played, by user id; with the date of the play.</summary>
	public Dictionary<string, string> Giocate { get; set; } = new();
	public Dictionary<string, string> DateGiocate { get; set; } = new();
}

/// <summary>A prize of an instant win (PremioWinClass shape); numero: how many are left to win.</summary>
public class PremioWin
{
	public string Id { get; set; }
	public int Numero { get; set; }
	public string Premio { get; set; } = "0.00";
	public string IdPremio { get; set; }
	public string PremioTesto { get; set; }
	public string Image { get; set; }
}

public class InstantWin
{
	public string Id { get; set; }
	public string Titolo { get; set; }
	public string Testo { get; set; }
	public string Regolamento { get; set; }
	public string Dal { get; set; }
	public string Al { get; set; }
	public string Image { get; set; }
	public bool Attivo { get; set; } = true;
	public List<PremioWin> Premi { get; set; } = new();
	/// <summary>How many plays a spend earns: {spesa, numero_giocate}.</summary>
	public JsonArray NGiocate { get; set; } = new();
	/// <summary>The plays left to each user, by user id.</summary>
	public Dictionary<string, int> GiocateRestanti { get; set; } = new();
	/// <summary>The ordinals (1 = the first play of anyone) of the plays that win the next prize still in stock.</summary>
	public List<int> GiocateVincenti { get; set; } = new();
	public int GiocateFatte { get; set; }
	/// <summary>The slot: the banner files of each of the three reels, the winning banner, seconds per cube, seconds each reel spins, the advert played before.</summary>
	public List<List<string>> Ruote { get; set; } = new();
	public string BannerVincente { get; set; }
	public float WheelSpeed { get; set; } = 0.1f;
	public float Durata { get; set; } = 2;
	public string Advertise { get; set; }
}

/// <summary>One slot play: effettiva once end_play confirms it (the prize won is credited then).</summary>
public class Giocata
{
	public string Id, IdInstantWin, IdUtente;
	public PremioWin Vinto;
	public bool Effettiva;
}

public partial class BackendState
{
	/// <summary>The business's current loyalty card (TesseraFidelity shape, without the member's points and number).</summary>
	public JsonObject TesseraFidelity { get; set; }
	/// <summary>The points the business may still give on its cards (null: no limit).</summary>
	public int? PuntiDisponibili { get; set; }
	public List<PremioCatalogo> PremiCatalogo { get; set; } = new();
	/// <summary>Catalogue prizes served per page of get_list.</summary>
	public int PremiPerPagina { get; set; } = 10;
	public Lotteria Lotteria { get; set; }
	/// <summary>Past lotteries, the latest first.</summary>
	public List<Lotteria> LotterieStorico { get; set; } = new();
	public List<InstantWin> InstantWins { get; set; } = new();
	public List<Giocata> Giocate { get; } = new();
	/// <summary>Files served under /files/{name} (the slot's banners), base64.</summary>
	public Dictionary<string, string> PublicFiles { get; set; } = new();
	/// <summary>The backend's own address, for the links to its files.</summary>
	public string PublicUrl { get; set; }
	/// <summary>Gift codes already credited: code (upper case) → the user who redeemed it.</summary>
	public Dictionary<string, string> CouponUsati { get; set; } = new();
}
