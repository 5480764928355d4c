/*
 * Returns products in an ObservableCollection, so a bound view sees items added or removed later.
 */
using System.Collections.ObjectModel;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class AdminProductsHttpResponse : HttpResponse
    {
        public ObservableCollection<Entities.Product> products { get; set; }
    }
}
