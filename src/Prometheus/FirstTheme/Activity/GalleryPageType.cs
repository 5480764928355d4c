/*
 * Chooses whether a gallery page shows photos or videos. Photo is 0.
 */
namespace Prometheus.FirstTheme.Activity
{
    public enum GalleryPageType
    {
        Photo, Video
    }
}
