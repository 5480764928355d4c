// Stand-in of the app's backend for local runs and tests: the business content (favourites, check-in, announcements, surveys, forms, galleries, records, business cards) held in memory.
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>A check-in code of a room or beach spot ("room" / "ombrellone").</summary>
public class CheckinCode
{
	public string Code { get; set; }
	public string Type { get; set; }
	/// <summary>The room or spot the code stands for.</summary>
	public string Oggetto { get; set; }
	public string IdSede { get; set; }
}

public class CheckinDone
{
	public string Oggetto, Id, DataIn, IdSede;
}

public partial class BackendState
{
	/// <summary>The businesses a user marked as favourite, by user id.</summary>
	public Dictionary<string, HashSet<string>> Favourites { get; } = new();

	public List<CheckinCode> CheckinCodes { get; set; } = new();
	/// <summary>Terms the user must accept before the first check-in (none when empty).</summary>
	public string CheckinDisclaimer { get; set; }
	/// <summary>Users who accepted CheckinDisclaimer.</summary>
	public HashSet<string> CheckinAccepted { get; } = new();
	/// <summary>The user's last check-in, by "user id|type".</summary>
	public Dictionary<string, CheckinDone> Checkins { get; } = new();

	/// <summary>Announcements (id, titolo, testo, mittente, mittente_email, data, doc[]; id_utente for one user only).</summary>
	public JsonArray Comunicazioni { get; set; } = new();
	/// <summary>"viewer|id" of the announcements opened.</summary>
	public HashSet<string> ComunicazioniLette { get; } = new();

	/// <summary>Surveys: id, testo, descrizione, data, domande [{id, testo, risposte [{id, testo, libera "1"/"0", id_domanda_succ}]}].</summary>
	public JsonArray Sondaggi { get; set; } = new();
	/// <summary>Answers given, in order.</summary>
	public List<SurveyAnswer> SurveyAnswers { get; } = new();
	/// <summary>When a user completed a survey, by "user id|survey id".</summary>
	public Dictionary<string, string> SurveysCompleted { get; } = new();

	/// <summary>The business's forms: id, titolo, testo, visualizza_titolo, campi [MissingField shape: id, campo, intestazione, tipo, obbligatorio].</summary>
	public JsonArray Forms { get; set; } = new();
	/// <summary>Forms filled and sent, in order.</summary>
	public List<FormSent> FormsSent { get; } = new();

	/// <summary>Photo galleries: id, titolo, testo, immagini [Image shape: id, numero, file, foto, preview, previewBig, didascalia].</summary>
	public JsonArray Gallerie { get; set; } = new();
	/// <summary>Video galleries: id, titolo, testo, id_categoria, video [id, titolo, full_path, iframe, url, preview].</summary>
	public JsonArray GallerieVideo { get; set; } = new();
	/// <summary>Categories of video galleries: id, titolo, testo.</summary>
	public JsonArray CategorieVideo { get; set; } = new();
	/// <summary>Live streams: id, titolo, full_path, iframe.</summary>
	public JsonArray VideoLive { get; set; } = new();
	/// <summary>Every gallery, video or live opened: "kind|id|viewer".</summary>
	public List<string> Visualizzazioni { get; } = new();

	/// <summary>Banners: id, title, url (a web address, or an app path such as "/gallery/2").</summary>
	public JsonArray Banners { get; set; } = new();
	/// <summary>Printed QR codes: code, tipo (an app route such as "gallery" or "webpage"), id_elemento, origine.</summary>
	public JsonArray QrCodes { get; set; } = new();
	/// <summary>Impressions of banners ("banner|id") and scans of QR codes ("qr|code"), with the viewer.</summary>
	public List<string> Impressions { get; } = new();

	/// <summary>The codes that open the reserved CMS pages.</summary>
	public List<string> CodiciAccesso { get; set; } = new();
	/// <summary>"viewer|code" of the reserved accesses granted.</summary>
	public List<string> AccessiRiservati { get; } = new();
	/// <summary>Questionnaires of the CMS pages (Form shape: id, titolo, testo, campi).</summary>
	public JsonArray Questionari { get; set; } = new();
	/// <summary>Questionnaires answered: the answers' id is the viewer's profile for that questionnaire.</summary>
	public List<FormSent> QuestionariCompilati { get; } = new();

	/// <summary>Records (schede): id, id_utente, utente, data, campi [MissingField shape with risposta].</summary>
	public JsonArray Schede { get; set; } = new();
}

public class FormSent
{
	public string Id, IdForm, Viewer;
	/// <summary>The answers, by field id.</summary>
	public Dictionary<string, string> Valori = new();
	/// <summary>The business was mailed the form (send_mail).</summary>
	public bool Mailed;
}

public class SurveyAnswer
{
	public string IdUtente, IdSondaggio, IdDomanda, IdRisposta, Libera;
}
