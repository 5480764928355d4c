/*
 * A factory-style accessor that hands out an IMultiMediaPickerService instance.
 */
namespace Prometheus.Utils
{
    public interface IMultiMediaPickerInstanceService
    {
        IMultiMediaPickerService GetMultiMediaPickerService();
    }
}
