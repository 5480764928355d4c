using System;
using Valsaria.Utils;

namespace Prometheus
{
    /// <summary>
    /// Platform location service: ObtainMyLocation starts the lookup and every position found is
    /// raised through locationObtained.
    /// </summary>
    public interface IMyLocation
    {
        event EventHandler<ILocationEventArgs> locationObtained;

        void ObtainMyLocation();
    }
}
