/*
 * A multi-select photo and video picker that returns awaited lists, with a delegate setter and a
 * Clean method.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Prometheus.Utils
{
    public interface IMultiMediaPickerService
    {
        void SetMultiMediaPickerServiceDelegate(IMultiMediaPickerServiceDelegate del);

        Task<IList<PickerMediaFile>> PickPhotosAsync();
        Task<IList<PickerMediaFile>> PickVideosAsync();

        void Clean();

    }
}
