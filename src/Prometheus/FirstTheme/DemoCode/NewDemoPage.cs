/*
 * Builds the new-demo form in code and exposes its values through read-only properties. The create
 * button only raises CreateClicked; the subscriber then reads Nome, TipoAtt, Email and the two
 * template ids. The constructor's template lists are kept so that a picker's selected index can be
 * turned back into a template Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.DemoCode
{
    /// <summary>
    /// New demo form: activity name, kind, e-mail and the app and site templates.
    /// </summary>
    public class NewDemoPage : BaseContentPage
    {
        public event EventHandler CreateClicked;

        readonly Entry nomeEntry;
        readonly Picker tipoPicker;
        readonly Entry emailEntry;
        readonly Picker templateAppPicker;
        readonly Picker templateSitoPicker;
        readonly List<DemoTemplate> _templatesApp;
        readonly List<DemoTemplate> _templatesSito;

        public string Nome => nomeEntry.Text;
        /// <summary>
        /// The kind is the selected item's text itself, or null when nothing is chosen.
        /// </summary>
        public string TipoAtt => tipoPicker.SelectedItem as string;
        public string Email => emailEntry.Text;
        public string idTemplateApp => TemplateId(templateAppPicker, _templatesApp);
        public string idTemplateSito => TemplateId(templateSitoPicker, _templatesSito);

        /// <summary>
        /// Each picker shows only the names, in list order, so its SelectedIndex indexes the same
        /// list. For example, picking the third name returns templates[2].Id, and no selection
        /// (index -1) returns null.
        /// </summary>
        static string TemplateId(Picker picker, List<DemoTemplate> templates)
        {
            return picker.SelectedIndex >= 0 ? templates[picker.SelectedIndex].Id : null;
        }

        public NewDemoPage(List<DemoTemplate> templatesApp, List<DemoTemplate> templatesSito)
        {
            _templatesApp = templatesApp;
            _templatesSito = templatesSito;

            nomeEntry = new Entry { Placeholder = Strings.Get("NewDemoNamePlaceholder") };
            tipoPicker = new Picker { Title = Strings.Get("ActivityKindPlaceholder") };
            // The activity kinds are fixed strings, and the chosen one is returned unchanged
            // through TipoAtt.
            foreach (var kind in new[] { "Ristorante", "Hotel", "Negozio", "Servizi" })
                tipoPicker.Items.Add(kind);
            emailEntry = new Entry { Placeholder = "Email", Keyboard = Keyboard.Email };
            // Both template lists must be non-null, because Select runs on them here; their Nome
            // values, in order, become the picker items.
            templateAppPicker = new Picker { Title = Strings.Get("SelectTemplate"), ItemsSource = templatesApp.Select(t => t.Nome).ToList() };
            templateSitoPicker = new Picker { Title = Strings.Get("SelectTemplateWeb"), ItemsSource = templatesSito.Select(t => t.Nome).ToList() };

            var createButton = new RoundButton { Text = Strings.Get("CreateButton"), MainColor = Configs.MainColors[0] };
            createButton.Clicked += (sender, e) => CreateClicked?.Invoke(this, e);

            InnerContent = new StackLayout
            {
                Padding = 20,
                Spacing = 10,
                Children =
                {
                    new Label { Text = Strings.Get("NewDemoNameLabel") }, nomeEntry,
                    new Label { Text = Strings.Get("ActivityKindLabel") }, tipoPicker,
                    new Label { Text = Strings.Get("EmailLabel") }, emailEntry,
                    new Label { Text = Strings.Get("AppTemplate") }, templateAppPicker,
                    new Label { Text = Strings.Get("SiteTemplate") }, templateSitoPicker,
                    createButton
                }
            };
        }
    }
}
