/*
 * Message types for the Agora RTM exchange, covering sending, queueing, calls, handshakes,
 * interactive mode and live status. The values run from 0 to 16.
 */
namespace Prometheus.Rtm
{
    public enum AgoraRtmMessageType
    {
        MESSAGE_SEND,
        MESSAGE_APPROVED,
        ENQUEUE,
        DEQUEUE,
        START_CALL,
        HANGUP,
        LEAVE_QUEUE,
        REFUSED,
        HANDSHAKE,
        ENABLE_INTERACTIVE,
        DISABLE_INTERACTIVE,
        LIVE_CLOSED,
        QUEUED_USERS,
        PING_LIVE,
        PARTECIPA_STARTED,
        PARTECIPA_ENDED,
        START_CALL_REFUSED
    }
}
