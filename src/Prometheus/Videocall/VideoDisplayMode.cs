/*
 * Video display modes valued 1, 2 and 4. The default value 0 names none of them.
 */
namespace Prometheus.Videocall
{
    public enum VideoDisplayMode
    {
        Hidden = 1,
        Fit = 2,
        Fill = 4
    }
}
