/*
 * Controller behind the demo-code screen. It builds the themed page, wires that page's Go, Reset,
 * action-sheet and template-loading events to the methods here, and runs the HTTP calls those
 * events need. LoadTemplates fills TemplatesApp and TemplatesSito in the background and sets
 * isLoadingTemplates while it runs; the action-sheet handler reads that flag before it opens the
 * new-demo page. FetchDemo sends a typed code to the server and activates the demo it gets back,
 * and ResetDemo clears the stored app selection and rebuilds the main page. Results arrive through
 * HttpHelper's OnResult and OnError events, not through return values.
 */
using System;
using Valsaria.UI.Themes;
using Prometheus.FirstTheme.DemoCode;
using Valsaria.Utils;
using Valsaria.UI.Widgets;
using Prometheus.Core;
using Prometheus.Core.EventsArgs;
using Valsaria.Errors;
using System.Collections.Generic;
using Prometheus.Media;
using Prometheus.Core.Entities;
using System.Net;
using System.Threading.Tasks;
using Valsaria.UI.Pages;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Navigation;
using Xamarin.Forms;

namespace Prometheus.DemoCode
{
    public class DemoCodePage : IThemedPage
    {

        /// <summary>
        /// True from the start of LoadTemplates until its request reports a result or an error;
        /// while it is set, choosing the new-demo option shows a warning instead of opening the
        /// page.
        /// </summary>
        public bool isLoadingTemplates;

        /// <summary>
        /// Assigned only by a successful template response; otherwise it stays null or keeps its
        /// earlier list, and then the new-demo option shows an error.
        /// </summary>
        public List<DemoTemplate> TemplatesApp { get; set; }
        public List<DemoTemplate> TemplatesSito { get; set; }
        public Page demoPage { get; set; }
        public DemoCodePage()
        {
        }
      
        public Page GetThemedPage(params object[] args)
        {
            // Only a default branch exists, so every theme value gets the FirstTheme page and the
            // same event wiring.
            switch (Configs.CurrentTheme)
            {
                default:
                    demoPage = new global::Prometheus.FirstTheme.DemoCode.DemoCodePage();
                    (demoPage as global::Prometheus.FirstTheme.DemoCode.DemoCodePage).GoClicked += (sender, eventArgs) =>
                    {
                        // The code is read from the page at the moment Go is clicked, so it
                        // matches what the user has typed by then.
                        FetchDemo((demoPage as global::Prometheus.FirstTheme.DemoCode.DemoCodePage).DemoCode);
                    };
                    (demoPage as global::Prometheus.FirstTheme.DemoCode.DemoCodePage).ResetClicked += (sender, eventArgs) =>
                    {
                        ResetDemo();
                    };

                    (demoPage as global::Prometheus.FirstTheme.DemoCode.DemoCodePage).ActionSheetSelected += (sender, eventArgs) =>
                    {
                        // Index 1 opens the new-demo form and index 2 opens the demo list; any
                        // other index does nothing.
                        switch ((eventArgs as DemoPageEventArgs).Index)
                        {
                            case 1:
                                {
                                    if (isLoadingTemplates)
                                    {
                                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), global::Prometheus.Resources.Strings.Get("TemplatesLoading"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                                        return;
                                    }
                                    // Both lists must be non-null and non-empty. For example, if
                                    // the last template response had a Success other than 1, the
                                    // lists were never assigned and this check falls through to
                                    // the error alert.
                                    if (TemplatesApp != null && TemplatesApp.Count > 0 && TemplatesSito != null && TemplatesSito.Count > 0)
                                    {
                                        var p = new NewDemoPage(TemplatesApp, TemplatesSito).GetThemedPage();
                                        p.Title = global::Prometheus.FirstTheme.Resources.Strings.Get("NewDemo");
                                        ControllerPage.PushNewPage(p);
                                        break;
                                    }
                                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), global::Prometheus.Resources.Strings.Get("TemplatesLoadingError"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                                    break;
                                }
                            case 2:
                                {
                                    var p = new DemoListPage().GetThemedPage();
                                    p.Title = global::Prometheus.FirstTheme.Resources.Strings.Get("ShowDemos");
                                    ControllerPage.PushNewPage(p);
                                    break;
                                }
                        }
                    };
                    (demoPage as global::Prometheus.FirstTheme.DemoCode.DemoCodePage).LoadTemplates += (sender, e) =>
                   {
                       LoadTemplates();
                   };
                    return demoPage;
            }
        }

        /// <summary>
        /// Sends the template request and returns at once; the lists are assigned later, in
        /// OnResult. The flag is cleared on a result, on an error, and in the WebException and
        /// generic catch branches.
        /// </summary>
        public async void LoadTemplates()
        {
            var data = new Dictionary<string, string>
            {
                {"action","get_demo_templates" },
            };

            isLoadingTemplates = true;

            try
            {
                var helper = new HttpHelper();
                helper.Get<DemoTemplatesHttpResponse>($"api_demo_code.php", data);

                helper.OnResult += (sender, e) =>
                {
                    var args = (Valsaria.Utils.HttpHelperEventArgs<DemoTemplatesHttpResponse>)e;
                    var response = args.response;
                    // On failure the lists keep whatever they held before, and only the loading
                    // flag changes.
                    if (response.Success == 1)
                    {
                        TemplatesApp = response.TemplatesApp;
                        TemplatesSito = response.TemplatesSito;
                    }
                    isLoadingTemplates = false;
                };

                helper.OnError += (sender, e) =>
                {
                    isLoadingTemplates = false;
                };
            }
            catch (WebException)
            {
                await Prometheus.DisplayAlert($"{Valsaria.Resources.Strings.Get("Error")}!", Valsaria.Resources.Strings.Get("ConnectionError"), "OK", AlertKind.Error);
                isLoadingTemplates = false;
            }
            catch (TaskCanceledException)
            {
                (Application.Current as WebExceptionHelper).ShowCourtesyPage();
            }
            catch (Exception)
            {
                isLoadingTemplates = false;
            }
        }

        /// <summary>
        /// Static, so it uses no instance state. A code that is null, empty or whitespace gets an
        /// alert, and no request is sent.
        /// </summary>
        public static async void FetchDemo(string DemoCode)
        {
            if (string.IsNullOrWhiteSpace(DemoCode))
            {
                await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), global::Prometheus.Resources.Strings.Get("DemoCodeError"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                return;
            }

            var data = new Dictionary<string, string>
            {
                {"codice",DemoCode },
                {"action","get" },
                {"from_app","sampleapp" }
            };


         
            // Turns on the global loading indicator; OnResult and OnError both turn it off, so
            // every completed request hides it again.
            Prometheus.FirstResponderIsLoading = true;

            var helper = new HttpHelper();
            helper.Get<DemoCodeResponse>($"api_demo_code.php", data);

            helper.OnResult += (sender, e) =>
            {
                var args = (Valsaria.Utils.HttpHelperEventArgs<DemoCodeResponse>)e;
                var response = args.response;
                Prometheus.FirstResponderIsLoading = false;
                if (response.Success == 1)
                {
                    // Maps the response fields onto a new Activity, with app_name stored in
                    // Htaccess, and hands it to the app for activation.
                    var activityData = new Core.Entities.Activity
                    {
                        Id = response.app_id,
                        Htaccess = response.app_name,
                        Name = response.name,

                    };
                    Prometheus.ActivateDemo(activityData);
                  
                }
                else
                {
                    // Shows the server's own error text, not a fixed message.
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "OK", AlertKind.Error);
                }
            };

            helper.OnError += (sender, e) =>
            {
                Prometheus.FirstResponderIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// The stored app id and name are removed first. Configuration is then re-initialized, the
        /// image cache cleared, and the application's MainPage replaced with a new ControllerPage,
        /// which replaces the whole current page hierarchy.
        /// </summary>
        public void ResetDemo()
        {


            UserPreferences.Remove("current_app_id");
            UserPreferences.Remove("current_app_name");
            try
            {
                var helper = new HttpHelper();
                var data = new Dictionary<string, string>
                {
                    {"action", "reset" }
                };
                // No OnResult or OnError handlers are attached, so the server reset is
                // fire-and-forget and the local reset below runs whatever the server answers.
                // Exceptions thrown while sending it are swallowed.
                helper.Get<HttpResponse>("api_demo_code.php", data);
            }
            catch (Exception)
            {

            }

            Configs.Initialize();
            SmoothImageView.ClearImageCache();

            (Application.Current as Prometheus).MainPage = Instantiator.GetThemedPage<ControllerPage>();


        }
    }
}
