/*
 * A page element with tipo and visualizza_titolo, both held as strings.
 */
namespace Prometheus.Core.Entities
{
    public interface IPageElement
    {
        string tipo { get; set; }

        string visualizza_titolo { get; set; }
    }
}
