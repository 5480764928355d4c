namespace Prometheus.Rtm
{
    /// <summary>
    /// One message on the live channel. MessageType holds an AgoraRtmMessageType name; User is a
    /// device id: the one a call message is meant for, or the sender, set on receipt.
    /// </summary>
    public class AgoraRtmMessage
    {
        public string MessageType { get; set; }
        public string Message { get; set; }
        public string UserAccountName { get; set; }
        public string Image { get; set; }
        public string User { get; set; }
        public string BtnCallToAction { get; set; }
        public bool CallToActionEnabled { get; set; }
        public string CallToActionUrl { get; set; }
        public string BtnPartecipa { get; set; }
        public bool PartecipaEnabled { get; set; }
        public bool PartecipaLive { get; set; }
        public int QueuedUsers { get; set; }
    }
}
