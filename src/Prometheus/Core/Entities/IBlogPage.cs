/*
 * A refreshable page that also holds an IdCategoria string.
 */
using Valsaria.UI.Pages;

namespace Prometheus.Core.Entities
{
    public interface IBlogPage : IRefreshablePage
    {
        string IdCategoria { get; set; }
    }
}
