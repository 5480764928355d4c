/*
 * Enumerates seven application lifecycle states; Undefined, declared first with value zero, is the
 * default.
 */
namespace Prometheus
{
    public enum AppStatus
    {
        Undefined,
        Active,
        Sleeping,
        Resumed,
        Launching,
        ProcessingPush,
        Closed
    }

}
