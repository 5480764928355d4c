/*
 * View model for a catalogue page that holds the request endpoint, its parameters, push and
 * URL-scheme tokens, and an observable item list for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.EventsArgs;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.HttpResponses.Converters;
using Prometheus.Core.IViewModels;
using Valsaria.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages.ViewModels;
using Debug = System.Diagnostics.Debug;

namespace Prometheus.Activity.ViewModels
{
    public class CataloguePageViewModel : BaseViewModel, ICataloguePageViewModel
    {
        private const int ColumnNumber = 2;
        private const int MaxElementInSingleVisualization = 3;
        
        public string ApiUrl { get; set; }
        public Dictionary<string, string> RequestParams { get; set; }
        /// <summary>
        /// Starts as an empty collection, so a binding sees an empty list before any items are
        /// added.
        /// </summary>
        public ObservableCollection<object> Items { get; set; } = new ObservableCollection<object>();
        public string PushToken { get; set; }
        public string UrlSchemeToken { get; set; }
        
        public CataloguePageViewModel()
        {
            // The refresh command ignores its parameter and only sets IsLoading to true.
            RefreshCommand = new Command((obj) =>
            {
                IsLoading = true;
            });
        }
    }
}
