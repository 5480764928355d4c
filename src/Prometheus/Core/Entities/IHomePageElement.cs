/*
 * A home page element whose id_elemento, num_righe and tipo are all strings.
 */
namespace Prometheus.Core.Entities
{
    public interface IHomePageElement
    {
        string id_elemento { get; set; }

        string num_righe { get; set; }

        string tipo { get; set; }
    }
}
