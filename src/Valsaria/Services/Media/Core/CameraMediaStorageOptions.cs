

namespace Valsaria.Services.Media.Core
{
    /// <summary>
    /// Camera media storage options.
    /// </summary>
    public class CameraMediaStorageOptions : MediaStorageOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraMediaStorageOptions"/> class.
        /// </summary>
        public CameraMediaStorageOptions()
        {
            // Captured media is saved unless this is set to false; DefaultCamera keeps the enum
            // default unless set.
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
    }
}
