/*
 * A chat media picker with camera, photo and video availability flags and four calls that select
 * or capture a photo or video. Photos take CameraMediaStorageOptions and videos take
 * VideoMediaStorageOptions, both from the Valsaria media namespace.
 */
using System;
using System.Threading.Tasks;
using Valsaria.Services.Media;
using Valsaria.Services.Media.Core;

namespace Prometheus.FirstTheme.Messages.ChatWD.Media
{
    /// <summary>
    /// Unlike the Valsaria picker, each call here returns its file as the Task result.
    /// </summary>
    public interface IMediaPicker
    {
        bool IsCameraAvailable { get; }
        bool IsPhotosSupported { get; }
        bool IsVideosSupported { get; }
        Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);
        Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
        Task<MediaFile> SelectVideoAsync(VideoMediaStorageOptions options);
        Task<MediaFile> TakeVideoAsync(VideoMediaStorageOptions options);

        /// <summary>
        /// These are delegate properties rather than events, so callers can read, replace or clear
        /// them directly.
        /// </summary>
        EventHandler<MediaPickerArgs> OnMediaSelected { get; set; }
        EventHandler<MediaPickerErrorArgs> OnError { get; set; }
    }
}
