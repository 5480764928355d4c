namespace Prometheus.Utils
{
    /// <summary>
    /// A file chosen through IMultiMediaPickerService; Path is a local path that callers open
    /// with a FileStream.
    /// </summary>
    public class PickerMediaFile
    {
        public string Path { get; set; }
        public PickerMediaFileType Type { get; set; }
    }
}
