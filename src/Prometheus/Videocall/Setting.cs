using System.Collections.Generic;

namespace Prometheus.Videocall
{
    /// <summary>
    /// The host's live or call settings, edited in LiveVideoSettingsPage and broadcast with each
    /// PING_LIVE. InAttesa is null, never empty, when nobody is queued.
    /// </summary>
    public class Setting
    {
        public string IdLive { get; set; }
        public bool OneToOne { get; set; }
        public bool AcceptEnabled { get; set; }
        public bool AcceptOpened { get; set; }
        public bool CallToActionEnabled { get; set; }
        public bool CallToActionOpened { get; set; }
        public string CallToActionDicitura { get; set; }
        public string CallToActionUrl { get; set; }
        public bool PartecipaEnabled { get; set; }
        public bool PartecipaLive { get; set; }
        public bool PartecipaOpened { get; set; }
        public string PartecipaDicitura { get; set; }
        public bool RtmpConfigured { get; set; }
        public bool RtmpEnabled { get; set; }
        public bool RtmpOpened { get; set; }
        public string UserinCall { get; set; }
        public List<EnqueueUser> InAttesa { get; set; }
    }
}
