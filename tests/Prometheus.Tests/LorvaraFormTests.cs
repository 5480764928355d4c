/*
 * Builds a LorvaraFormListView inside a NavigationPage on the main thread and checks its whole
 * cycle. This covers required-field checks, select and multi-select rows that push an options
 * page, reading values back by tag, and clearing the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvara;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Pages;
using Xamarin.Forms;
using Xunit;

namespace Prometheus.Tests
{
	public class LorvaraFormTests
	{
		/// <summary>
		/// Depth-first search of the logical tree that returns the first element of type T, or null
		/// when there is none.
		/// </summary>
		static T Find<T>(Element root) where T : Element =>
			root is T t ? t : root.LogicalChildren.Select(Find<T>).FirstOrDefault(x => x != null);

		static void Pick(Page optionsPage, string option)
		{
			var list = Find<ListView>(optionsPage);
			// Picks an option as a tap would, by setting SelectedItem to the single option whose
			// Text matches; a missing or repeated option throws.
			list.SelectedItem = list.ItemsSource.Cast<object>().OfType<ILorvaraListCheckChildren>().Single(o => o.Text == option);
		}

		[Fact]
		public void FormBuildsChecksReadsBackByTagAndClears()
		{
			Boot.OnMain(() =>
			{
				var form = new LorvaraFormListView();
				// The NavigationPage gives the select rows somewhere to push their options page.
				var nav = new Xamarin.Forms.NavigationPage(new ContentPage { Content = form });
				form.AddSection("Dati");
				form.AddTextRow("nome", "Nome", isNecessary: true);
				form.AddTextArea("note", "Note", "ciao");
				form.AddSelectField("taglia", "Taglia", new List<string> { "S", "M" }, isNecessary: true);
				form.AddMultiSelectField("sport", "Sport", new List<KeyValuePair<string, bool>> { new("calcio", true), new("tennis", false), new("nuoto", true) });
				form.AddRangeField("eta", "Età", "da", "18", "a", "30");
				form.AddDateField("data", "Data", new DateTime(2026, 12, 14));
				form.AddTimeField("ora", "Ora", new TimeSpan(9, 30, 0));
				form.AddCustomView("extra", new Label { Text = "x" });
				form.AddSection("Nascosti");
				// A hidden required row is neither flagged by CheckFields nor returned by
				// GetAllValues.
				form.AddTextRow("segreto", "Segreto", isNecessary: true, hide: true);
				form.ReloadListView();

				// CheckFields fails while required rows are empty and sets ShowNecessaryLabel only
				// on those rows.
				Assert.False(form.CheckFields());
				Assert.True(form.GetItemByTag("nome").ShowNecessaryLabel);
				Assert.True(form.GetItemByTag("taglia").ShowNecessaryLabel);
				Assert.False(form.GetItemByTag("note").ShowNecessaryLabel);
				Assert.False(form.GetItemByTag("segreto").ShowNecessaryLabel);

				form.GetItemByTag("nome").Value = "Anna";
				// a tap on the select row opens its options; a tap on an option picks it
				((ListView)form.Content).SelectedItem = form.GetItemByTag("taglia");
				var optionsPage = Assert.IsType<LorvaraOptionSelectPage>(nav.CurrentPage);
				Pick(optionsPage, "M");
				// only the first option given as selected starts selected; a tap adds another
				Assert.Equal("calcio", form.GetItemByTag("sport").Value);
				((ListView)form.Content).SelectedItem = form.GetItemByTag("sport");
				Pick((Page)nav.CurrentPage, "nuoto");

				// Once every visible required row has a value, CheckFields passes and clears the
				// flag it had set.
				Assert.True(form.CheckFields());
				Assert.False(form.GetItemByTag("taglia").ShowNecessaryLabel);
				// Values come back as strings: the multi-select joined by comma and space in
				// option order, the range as from-to, and the time as hours and minutes.
				var values = form.GetAllValues();
				Assert.Equal("Anna", values["nome"]);
				Assert.Equal("ciao", values["note"]);
				Assert.Equal("M", values["taglia"]);
				Assert.Equal("calcio, nuoto", values["sport"]);
				Assert.Equal("18-30", values["eta"]);
				Assert.StartsWith("2026-12-14", values["data"]);
				Assert.Equal("09:30", values["ora"]);
				Assert.False(values.ContainsKey("segreto"));

				// ClearAll removes the rows themselves, so GetAllValues is empty and lookups by
				// tag return null.
				form.ClearAll();
				Assert.Empty(form.GetAllValues());
				Assert.Null(form.GetItemByTag("nome"));
			});
		}
	}
}
