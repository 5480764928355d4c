/*
 * Builds the themed demo-list page, fills its list, and turns the page's DeleteDemo events into
 * delete requests; the loading state and the server's answer are shown on that same page.
 */
using System;
using Valsaria.UI.Themes;
using Prometheus.FirstTheme.DemoCode;
using Valsaria.Utils;
using Valsaria.UI.Pages;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;

namespace Prometheus.DemoCode
{
    public class DemoListPage : IThemedPage
    {
        public DemoListPage()
        {
        }

        public Xamarin.Forms.Page DemoList { get; set; }

        /// <summary>
        /// Every theme value gets the FirstTheme page through the default branch. The list is
        /// filled once before the delete handler is attached and once after.
        /// </summary>
        public Xamarin.Forms.Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                default:
                    DemoList = new global::Prometheus.FirstTheme.DemoCode.DemoListPage();
                    (DemoList as global::Prometheus.FirstTheme.DemoCode.DemoListPage).UpdateListView();
                    (
                        DemoList as global::Prometheus.FirstTheme.DemoCode.DemoListPage).DeleteDemo += (sender, e) =>
                        {
                        DeleteDemo((e as DeleteDemoEventArgs).Demo);
                        };

                    (DemoList as global::Prometheus.FirstTheme.DemoCode.DemoListPage).UpdateListView();
                    return DemoList;

            }
        }

        /// <summary>
        /// Sends the demo's Id to the delete endpoint. The page's IsLoading is set before the
        /// request and cleared in OnResult, in OnError and in the catch block. A null app throws on
        /// app.Id inside the try, so that case is caught and shown as an unknown error.
        /// </summary>
        private async void DeleteDemo(AppDemo app)
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                d["id"] = app.Id;
                (DemoList as LoadingPage).IsLoading = true;
                var helper = new HttpHelper();
                helper.Get<HttpResponse>("api_delete_demo.php", d);
                helper.OnResult += (sender, e) =>
                {
                    var args = (Valsaria.Utils.HttpHelperEventArgs<HttpResponse>)e;
                    var response = args.response;
                    (DemoList as LoadingPage).IsLoading = false;
                    // Both outcomes are reported as alerts on the list page itself, with the
                    // server's Error text used on failure.
                    if (response.Success == 1)
                    {

                        DemoList.DisplayAlert(global::Prometheus.Resources.Strings.Get("DeleteDemoSuccess"), "", "OK");
                    }
                    else
                    {

                        DemoList.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "OK");
                    }

                };
                helper.OnError += (sender, e) =>
                {
                    (DemoList as LoadingPage).IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            catch (Exception e)
            {
                (DemoList as LoadingPage).IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            }
        }
    }
}
