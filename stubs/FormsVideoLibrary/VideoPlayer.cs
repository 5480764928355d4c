// Stand-in of the FormsVideoLibrary player (its platform renderers are not here) for the headless host.
using System;
using System.Diagnostics;
using System.IO;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    [TypeConverter(typeof(VideoSourceConverter))]
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri) => new UriVideoSource { Uri = uri };
    }

    public class UriVideoSource : VideoSource
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(UriVideoSource));

        public string Uri { get => (string)GetValue(UriProperty); set => SetValue(UriProperty, value); }
    }

    public class VideoSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            string.IsNullOrWhiteSpace(value) ? null : VideoSource.FromUri(value);
    }

    // Headless: nothing is decoded or shown; playback runs on the clock for the clip's Duration
    // (read from a local MP4 file, else UnknownDuration), then stops at the end as Paused.
    public class VideoPlayer : View, IVideoPlayerController
    {
        /// <summary>
        /// Used for any source whose length can't be read from a local MP4 file, such as a web URI.
        /// A real player takes the length from the loaded media instead.
        /// </summary>
        public static TimeSpan UnknownDuration { get; set; } = TimeSpan.FromSeconds(5);

        public static readonly BindableProperty AreTransportControlsEnabledProperty =
            BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(VideoPlayer), true);
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null, propertyChanged: OnSourceChanged);
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        static readonly BindablePropertyKey StatusPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Status), typeof(VideoStatus), typeof(VideoPlayer), VideoStatus.NotReady);
        public static readonly BindableProperty StatusProperty = StatusPropertyKey.BindableProperty;

        static readonly BindablePropertyKey DurationPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Duration), typeof(TimeSpan), typeof(VideoPlayer), TimeSpan.Zero);
        public static readonly BindableProperty DurationProperty = DurationPropertyKey.BindableProperty;

        static readonly BindablePropertyKey TimeToEndPropertyKey =
            BindableProperty.CreateReadOnly(nameof(TimeToEnd), typeof(TimeSpan), typeof(VideoPlayer), TimeSpan.Zero);
        public static readonly BindableProperty TimeToEndProperty = TimeToEndPropertyKey.BindableProperty;

        Stopwatch _clock;
        TimeSpan _startPosition;

        /// <summary>
        /// Stored only: no controls are shown in this stub, whereas the library's renderers show
        /// the platform's own transport controls when this is true.
        /// </summary>
        public bool AreTransportControlsEnabled { get => (bool)GetValue(AreTransportControlsEnabledProperty); set => SetValue(AreTransportControlsEnabledProperty, value); }
        public VideoSource Source { get => (VideoSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public VideoStatus Status => (VideoStatus)GetValue(StatusProperty);
        public TimeSpan Duration => (TimeSpan)GetValue(DurationProperty);
        public TimeSpan TimeToEnd => (TimeSpan)GetValue(TimeToEndProperty);
        /// <summary>
        /// Derived and read-only in this stub, so nothing can seek. In FormsVideoLibrary, Position
        /// is a bindable property that the renderer keeps updated and that seeks when set.
        /// </summary>
        public TimeSpan Position => Duration - TimeToEnd;

        VideoStatus IVideoPlayerController.Status { get => Status; set => SetValue(StatusPropertyKey, value); }
        TimeSpan IVideoPlayerController.Duration { get => Duration; set => SetValue(DurationPropertyKey, value); }

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var player = (VideoPlayer)bindable;
            player._clock = null;
            var uri = (newValue as UriVideoSource)?.Uri;
            var length = uri == null ? TimeSpan.Zero : ReadMp4Duration(uri) ?? UnknownDuration;
            player.SetValue(DurationPropertyKey, length);
            player.SetValue(TimeToEndPropertyKey, length);
            player.SetValue(StatusPropertyKey, uri == null ? VideoStatus.NotReady : VideoStatus.Paused);
            if (uri != null && player.AutoPlay) player.Play();
        }

        public void Play()
        {
            if (Source == null || _clock != null) return;
            var clock = _clock = Stopwatch.StartNew();
            _startPosition = TimeToEnd <= TimeSpan.Zero ? TimeSpan.Zero : Position;
            if (TimeToEnd <= TimeSpan.Zero) SetValue(TimeToEndPropertyKey, Duration);
            SetValue(StatusPropertyKey, VideoStatus.Playing);
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                if (_clock != clock) return false;
                var position = _startPosition + clock.Elapsed;
                bool ended = position >= Duration;
                SetValue(TimeToEndPropertyKey, ended ? TimeSpan.Zero : Duration - position);
                if (!ended) return true;
                _clock = null;
                SetValue(StatusPropertyKey, VideoStatus.Paused);
                return false;
            });
        }

        static TimeSpan? ReadMp4Duration(string uri)
        {
            var path = System.Uri.TryCreate(uri, UriKind.Absolute, out var u) ? (u.IsFile ? u.LocalPath : null) : uri;
            if (path == null || !File.Exists(path)) return null;
            using (var f = File.OpenRead(path))
                return FindMvhd(new BinaryReader(f), f.Length);
        }

        // Walks the MP4 boxes down moov/mvhd: duration / timescale.
        static TimeSpan? FindMvhd(BinaryReader r, long end)
        {
            var s = r.BaseStream;
            while (s.Position + 8 <= end)
            {
                long start = s.Position;
                long size = BE(r.ReadBytes(4));
                var type = System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));
                if (size == 1) size = BE(r.ReadBytes(8));
                else if (size == 0) size = end - start;
                if (size < 8) return null;
                if (type == "moov") return FindMvhd(r, start + size);
                if (type == "mvhd")
                {
                    int version = r.ReadByte();
                    r.ReadBytes(3 + (version == 1 ? 16 : 8));
                    long timescale = BE(r.ReadBytes(4));
                    long duration = BE(r.ReadBytes(version == 1 ? 8 : 4));
                    return timescale > 0 ? TimeSpan.FromSeconds((double)duration / timescale) : (TimeSpan?)null;
                }
                s.Position = start + size;
            }
            return null;
        }

        static long BE(byte[] b)
        {
            long v = 0;
            foreach (var x in b) v = v << 8 | x;
            return v;
        }
    }
}
