/*
 * A device-level contract with a single member, CloseApp.
 */
namespace Prometheus.Core.Entities
{
    public interface IDeviceMethods
    {
        void CloseApp();
    }
}
