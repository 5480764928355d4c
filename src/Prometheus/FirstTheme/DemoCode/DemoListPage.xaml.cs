/*
 * Shows the agent's demos and lets each row be deleted. The constructor loads nothing, so the
 * owner must call UpdateListView to fill the list.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.DemoCode
{
    /// <summary>
    /// The agent's demos; each row's delete button raises DeleteDemo.
    /// </summary>
    public partial class DemoListPage : LoadingPage
    {
        public event EventHandler DeleteDemo;

        public DemoListPage()
        {
            InitializeComponent();
        }

        public void UpdateListView()
        {
            IsLoading = true;
            var httpHelper = new HttpHelper();
            httpHelper.Get<DemoListResponse>("api_demo_code.php", new Dictionary<string, string> { { "action", "get_list" } });
            httpHelper.OnResult += (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<DemoListResponse>)e).response;
                // Only Success == 1 replaces the rows; otherwise the previous rows stay and the
                // error text is shown.
                if (response.Success == 1)
                    listView.ItemsSource = response.Demo_list;
                else
                    global::Prometheus.Prometheus.DisplayError(response.Error);
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }

        void Handle_DeleteClicked(object sender, EventArgs e)
        {
            // The button's BindingContext is the AppDemo of its row, which identifies the demo to
            // delete.
            var demo = (AppDemo)((BindableObject)sender).BindingContext;
            // The event is raised first. The row then disappears locally only when ItemsSource is
            // an ObservableCollection; otherwise it stays until the next UpdateListView.
            DeleteDemo?.Invoke(this, new DeleteDemoEventArgs(demo));
            (listView.ItemsSource as System.Collections.ObjectModel.ObservableCollection<AppDemo>)?.Remove(demo);
        }
    }
}
