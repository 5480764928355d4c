using System;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    public enum VideoStatus
    {
        /// <summary>
        /// NotReady is value 0, the default for a VideoStatus that was never set.
        /// </summary>
        NotReady,
        Playing,
        Paused
    }

    /// <summary>
    /// VideoPlayer Interface to implement in concrete native mobile platform (Android, iOS, WindowsPhone)
    /// </summary>
    public interface IVideoPlayerController
    {

        /// <summary>
        /// Gets or sets the status of the video.
        /// </summary>
        /// <value>The status.</value>
        VideoStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        TimeSpan Duration { get; set; }

    }

}
