// Stand-in of FFImageLoading's Android platform (not served here): only the members the head calls; it caches nothing, so there is nothing to clear.
namespace FFImageLoading
{
	public class ImageService
	{
		ImageService() { }

		public static ImageService Instance { get; } = new ImageService();

		public void InvalidateMemoryCache() { }
	}
}

namespace FFImageLoading.Forms.Platform
{
	// The head only imports this namespace.
	public class CachedImageRenderer
	{
		public static void Init(bool? enableFastRenderer) { }
	}
}
