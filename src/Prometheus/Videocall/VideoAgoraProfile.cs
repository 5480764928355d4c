/*
 * Video profiles by orientation and resolution. Landscape members take the values 0 to 7 and
 * portrait members 8 to 15, in the same resolution order.
 */
namespace Prometheus.Videocall
{
    public enum VideoAgoraProfile
    {
        Landscape120P,
        Landscape144P,
        Landscape240P,
        Landscape360P,
        Landscape480P,
        Landscape720P,
        Landscape1080P,
        Landscape4K,
        Portrait120P,
        Portrait144P,
        Portrait240P,
        Portrait360P,
        Portrait480P,
        Portrait720P,
        Portrait1080P,
        Portrait4K
    }
}
