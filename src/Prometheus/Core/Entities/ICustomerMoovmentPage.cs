/*
 * A refreshable page that carries a settable Iscritto of type IscrittoCorso.
 */
using Valsaria.UI.Pages;

namespace Prometheus.Core.Entities
{
    public interface ICustomerMoovmentPage : IRefreshablePage
    {
        IscrittoCorso Iscritto { get; set; }
    }
}
