// Stand-in of package Xam.Plugin.SimpleAudioPlayer (not served here) for the headless host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Duration { get; }
        bool IsPlaying { get; }
        bool Loop { get; set; }
        bool Load(string fileName);
        void Play();
        void Stop();
    }

    // Headless: nothing is heard; the clip length comes from the asset file when the host has it, and playing lasts that long.
    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        public const double UnknownLength = 1.0;

        public static string AssetsRoot { get; set; } = AppContext.BaseDirectory;

        readonly List<string> _played = new List<string>();
        CancellationTokenSource _playing;
        string _file;

        public IReadOnlyList<string> Played { get { lock (_played) return _played.ToArray(); } }
        public double Duration { get; private set; }
        public bool IsPlaying => _playing != null;
        public bool Loop { get; set; }

        public bool Load(string fileName)
        {
            Stop();
            _file = fileName;
            var path = Path.Combine(AssetsRoot ?? "", fileName);
            // A missing file still loads in this stub, and so does one whose length can't be read;
            // either one gets UnknownLength, which is 1 second.
            Duration = (File.Exists(path) ? ReadLength(path) : 0) is double d && d > 0 ? d : UnknownLength;
            return true;
        }

        public void Play()
        {
            if (_file == null) return;
            Stop();
            lock (_played) _played.Add(_file);
            var cts = _playing = new CancellationTokenSource();
            // Without Loop, IsPlaying turns false after Duration seconds, unless a newer Play or a
            // Stop has already replaced cts; with Loop set it stays true until Stop.
            if (!Loop) Task.Delay(TimeSpan.FromSeconds(Duration), cts.Token).ContinueWith(t => { if (!t.IsCanceled) Interlocked.CompareExchange(ref _playing, null, cts); });
        }

        public void Stop()
        {
            Interlocked.Exchange(ref _playing, null)?.Cancel();
        }

        static double ReadLength(string path)
        {
            try
            {
                var b = File.ReadAllBytes(path);
                // Only RIFF files are read as WAV; every other file is scanned for MP3 frames, and
                // a file with none gives 0.
                if (b.Length > 44 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F') return WavLength(b);
                return Mp3Length(b);
            }
            catch (IOException) { return 0; }
        }

        static double WavLength(byte[] b)
        {
            int byteRate = 0;
            for (int i = 12; i + 8 <= b.Length;)
            {
                int size = BitConverter.ToInt32(b, i + 4);
                string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(b, i + 16);
                else if (id == "data") return byteRate > 0 ? (double)Math.Min(size, b.Length - i - 8) / byteRate : 0;
                i += 8 + size + (size & 1);
            }
            return 0;
        }

        static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        static double Mp3Length(byte[] b)
        {
            int start = 0;
            if (b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
                start = 10 + ((b[6] & 0x7f) << 21 | (b[7] & 0x7f) << 14 | (b[8] & 0x7f) << 7 | (b[9] & 0x7f));
            for (int i = start; i + 4 < b.Length; i++)
            {
                if (b[i] != 0xFF || (b[i + 1] & 0xE0) != 0xE0) continue;
                int version = (b[i + 1] >> 3) & 3, layer = (b[i + 1] >> 1) & 3, bitrateIndex = b[i + 2] >> 4, rateIndex = (b[i + 2] >> 2) & 3;
                if (version == 1 || layer != 1 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3) continue;
                bool mpeg1 = version == 3;
                int sampleRate = new[] { 44100, 48000, 32000 }[rateIndex] >> (mpeg1 ? 0 : version == 2 ? 1 : 2);
                int samplesPerFrame = mpeg1 ? 1152 : 576;
                int mono = (b[i + 3] >> 6) == 3 ? 1 : 0;
                int xing = i + 4 + (mpeg1 ? (mono == 1 ? 17 : 32) : (mono == 1 ? 9 : 17));
                if (xing + 12 <= b.Length && (Tag(b, xing, "Xing") || Tag(b, xing, "Info")) && (b[xing + 7] & 1) != 0)
                {
                    int frames = b[xing + 8] << 24 | b[xing + 9] << 16 | b[xing + 10] << 8 | b[xing + 11];
                    return (double)frames * samplesPerFrame / sampleRate;
                }
                int kbps = (mpeg1 ? Mpeg1Layer3Kbps : Mpeg2Layer3Kbps)[bitrateIndex];
                return (b.Length - i) * 8.0 / (kbps * 1000);
            }
            return 0;
        }

        static bool Tag(byte[] b, int at, string tag) =>
            b[at] == tag[0] && b[at + 1] == tag[1] && b[at + 2] == tag[2] && b[at + 3] == tag[3];
    }

    public static class CrossSimpleAudioPlayer
    {
        static readonly Lazy<ISimpleAudioPlayer> _current = new Lazy<ISimpleAudioPlayer>(() => new SimpleAudioPlayerImplementation());
        public static ISimpleAudioPlayer Current => _current.Value;
    }
}
