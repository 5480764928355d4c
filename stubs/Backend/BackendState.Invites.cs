// Stand-in of the app's backend for local runs and tests: the demo projects a retailer's app opens by their code, and the templates new demos are made from.
using System.Text.Json.Nodes;

namespace Backend;

public class Demo
{
	public string Id { get; set; }
	/// <summary>The code a user types (or a /project_code/ link carries) to open the demo.</summary>
	public string Codice { get; set; }
	/// <summary>The app id the demo runs under (the app sends it as activity_id once opened).</summary>
	public string AppId { get; set; }
	public string Htaccess { get; set; }
	public string Nome { get; set; }
	public string Email { get; set; }
	public string TipoCliente { get; set; }
	public string IdTemplateApp { get; set; }
	public string IdTemplateSito { get; set; }
	/// <summary>The user who created it (the agent), if any.</summary>
	public string IdCreatore { get; set; }
	public string DataScadenza { get; set; }
	/// <summary>Viewers who opened it by its code.</summary>
	public HashSet<string> ApertaDa { get; set; } = new();
}

public partial class BackendState
{
	public List<Demo> Demos { get; set; } = new();
	/// <summary>Templates of new demos: "app" and "sito" lists of DemoTemplate (id, nome, base, ...).</summary>
	public JsonObject DemoTemplates { get; set; } = new();
}
