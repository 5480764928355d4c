using Prometheus.FirstTheme.Product.Core;
using Valsaria.UI.Pages;

namespace Prometheus.Appeal.Search
{
    /// <summary>
    /// Map search: the products of the visible area, filtered by category
    /// (api_localized_product.php through ProductMapView).
    /// </summary>
    public class AdvancedSearchPage : LoadingPage
    {
        public AdvancedSearchPage()
        {
            Title = "Ricerca Avanzata";
            InnerContent = new ProductMapView(null, true);
        }
    }
}
