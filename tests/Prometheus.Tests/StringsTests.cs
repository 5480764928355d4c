/*
 * Checks three string tables: Valsaria's for Italian, a missing language, the default language and
 * an unknown key, then Prometheus's and FirstTheme's through one delegate loop.
 */
using System.Collections.Generic;
using Xunit;

namespace Prometheus.Tests
{
	public class StringsTests
	{
		[Fact]
		public void EachTableLooksUpItsLanguageAndFallsBackToEnglish()
		{
			Boot.Host();
			Assert.Equal("Errore", Valsaria.Resources.Strings.Get("Error", "it"));
			Assert.Equal("Error", Valsaria.Resources.Strings.Get("Error", "pt"));
			Assert.Equal(Valsaria.Resources.Strings.Get("Error", "it"), Valsaria.Resources.Strings.Get("Error"));
			Assert.Throws<KeyNotFoundException>(() => Valsaria.Resources.Strings.Get("no such key", "it"));
			// an entry not translated yet ("") falls back too
			Assert.Equal(Valsaria.Resources.Strings.Get("RequiredFieldsError", "en"), Valsaria.Resources.Strings.Get("RequiredFieldsError", "ru"));

			// Both Get methods take (key, language), so one array of Func delegates puts them
			// through the same asserts.
			foreach (System.Func<string, string, string> get in new System.Func<string, string, string>[] {
				global::Prometheus.Resources.Strings.Get, global::Prometheus.FirstTheme.Resources.Strings.Get })
			{
				// A regional tag such as "en-US" must give the base language's text.
				Assert.Equal(get("Attention", "en"), get("Attention", "en-US"));
				Assert.NotEqual(get("Attention", "en"), get("Attention", "it"));
				Assert.Throws<KeyNotFoundException>(() => get("no such key", "it"));
			}
		}
	}
}
