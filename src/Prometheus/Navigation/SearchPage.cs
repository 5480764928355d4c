/*
 * Runs a text search and shows its results on the current theme's page. Assigning the private page
 * property is what starts the request, so each GetThemedPage call creates a page and sends one
 * search for SearchText. Replies fill the page through SetSearchResult, failures show an alert,
 * and a tapped result opens its URL.
 */
using System;
using System.Collections.Generic;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Media;
using Prometheus.Resources;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Valsaria.UI.Themes;
using Valsaria.Utils;
using Valsaria.Resources;

namespace Prometheus.Navigation
{
    public class SearchPage : IThemedPage
    {
        public string SearchText { get; set; }

        private ISearchPage _page { get; set; }

        /// <summary>
        /// The setter's side effect ties page creation to the HTTP request; the page must exist
        /// before replies arrive because the handlers write to it.
        /// </summary>
        private ISearchPage page
        {
            get => _page;
            set
            {
                _page = value;
                SendSearch(SearchText);
            }
        }

        public SearchPage(string searchText)
        {
            SearchText = searchText;
        }

        public Page GetThemedPage(params object[] args)
        {
            switch (Configs.CurrentTheme)
            {
                case 0:
                default:
                {
                    page = new global::Prometheus.FirstTheme.Navigation.SearchPage(SearchText);
                    var fpage = (global::Prometheus.FirstTheme.Navigation.SearchPage)page;
                    // Only SearchResult senders are handled; other list entries are ignored.
                    fpage.ItemSelected += (sender, e) =>
                    {
                        if (sender is SearchResult)
                            HandleResultTap((SearchResult) sender);
                    };
                    break;
                }
            }
            return (Page) page;
        }

        private void SendSearch(string text)
        {
            var request = new HttpHelper();

            request.Get<SearchHttpResponse>("api_app_search.php",
                new Dictionary<string, string>()
                {
                    {"testo", text}
                });

            request.OnResult += (sender, e) =>
            {
                var arg = (HttpHelperEventArgs<SearchHttpResponse>)e;
                var response = arg.response;

                // Loading ends on both success and error before any result or alert is shown.
                page.IsLoading = false;

                // Success is an integer flag; only 1 counts as success, anything else shows the
                // server's ErrorMessage.
                if (response.Success == 1)
                {
                    SetSearchResult(response.risultati, response.correlati);
                    return;
                }

                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.ErrorMessage, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
            };
            request.OnError += (sender, e) =>
            {
                page.IsLoading = false;
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), Valsaria.Resources.Strings.Get("ConnectionError"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
            };
        }

        public void SetSearchResult(List<SearchResult> results, List<SearchResult> relatedResults)
        {
            // List shape, e.g. no results and two related ones: [NoResultObject, marker object,
            // related1, related2]; the plain object marks where related results start.
            var items = new List<object>();
            if (results.Count > 0)
            {
                items.AddRange(results);
            }
            else
            {
                var noResultObject = new NoResultObject() { SearchText = SearchText };
                items.Add(noResultObject);
            }
            if (relatedResults.Count>0)
            {
                var titleProducts = new object{};
                items.Add(titleProducts);
                items.AddRange(relatedResults);
            }

            page.SearchResults = items;
        }

        private void HandleResultTap(SearchResult item)
        {
            try{
                if (item == null)
                    return;

                // A null or malformed url makes the Uri constructor throw, which lands in the
                // catch and shows the error alert.
                Device.OpenUri(new System.Uri(item.url));

            }catch(Exception){
                CannotPerformAtion();
            }
        }

        private void CannotPerformAtion()
        {
            Prometheus.DisplayAlert(Resources.Strings.Get("Ops") + "...",Resources.Strings.Get("ActionError") + "...", Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
        }
    }
}
