// Stand-in of the app's backend for local runs and tests: the co-hosting jobs (QuataRel) held in memory: a host's property managed by co-hosts, their candidatures, the keys, the stay periods, the votes and the chat.
namespace Backend;

public partial class BackendState
{
	/// <summary>The co-hosting jobs: a host's booking of the co-host service for one of their properties.</summary>
	public List<QuataRelJob> Quatarel { get; set; } = new();
}

public class QuataRelJob
{
	/// <summary>The booking's id (id_prenotazioni_prodotti).</summary>
	public string Id { get; set; }
	public string Progressivo { get; set; }
	/// <summary>The host: the property's owner, who booked the service.</summary>
	public string IdCliente { get; set; }
	public string IdImmobile { get; set; }
	public string IdProdotto { get; set; }
	public string Prodotto { get; set; }
	/// <summary>"yyyy-MM-dd".</summary>
	public string DataServizio { get; set; }
	public string DataServizioFine { get; set; }
	/// <summary>"yyyy-MM-dd HH:mm:ss": when it was booked.</summary>
	public string Data { get; set; }
	public string Stato { get; set; } = "confermata";
	/// <summary>The co-host accepted for the job ("0": none yet), the second one and whether that one is the backup.</summary>
	public string IdCohost1 { get; set; } = "0";
	public string IdCohost2 { get; set; } = "0";
	public string Backup { get; set; } = "0";
	/// <summary>Who asked to co-host the job, and when ("yyyy-MM-dd HH:mm:ss"); an accepted one becomes IdCohost1.</summary>
	public List<QuataRelCandidatura> Candidature { get; set; } = new();
	/// <summary>Keys: handed over by the host (consegna), confirmed by the co-host; given back by the co-host (riconsegna), confirmed by the host.</summary>
	public string Consegna { get; set; } = QuataRelJob.NoTime;
	public string ConfermaConsegna { get; set; } = "0";
	public string Riconsegna { get; set; } = QuataRelJob.NoTime;
	public string ConfermaRiconsegna { get; set; } = "0";
	/// <summary>The date ("yyyy-MM-dd") from which co-host 1 / 2 steps down, and from which the backup and the primary switch.</summary>
	public string DeactFrom1 { get; set; } = QuataRelJob.NoDate;
	public string DeactFrom2 { get; set; } = QuataRelJob.NoDate;
	public string SwitchFrom { get; set; } = QuataRelJob.NoDate;
	/// <summary>The host's vote of co-host 1, and co-host 1's vote of the host.</summary>
	public QuataRelVoto VotoHost { get; set; } = new();
	public QuataRelVoto VotoCohost { get; set; } = new();
	/// <summary>Former co-hosts of the job, with their periods and the host's vote of each.</summary>
	public List<QuataRelExCohost> Storico { get; set; } = new();
	public List<QuataRelPeriodo> Periodi { get; set; } = new();
	public List<ChatMessage> Chat { get; set; } = new();

	public const string NoDate = "0000-00-00", NoTime = "0000-00-00 00:00:00";
	/// <summary>Co-host 1 confirmed that they have the keys.</summary>
	public bool HasKeys => ConfermaConsegna == "1";
}

public class QuataRelCandidatura
{
	public string IdUtente { get; set; }
	public string Data { get; set; }
}

public class QuataRelVoto
{
	public string Voto { get; set; }
	public string Commento { get; set; }
	public string Data { get; set; } = QuataRelJob.NoTime;
}

public class QuataRelExCohost
{
	public string IdUtente { get; set; }
	public string Dal { get; set; }
	public string Al { get; set; }
	public QuataRelVoto VotoHost { get; set; } = new();
}

/// <summary>A stay in the property: its guests checked in, the check-out, the cleaning and the co-host's questionnaire (note and photos).</summary>
public class QuataRelPeriodo
{
	public string Id { get; set; }
	public string Dal { get; set; }
	public string Al { get; set; }
	public string Pagato { get; set; } = "1";
	public string Checkin { get; set; } = "0";
	public string Checkout { get; set; } = "0";
	public string Pulizie { get; set; } = "0";
	public string Note { get; set; }
	public List<string> Foto { get; set; } = new();
	public List<QuataRelOspite> Ospiti { get; set; } = new();
}

public class QuataRelOspite
{
	public string Id { get; set; }
	public string Nome { get; set; }
	public string Cognome { get; set; }
	public string Dob { get; set; }
	public string Sesso { get; set; }
	public string Nazionalita { get; set; }
	public string TipoDocumento { get; set; }
	public string NDocumento { get; set; }
	public string RilasciatoDa { get; set; }
	public List<string> FotoDocumento { get; set; } = new();
}
