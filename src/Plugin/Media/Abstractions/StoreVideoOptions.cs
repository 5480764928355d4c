using System;

namespace Plugin.Media.Abstractions
{
    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        /// <summary>
        /// Unless the caller overrides them, video records at high quality for up to 10 minutes,
        /// and DesiredSize stays 0.
        /// </summary>
        public StoreVideoOptions()
        {
            Quality = VideoQuality.High;
            DesiredLength = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// Maximum recording duration.
        /// Default is 10 minutes.
        /// </summary>
        public TimeSpan DesiredLength { get; set; }

        /// <summary>
        /// Quality to record.
        /// </summary>
        public VideoQuality Quality { get; set; }

        /// <summary>
        /// Desired size of the video, in bytes.
        /// </summary>
        public long DesiredSize { get; set; }
    }
}
