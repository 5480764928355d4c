using System;
using Xamarin.Forms.Maps;

namespace Prometheus.Appeal.Search.Core
{
    /// <summary>
    /// Map whose platform renderer registers itself in ICustomMapRenderer and reports zoom, region
    /// changes and callout taps through the delegate properties below.
    /// </summary>
    public class CustomMap : Map
    {
        public class PinTappedEventArgs : EventArgs
        {
            public string pinId { get; set; }
        }

        public ICustomMapRenderer ICustomMapRenderer { get; set; }

        public EventHandler CustomMapZoomChanged { get; set; }

        public EventHandler CustomMapViewChanged { get; set; }

        public EventHandler<PinTappedEventArgs> PinCalloutTapped { get; set; }
    }

    public class CustomMapPin
    {
        public CustomMapPinType type { get; set; }
        public Position position { get; set; }
        public string title { get; set; }
        public string pinId { get; set; }
    }

    /// <summary>
    /// Radius in metres around Position.
    /// </summary>
    public class CustomCircle
    {
        public Position Position { get; set; }
        public double Radius { get; set; }
    }

    public class MapBounds
    {
        public Position TopLeftCorner { get; set; }
        public Position TopRightCorner { get; set; }
        public Position BottomLeftCorner { get; set; }
        public Position BottomRightCorner { get; set; }
    }
}
