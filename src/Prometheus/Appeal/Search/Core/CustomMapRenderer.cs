/*
 * Declares a pin-type enum whose only member is Default, plus the operations a platform map
 * renderer offers: adding circles, directions and custom pins, clearing overlays and pins, and
 * reading the zoom level and visible region bounds.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Prometheus.Appeal.Search.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Xamarin.Forms.Maps;

namespace Prometheus.Appeal.Search.Core
{
    public enum CustomMapPinType
    {
        Default
    }

    public interface ICustomMapRenderer
    {
        void AddCircle(CustomCircle circle);
        void ClearOverlays();
        int ZoomLevelInt();
        void ZoomLevelCheckIfChanged();
        void AddDirections(Position start, Position end);
        void AddCustomPin(CustomMapPin pin, bool openCallout = false);
        void RemovePins();
        MapBounds CustomMapVisibleRegionBounds();
    }
}
