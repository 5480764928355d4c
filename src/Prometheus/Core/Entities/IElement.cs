/*
 * Inside this namespace, IEntity resolves to Prometheus.Core.Entities.IEntity, not to the imported
 * Valsaria one.
 */
using Valsaria.Entities.Core;

namespace Prometheus.Core.Entities
{
    public interface IElement : IEntity
    {
        string ActivityId { get; set; }
        string ObjectType { get; set; }
        string Layout { get; set; }
    }
}
