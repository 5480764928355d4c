using System;

namespace Prometheus.Videocall
{
    /// <summary>
    /// The video engine, fetched through DependencyService. The pages start the session; the view
    /// models only switch devices and tracks and end it.
    /// </summary>
    public interface IAgoraService
    {
        event Action<uint> JoinChannelSuccess;
        event Action<uint> OnDisconnected;
        event Action<uint, int, int> OnNewStream;

        void StartSession(string sessionId, string agoraAppId, string token = null);
        void EndSession();
        void ToggleCamera();
        void SetSpeakerEnabled(bool enabled);
        void SetAudioMute(bool muted);
        void SetVideoMute(bool muted);
        void SetRemoteVideoShown(bool shown);
        void StartRTMP(bool start);
        void Partecipa(bool partecipa);
    }
}
