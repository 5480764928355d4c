/*
 * Loads the field set for a new Scheda from the server only once, then swaps itself out of the
 * navigation stack for the themed fields form built by MissingFieldsPage. The form is pointed at
 * the same endpoint, and its completion callback resets the controller page and notifies
 * listeners.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Prometheus.UtilityPages
{
    /// <summary>
    /// New Scheda: on first appearance it asks api_schede.php for the fields and puts the field
    /// form (Testo as heading) in its place; a successful save closes the modal and raises
    /// OnNewOne.
    /// </summary>
    public class SchedeNuovo : LoadingPage
    {
        public string Testo { get; set; }
        public bool isModal { get; set; }
        public event EventHandler OnNewOne;

        /// <summary>
        /// DidAppear can fire on every appearance; this flag keeps the request to the first one.
        /// </summary>
        bool _loaded = false;

        public SchedeNuovo()
        {
            DidAppear += (sender, e) =>
            {
                if (_loaded) return;
                _loaded = true;
                LoadFields();
            };
        }

        void LoadFields()
        {
            IsLoading = true;
            var http = new HttpHelper();
            http.Get<MissingFieldsHttpResponse>("api_schede.php", new Dictionary<string, string> { ["action"] = "get_campi" });
            http.OnResult += async (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<MissingFieldsHttpResponse>)e).response;
                // Any Success other than 1 shows the server error and leaves this loading page
                // where it is.
                if (response.Success != 1)
                {
                    await Prometheus.DisplayError(response.Error, null);
                    return;
                }
                var fieldsPage = new global::Prometheus.User.MissingFieldsPage(isModal, Testo)
                {
                    api = "api_schede.php",
                    Title = Title,
                    HowManyPop = 1
                };
                fieldsPage.CompletionCallBack = () =>
                {
                    // The reset is posted to the main thread, while OnNewOne is raised at once on
                    // the calling thread, so listeners can run before the reset has happened.
                    Device.BeginInvokeOnMainThread(ControllerPage.ResetCustomControllerPage);
                    OnNewOne?.Invoke(this, EventArgs.Empty);
                };
                var page = fieldsPage.GetThemedPage(response.MissingFields, response.valori_condizionali_campi);
                // Inserting the form below this page and then popping without animation replaces
                // this page in place, so going back from the form skips the loading page.
                Navigation.InsertPageBefore(page, this);
                await Navigation.PopAsync(false);
            };
            http.OnError += async (sender, e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }
    }
}
