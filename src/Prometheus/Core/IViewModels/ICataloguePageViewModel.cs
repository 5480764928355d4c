/*
 * Contract for a catalogue page's view model: an API address with its request parameters, an
 * observable list of untyped items, and two token strings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Prometheus.Core.IViewModels
{
    public interface ICataloguePageViewModel
    {
        string ApiUrl { get; set; }
        Dictionary<string, string> RequestParams { get; set; }
        ObservableCollection<object> Items { get; set; }
        string PushToken { get; set; }
        string UrlSchemeToken { get; set; }
    }
}
