using System;
using System.Runtime.CompilerServices;
using Valsaria.Services.Media.Core;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

namespace Valsaria.Services.Media
{
	/// <summary>
	/// IMediaPicker Interface
	/// </summary>
	public interface IMediaPicker
	{
		/// <summary>
		/// Gets a value indicating whether the camera is available to capture images/video
		/// </summary>
		/// <value><c>true</c> if is camara available; otherwise, <c>false</c>.</value>
		bool IsCameraAvailable { get; }

		/// <summary>
		/// Gets a value indicating whether photo selection is supported
		/// </summary>
		/// <value><c>true</c> if is photos supported; otherwise, <c>false</c>.</value>
		bool IsPhotosSupported { get; }

		/// <summary>
		/// Gets a value indicating whether video capture or selection is supported
		/// </summary>
		/// <value><c>true</c> if is video supported; otherwise, <c>false</c>.</value>
		bool IsVideosSupported { get; } 

        /// <summary>
        /// Selects a photo from the users library
        /// </summary>
        /// <param name="options">Options.</param>
        /// <param name="filePickerHashCode">FilePicker hash-coge</param>
        void SelectPhotoAsync(CameraMediaStorageOptions options, int filePickerHashCode);

		/// <summary>
		/// Initializes image capture
		/// </summary>
		/// <param name="options">Options.</param>
        /// <param name="filePickerHashCode">FilePicker hash-coge</param>
		void TakePhotoAsync(CameraMediaStorageOptions options, int filePickerHashCode);

        /// <summary>
        /// Selects a video from the users library
        /// </summary>
        /// <param name="options">Options.</param>
        /// <param name="filePickerHashCode">FilePicker hash-coge</param>
        void SelectVideoAsync(VideoMediaStorageOptions options, int filePickerHashCode);

		/// <summary>
		/// Initializes the composition of a vide
		/// </summary>
		/// <param name="options">Options.</param>
		/// <param name="filePickerHashCode">FilePicker hash-coge</param>
		void TakeVideoAsync(VideoMediaStorageOptions options, int filePickerHashCode);

        /// <summary>
        /// Selects a file from the users library
        /// </summary>
        /// <param name="options">The options on Android</param>
        /// <param name="filePickerHashCode">FilePicker hash-code</param>
        void SelectFileAsync(FilePickerOptions options, int filePickerHashCode);

        /// <summary>
        /// The Async methods above return void, so results reach callers through this handler and
        /// OnError, not through a return value. Each call takes a filePickerHashCode that travels
        /// with the request. Being a settable delegate, assigning this replaces any earlier
        /// handler, so set it before starting a pick.
        /// </summary>
        EventHandler<MediaPickerArgs> OnMediaSelected { get; set; }
        /// <summary>
        /// Also a settable delegate. Assigning it replaces the previous error handler.
        /// </summary>
        EventHandler<MediaPickerErrorArgs> OnError { get; set; }
	}
}
