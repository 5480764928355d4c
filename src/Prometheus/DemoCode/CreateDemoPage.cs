/*
 * Opened by new-demo links. It loads the app and site demo templates once, on the first
 * appearance. When both lists arrive non-empty, it pushes the new-demo form with them and then
 * removes itself from the navigation stack, so going back skips it. Any other answer shows a
 * templates error and the page stays.
 */
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Prometheus.Navigation;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.DemoCode
{
    /// <summary>
    /// Opened by /new_demo/ links: loads the demo templates, then puts the new-demo form in its
    /// place in the navigation stack.
    /// </summary>
    public class CreateDemoPage : LoadingPage
    {
        /// <summary>
        /// Keeps the templates from being loaded again if the page reappears.
        /// </summary>
        bool _loaded;

        public CreateDemoPage()
        {
            Title = global::Prometheus.FirstTheme.Resources.Strings.Get("NewDemo");
            DidAppear += (sender, e) =>
            {
                if (_loaded)
                    return;
                _loaded = true;
                LoadTemplates();
            };
        }

        void LoadTemplates()
        {
            IsLoading = true;
            var helper = new HttpHelper();
            helper.Get<DemoTemplatesHttpResponse>("api_demo_code.php", new Dictionary<string, string> { { "action", "get_demo_templates" } });
            helper.OnResult += (sender, e) =>
            {
                var response = ((HttpHelperEventArgs<DemoTemplatesHttpResponse>)e).response;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsLoading = false;
                    // Both template lists must be present and non-empty; a success with either one
                    // empty counts as an error.
                    if (response.Success == 1 && response.TemplatesApp != null && response.TemplatesApp.Count > 0 && response.TemplatesSito != null && response.TemplatesSito.Count > 0)
                    {
                        var page = new NewDemoPage(response.TemplatesApp, response.TemplatesSito).GetThemedPage();
                        // The form takes this page's title.
                        page.Title = Title;
                        await ControllerPage.PushNewPage(page);
                        // Removed only after the push has finished, so the stack is never left
                        // without a page.
                        ControllerPage.RemovePageFromNavStack(this);
                    }
                    else
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), global::Prometheus.Resources.Strings.Get("TemplatesLoadingError"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                });
            };
            helper.OnError += (sender, e) =>
            {
                // Only the loading flag is posted to the main thread; the error display is called
                // directly.
                Device.BeginInvokeOnMainThread(() => IsLoading = false);
                Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
