/*
 * Adds a map pin with a title, an address, an image and a tap callback.
 */
using System;

namespace Prometheus.UtilityPages.Core
{
    public interface IExtendedMapRenderer
    {
        void AddMapPin(double Lat, double Lng, string title, string address, string pinImg, Action pinTapAction);
    }
}
