/*
 * Checks UserPreferences: plain and JSON values are saved, read back and removed after Boot.Host.
 * ClearAll then drops ordinary keys but keeps the saved forms.
 */
using System.Collections.Generic;
using Valsaria.Utils;
using Xunit;

namespace Prometheus.Tests
{
	public class UserPreferencesTests
	{
		[Fact]
		public void SavesReadsAndClearsKeepingTheSavedForms()
		{
			Boot.Host();
			UserPreferences.Save("token", "abc");
			UserPreferences.Save("logged", true);
			UserPreferences.JsonSave("colors", new List<string> { "#fff", "#000" });
			Assert.Equal("abc", UserPreferences.Get<string>("token"));
			Assert.True(UserPreferences.Get<bool>("logged"));
			Assert.Equal(new List<string> { "#fff", "#000" }, UserPreferences.JsonGet<List<string>>("colors"));
			// The JSON read of a key saved as a plain string gives the fallback.
			Assert.Equal("fallback", UserPreferences.JsonGet("token", "fallback"));
			UserPreferences.Remove("token");
			Assert.Null(UserPreferences.Get<string>("token"));

			UserPreferences.JsonSave("form_elenco", new Dictionary<int, string> { [3] = "form_a", [7] = "form_empty" });
			UserPreferences.JsonSave("form_a", new Dictionary<int, string> { [0] = "form_a_0" });
			UserPreferences.JsonSave("form_empty", new Dictionary<int, string>());
			UserPreferences.JsonSave("form_a_0", new Dictionary<string, string> { ["nome"] = "Anna" });
			// ClearAll keeps the form list and the keys it points to.
			UserPreferences.ClearAll();

			Assert.False(UserPreferences.Get<bool>("logged"));
			Assert.Null(UserPreferences.JsonGet<List<string>>("colors"));
			// The kept form list is renumbered from 0 in key order: 3 becomes 0 and 7 becomes 1.
			Assert.Equal(new Dictionary<int, string> { [0] = "form_a", [1] = "form_empty" }, UserPreferences.JsonGet<Dictionary<int, string>>("form_elenco"));
			Assert.Equal("Anna", UserPreferences.JsonGet<Dictionary<string, string>>("form_a_0")["nome"]);
		}
	}
}
