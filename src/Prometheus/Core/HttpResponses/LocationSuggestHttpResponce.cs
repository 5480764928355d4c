/*
 * Holds Suggest entries in an ObservableCollection named suggests.
 */
using System.Collections.ObjectModel;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class LocationSuggestHttpResponce : HttpResponse
    {
        public ObservableCollection<Suggest> suggests { get; set; }
    }
}
