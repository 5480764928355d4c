// Stand-in of the app's backend for local runs and tests: who invited a new user, and the demo projects (api_demo_code.php, api_nuova_attivita_demo.php, api_delete_demo.php); a request whose activity_id is a demo's app id gets that demo's configuration and profile.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Backend;

partial class Api
{
	/// <summary>The friend code of a user, or the code of an agent, that a new user was invited with (unknown codes invite nobody).</summary>
	string FriendCode(string code) => Blank(code) ? null : S.Users.FirstOrDefault(u => string.Equals(u.CodiceAmico, code.Trim(), StringComparison.OrdinalIgnoreCase))?.CodiceAmico;
	string AgentCode(string code) => Blank(code) ? null : S.Users.FirstOrDefault(u => u.IsAgente && string.Equals(u.CodiceAgente, code.Trim(), StringComparison.OrdinalIgnoreCase))?.CodiceAgente;

	Demo DemoOfCode(string code) => Blank(code) ? null : S.Demos.FirstOrDefault(d => string.Equals(d.Codice, code.Trim(), StringComparison.OrdinalIgnoreCase));

	/// <summary>The demo the app runs as (it sends the demo's app id as activity_id), if any.</summary>
	Demo CurrentDemo => S.Demos.FirstOrDefault(d => d.AppId == Get("activity_id"));

	static JsonObject DemoJson(Demo d) => new() { ["id"] = d.Id, ["nome"] = d.Nome, ["demo_code"] = d.Codice, ["data_scadenza"] = d.DataScadenza };

	JsonObject DemoCode()
	{
		switch (Action)
		{
			case "get":
				var demo = DemoOfCode(Get("codice"));
				if (demo == null) return Error("Codice demo non valido", "invalid_code");
				demo.ApertaDa.Add(Viewer);
				return Ok(new() { ["app_id"] = demo.AppId, ["app_name"] = demo.Htaccess, ["name"] = demo.Nome });
			case "get_demo_templates":
				return Ok(new() { ["templates_app"] = S.DemoTemplates["app"]?.DeepClone() ?? new JsonArray(), ["templates_sito"] = S.DemoTemplates["sito"]?.DeepClone() ?? new JsonArray() });
			case "get_list":
				return Ok(new() { ["demo_list"] = Array(S.Demos.Where(d => d.ApertaDa.Contains(Viewer) || (U != null && d.IdCreatore == U.Id)).Select(d => (JsonNode)DemoJson(d))) });
			case "reset":
				foreach (var d in S.Demos) d.ApertaDa.Remove(Viewer);
				return Ok();
			default:
				return UnknownAction();
		}
	}

	/// <summary>A new demo for a business: its code, app and site come from the templates chosen.</summary>
	JsonObject NewDemo()
	{
		if (U == null) return InvalidLogin();
		string insegna = Get("insegna"), email = Get("email");
		if (Blank(insegna) || Blank(email) || Blank(Get("tipo_cliente"))) return Error("Compila tutti i campi obbligatori", "missing_fields");
		bool Template(string list, string id) => (S.DemoTemplates[list] as JsonArray ?? new()).Any(t => (string)t?["id"] == id);
		if (!Template("app", Get("id_template_app")) || !Template("sito", Get("id_template_sito"))) return Error("Template non valido", "invalid_template");
		var n = S.Demos.Count + 1;
		var htaccess = new string(insegna.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
		var demo = new Demo
		{
			Id = "d" + n, Codice = "DEMO" + (100 + n).ToString(CultureInfo.InvariantCulture), AppId = (900 + n).ToString(CultureInfo.InvariantCulture), Htaccess = htaccess, Nome = insegna.Trim(),
			Email = email.Trim(), TipoCliente = Get("tipo_cliente"), IdTemplateApp = Get("id_template_app"), IdTemplateSito = Get("id_template_sito"), IdCreatore = U.Id,
			DataScadenza = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"),
		};
		S.Demos.Add(demo);
		return Ok(new() { ["demo_code"] = demo.Codice, ["id_demo"] = demo.Id, ["htaccess"] = demo.Htaccess, ["nome_demo"] = demo.Nome, ["www"] = "https://" + demo.Htaccess + ".console.example" });
	}

	JsonObject DeleteDemo()
	{
		var demo = S.Demos.FirstOrDefault(d => d.Id == Get("id"));
		if (demo == null) return Error("Demo non trovata", "404");
		if (U == null || demo.IdCreatore != U.Id) return Error("Non puoi eliminare questa demo", "not_allowed");
		S.Demos.Remove(demo);
		return Ok();
	}

	/// <summary>The business as seen by the app: the demo it runs as, or the seed's.</summary>
	JsonObject ActivityAsSeen()
	{
		var a = (JsonObject)S.Activity.DeepClone();
		if (CurrentDemo is { } d) { a["id"] = d.AppId; a["nome"] = d.Nome; a["htaccess"] = d.Htaccess; }
		return a;
	}

	void AsDemo(JsonObject configuration)
	{
		if (CurrentDemo is not { } d) return;
		configuration["app_name"] = d.Nome;
	}
}
