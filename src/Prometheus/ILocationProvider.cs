using System;

namespace Prometheus
{
    /// <summary>
    /// Platform locator: OnLocationChanged reports true once the user's position is available,
    /// false when it cannot be obtained.
    /// </summary>
    public interface ILocationProvider
    {
        event Action<bool> OnLocationChanged;

        void StartLocatingUser();
    }
}
