using System;


namespace Valsaria.Services.Media.Core
{
    /// <summary>
    /// Video recording media storage opions.
    /// </summary>
    public class VideoMediaStorageOptions : MediaStorageOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoMediaStorageOptions"/> class.
        /// </summary>
        public VideoMediaStorageOptions()
        {
            // Derives from MediaStorageOptions, not CameraMediaStorageOptions, so the camera and
            // save-on-capture members are repeated here. Defaults are high quality, a 10-minute
            // limit, and saving on capture.
            Quality = VideoQuality.High;
            DesiredLength = TimeSpan.FromMinutes(10);
            SaveMediaOnCapture = true;
        }

        /// <summary>
        /// The default camera to use (Rear or Front)
        /// </summary>
        public CameraDevice DefaultCamera { get; set; }

        /// <summary>
        /// Determines whether the media is saved on capture.
        /// </summary>
        public bool SaveMediaOnCapture { get; set; }

        /// <summary>
        /// Maximum recording duration.<br />
        /// Default is 10 minutes.
        /// </summary>
        public TimeSpan DesiredLength { get; set; }

        /// <summary>
        /// Quality to record.
        /// </summary>
        public VideoQuality Quality { get; set; }
    }
}
