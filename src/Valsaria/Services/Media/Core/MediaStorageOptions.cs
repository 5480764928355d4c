using System.IO;

namespace Valsaria.Services.Media.Core
{
    /// <summary>
    /// Media storage options for selecting or taking pictures or video.
    /// </summary>
    public class MediaStorageOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaStorageOptions"/> class.
        /// </summary>
        protected MediaStorageOptions()
        {
        }

        /// <summary>
        /// Desired Directory to save photo/video to.
        /// </summary>
        /// <value>The directory.</value>
        public string Directory { get; set; }

        /// <summary>
        /// Desired Name of the photo/video to create.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Optional maximum dimension, in pixels, of the picture.
        /// </summary>
        public int? MaxPixelDimension { get; set; }

        /// <summary>
        /// Optional quality of the picture, where:<br />
        /// 100 is maximum quality<br />
        /// 0 is worst quality<br />
        /// </summary>
        public int? PercentQuality { get; set; }
    }
}
