/*
 * Marks an item that carries a settable integer identifier named MY_ID.
 */
namespace Prometheus.Core.Entities
{
    public interface IDatabaseItem
    {
        int MY_ID { get; set; }
    }
}
