/*
 * Tells whether a picked media file is an Image or a Video.
 */
namespace Prometheus.Utils
{
    public enum PickerMediaFileType
    {
        Image,
        Video
    }

}
