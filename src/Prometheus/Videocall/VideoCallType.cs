/*
 * Kinds of video call: User, Admin, CallUser and CallAdmin, valued 0 to 3.
 */
namespace Prometheus.Videocall
{
    public enum VideoCallType
    {
        User,
        Admin,
        CallUser,
        CallAdmin
    }
}
