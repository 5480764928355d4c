/*
 * Read-only cluster data: quad_numb, Lat and Lng coordinates, and an integer radius.
 */
using System;

namespace Prometheus.Core.Entities
{
    public interface IClusterObjet
    {
        String quad_numb { get; }
        double Lat { get; }
        double Lng { get; }
        int radius { get; }
    }
}
