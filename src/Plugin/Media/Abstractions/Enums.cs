namespace Plugin.Media.Abstractions
{
	/// <summary>
	/// Desired video quality
	/// </summary>
	public enum VideoQuality
	{
		/// <summary>
		/// Low video quality
		/// </summary>
		Low = 0,
		/// <summary>
		/// Medium video quality
		/// </summary>
		Medium = 1,
		/// <summary>
		/// High video quality
		/// </summary>
		High = 2
	}

	/// <summary>
	/// Desired size of the image. Takes effect only if PhotoSize = CustomPhotoSize
	/// </summary>
	public enum PhotoSize
	{
		/// <summary>
		/// 25% quality
		/// </summary>
		Small = 0,
		/// <summary>
		/// 50% quality
		/// </summary>
		Medium = 1,
		/// <summary>
		/// 75% quality
		/// </summary>
		Large = 2,
		/// <summary>
		/// 100% quality
		/// </summary>
		Full = 3,

		/// <summary>
		/// Specify image to have custom photo percentage size - needs CompressionQuality parameter in StoreMediaOptions
		/// </summary>
		Custom = 4,

		/// <summary>
		/// Specify image to resize according to MaxWidthHeigh parameter in StoreMediaOptions
		/// </summary>
		MaxWidthHeight = 5
	}

	/// <summary>
	/// Describes Multi Picker Bar styles
	/// </summary>
	public enum MultiPickerBarStyle
	{
		/// <summary>
		/// Default indicates the system's default bar style of translucent white.
		/// </summary>
		Default = 0,

		/// <summary>
		/// UIBarStyleBlack - Shows a black bar style.
		/// </summary>
		Black = 1,

		/// <summary>
		/// UIBarStyleBlackOpaque - Shows a black opaque bar style.
		/// </summary>
		BlackOpaque = 1,

		/// <summary>
		/// UIBarStyleBlackTranslucent - Shows a black translucent bar style.
		/// </summary>
		BlackTranslucent = 2,

	}

	/// <summary>
	/// Describes modal presentaions as it is wrongly reflected in PickerOptions
	/// </summary>
	public enum MediaPickerModalPresentationStyle
	{
		/// <summary>
		/// FullScreen is 0, so a field of this type that was never set reads as FullScreen.
		/// </summary>
		FullScreen = 0,
		/// <summary>
		/// Values are plain integers with no documentation of their own.
		/// </summary>
		OverFullScreen = 1,
	}

	/// <summary>
	/// Camera device type
	/// </summary>
	public enum CameraDevice
	{
		/// <summary>
		/// The rear camera.
		/// </summary>
		Rear = 0,

		/// <summary>
		/// The front camera.
		/// </summary>
		Front = 1,
	}
}
