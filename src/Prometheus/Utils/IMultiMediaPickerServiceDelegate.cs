/*
 * Picker callbacks: one for each picked file and one with the complete list.
 */
using System.Collections.Generic;

namespace Prometheus.Utils
{
    public interface IMultiMediaPickerServiceDelegate
    {
        void OnMediaPicked(PickerMediaFile pickerMediaFile);
        void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles);
    }
}
