using Xamarin.Forms;

namespace Prometheus.Videocall
{
    /// <summary>
    /// Shows the stream with StreamUID; AgoraConsts.UnknownLocalStreamId is the local camera and
    /// AgoraConsts.UnknownRemoteStreamId the first remote stream.
    /// </summary>
    public class AgoraVideoView : View
    {
        public static readonly BindableProperty StreamUIDProperty = BindableProperty.Create(nameof(StreamUID), typeof(uint), typeof(AgoraVideoView), AgoraConsts.UnknownLocalStreamId);
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(VideoDisplayMode), typeof(AgoraVideoView), VideoDisplayMode.Fit);

        public uint StreamUID
        {
            get => (uint)GetValue(StreamUIDProperty);
            set => SetValue(StreamUIDProperty, value);
        }

        public VideoDisplayMode Mode
        {
            get => (VideoDisplayMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }
}
