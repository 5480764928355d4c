/*
 * Declares a page contract that hands back its Product entity.
 */
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Prometheus.Core
{
    public interface IProductDetailPage
    {
        Entities.Product GetProduct();
    }
}
