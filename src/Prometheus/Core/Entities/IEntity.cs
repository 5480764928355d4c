using System.Collections.Generic;

namespace Prometheus.Core.Entities
{
    /// <summary>
    /// Every member is read-write, unlike Valsaria.Entities.Core.IEntity, whose Id is get-only.
    /// </summary>
    public interface IEntity
    {
        string Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        IList<Image> Images { get; set; }
    }
}
