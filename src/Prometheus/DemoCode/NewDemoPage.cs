/*
 * Builds the themed new-demo form from the two template lists, checks its fields when Create is
 * clicked, and posts a new demo activity to the server. The request adds the logged-in user's
 * email and id from stored preferences and shows the global loading indicator while it waits. On
 * success the user sees the generated demo code and the app pops back to the previous page. Server
 * failures and exceptions are both reported through the app's alert helpers.
 */
using System;
using Prometheus.FirstTheme.DemoCode;
using Valsaria.Utils;
using System.Collections.Generic;
using Valsaria.Errors;
using Prometheus.Navigation;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Themes;

namespace Prometheus.DemoCode
{
    public class NewDemoPage : IThemedPage
    {
        public NewDemoPage(List<DemoTemplate> TemplatesApp, List<DemoTemplate> TemplatesSito)
        {
            this.TemplatesApp = TemplatesApp;
            this.TemplatesSito = TemplatesSito;
        }

        public List<DemoTemplate> TemplatesApp { get; set; }
        public List<DemoTemplate> TemplatesSito { get; set; }
        public Page newDemoPage { get; set; }
        public Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                default:
                    newDemoPage = new global::Prometheus.FirstTheme.DemoCode.NewDemoPage(TemplatesApp, TemplatesSito);
                    (newDemoPage as global::Prometheus.FirstTheme.DemoCode.NewDemoPage).CreateClicked += (sender, eventArgs) =>
                    {
                        // All values are read from the form when Create is clicked, not when the
                        // page is built.
                        var Nome = (newDemoPage as global::Prometheus.FirstTheme.DemoCode.NewDemoPage).Nome;
                        var ActivityKind = (newDemoPage as global::Prometheus.FirstTheme.DemoCode.NewDemoPage).TipoAtt;
                        var Email = (newDemoPage as global::Prometheus.FirstTheme.DemoCode.NewDemoPage).Email;
                        var idTemplateApp = (newDemoPage as global::Prometheus.FirstTheme.DemoCode.NewDemoPage).idTemplateApp;
                        var idTemplateSito = (newDemoPage as global::Prometheus.FirstTheme.DemoCode.NewDemoPage).idTemplateSito;

                        // Name and email must be non-null and non-empty but may be whitespace; the
                        // activity kind only has to be non-null; both template ids must contain at
                        // least one non-whitespace character. For example, a name of " " passes,
                        // but a template id of " " fails.
                        if (Nome != "" && Nome != null && ActivityKind != null && Email != "" && Email != null && !string.IsNullOrWhiteSpace(idTemplateApp) && !string.IsNullOrWhiteSpace(idTemplateSito))
                        {
                            CreateDemo(Nome, ActivityKind, Email, idTemplateApp, idTemplateSito);
                        }
                        else
                        {
                            newDemoPage.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), Valsaria.Resources.Strings.Get("RequiredFieldsError"), "Ok");
                        }
                    };
                    return newDemoPage;
            }
        }

        /// <summary>
        /// Precondition: ActivityKind must be non-null, because ToLower runs while the payload is
        /// built, before the try block. The kind is sent lowercased, the other arguments as given,
        /// and the remaining keys get fixed values.
        /// </summary>
        public async void CreateDemo(string Nome, string ActivityKind, string Email, string idTemplateApp, string idTemplateSito)
        {
            var postData = new Dictionary<string, string>
            {
                {"insegna",Nome},
                {"tipo_cliente",ActivityKind.ToLower()},
                {"email",Email},
                {"agenzia","jam" },
                {"abbonamento_demo","si" },
                {"is_generic_app","1" },
                { "id_template_app", idTemplateApp},
                { "id_template_sito", idTemplateSito}
            };
            try
            {
                // Any exception while reading the stored user or its fields goes to the generic
                // catch below, which clears the page's IsLoading and shows an unknown-error alert.
                var user = UserPreferences.JsonGet<Core.Entities.User>("user");
                postData["email_utente"] = user.email;
                postData["codice_agente"] = user.id;

                Prometheus.FirstResponderIsLoading = true;

                var helper = new HttpHelper();
                helper.Post<NewDemoCodeResponse>("api_nuova_attivita_demo.php", postData, postData);

                helper.OnResult += async (sender, e) =>
                {
                    var args = (Valsaria.Utils.HttpHelperEventArgs<NewDemoCodeResponse>)e;
                    var response = args.response;
                    Prometheus.FirstResponderIsLoading = false;
                    if (response.Success == 1)
                    {
                        // The alert is awaited, so the page is popped only after the user
                        // dismisses the message that shows the new demo code.
                        await newDemoPage.DisplayAlert(global::Prometheus.Resources.Strings.Get("DemoGeneratedSuccess"), global::Prometheus.Resources.Strings.Get("DemoCodeInsert") +
                                        response.demo_code, "Ok");

                        ControllerPage.PopBack(true);



                    }
                    else
                    {

                        // On failure the form stays open, so the user can correct the fields and
                        // send again.
                        await Prometheus.DisplayError(response.Error);
                    }
                };
                helper.OnError += async (sender, e) =>
                {
                    Prometheus.FirstResponderIsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                };

            }
            catch (HttpResponseException r)
            {
                // An HttpResponseException shows its own message instead of the generic
                // unknown-error text.
                Prometheus.FirstResponderIsLoading = false;
                await Prometheus.DisplayError(r.Message);
            }
            catch (Exception e1)
            {
                (newDemoPage as Valsaria.UI.Pages.BaseContentPage).IsLoading = false;
                await Prometheus.DisplayUnknownError(e1);
            }
        }
    }
}
