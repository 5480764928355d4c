using System;
using Xamarin.Forms.Maps;

namespace Prometheus.UtilityPages.Core
{
    /// <summary>
    /// Map whose platform renderer registers itself in renderer and raises MapReady once the
    /// native map exists; pins can only be added through the renderer after that.
    /// </summary>
    public class ExtendedMap : Map
    {
        public IExtendedMapRenderer renderer { get; set; }

        public EventHandler MapReady { get; set; }
    }
}
