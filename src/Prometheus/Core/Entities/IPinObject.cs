/*
 * Read-only pin data: Id, Name, and Lat and Lng coordinates as doubles.
 */
using System;

namespace Prometheus.Core.Entities
{
    public interface IPinObject
    {
        String Id { get; }
        double Lat { get; }
        double Lng { get; }
        String Name { get; }
    }
}
