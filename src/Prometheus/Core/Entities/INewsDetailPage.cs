/*
 * A detail page that holds both a News item and a BlogArticles item.
 */
using Valsaria.UI.Pages;

namespace Prometheus.Core.Entities
{
    public interface INewsDetailPage
    {
        News CurrentNews { get; set; }
        BlogArticles CurrentArticle { get; set; }
    }
}
