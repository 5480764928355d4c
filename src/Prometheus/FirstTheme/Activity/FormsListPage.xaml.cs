/*
 * Loads the activity's forms with a GET to api_attivita_forms.php and shows them in the list. A
 * selected row is forwarded through CellSelected. Loading starts in the constructor, so the list
 * is filled once per page instance.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// The activity's forms; a tapped row is passed on through CellSelected.
    /// </summary>
    public partial class FormsListPage : LoadingPage
    {
        public event EventHandler<SelectedItemChangedEventArgs> CellSelected;

        public FormsListPage()
        {
            InitializeComponent();
            LoadSurveys();
        }

        void LoadSurveys()
        {
            IsLoading = true;
            var httpHelper = new HttpHelper();
            httpHelper.Get<FormsHttpResponse>("api_attivita_forms.php", new Dictionary<string, string> { { "action", "get" } });
            httpHelper.OnResult += (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<FormsHttpResponse>)e).response;
                // When Success is anything other than 1, the list stays empty and the server's
                // Error is shown.
                if (response.Success == 1)
                    listView.ItemsSource = response.Forms;
                else
                    global::Prometheus.Prometheus.DisplayError(response.Error);
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem raises ItemSelected again with null, and this return ignores
            // that second call.
            if (e.SelectedItem == null)
                return;
            CellSelected?.Invoke(this, e);
            // Clearing the selection after the event lets the same row be chosen again.
            listView.SelectedItem = null;
        }
    }
}
