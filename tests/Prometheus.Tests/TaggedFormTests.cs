/*
 * Builds a form in code on the main thread and checks FormPage's helpers: finding fields,
 * validating them and turning them into a dictionary.
 */
using System.Collections.Generic;
using Valsaria.UI.Forms;
using Xamarin.Forms;
using Xunit;

namespace Prometheus.Tests
{
	public class TaggedFormTests
	{
		sealed class Form : FormPage { }

		[Fact]
		public void FormPageCollectsVisibleFieldsChecksThemAndMakesADictionary()
		{
			Boot.OnMain(() =>
			{
				var nome = new TaggedEntry { Tag = "nome", Title = "Nome" };
				var privacy = new TaggedSwitch { Tag = "privacy", Title = "Privacy", IsRequired = false };
				var eta = new TaggedRange { Tag = "eta", IsRequired = false };
				var nascosto = new TaggedEntry { Tag = "nascosto" };
				var form = new Form();
				var layout = new StackLayout { Children = { nome, new ContentView { Content = privacy }, eta, new StackLayout { IsVisible = false, Children = { nascosto } } } };
				form.Content = layout;

				var fields = form.GetFields(layout);
				// GetFields goes into a ContentView but skips fields inside a hidden layout, so
				// nascosto is left out. GetAllFields counts all four.
				Assert.Equal(new ITaggedField[] { nome, privacy, eta }, fields);
				Assert.Equal(4, form.GetAllFields(layout).Count);

				var check = form.CheckFields(fields);
				// nome keeps the default required flag and is still empty, so the check fails with
				// the shared required-fields message.
				Assert.False(check.IsValid);
				Assert.Equal(Valsaria.Resources.Strings.Get("RequiredFieldsError"), check.Message);

				nome.Value = "Anna";
				privacy.Value = "1";
				eta.Value = "18;30";
				Assert.True(form.CheckFields(fields).IsValid);
				// Each tag becomes a key. The range value "18;30" comes out as "18-30".
				Assert.Equal(new Dictionary<string, string> { ["nome"] = "Anna", ["privacy"] = "1", ["eta"] = "18-30" }, form.FieldsToDictionary(fields));
			});
		}
	}
}
