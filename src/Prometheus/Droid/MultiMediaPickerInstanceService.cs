/*
 * Hands out the shared MultiMediaPickerService instance wherever the picker service interface is
 * requested.
 */
using Prometheus.Utils;

namespace Prometheus.Droid
{
	public class MultiMediaPickerInstanceService : IMultiMediaPickerInstanceService
	{
		public IMultiMediaPickerService GetMultiMediaPickerService()
		{
			return MultiMediaPickerService.SharedInstance;
		}
	}
}
