// Stand-in of SignaturePad (Xamarin.Controls' signature pad for Android, not served here): the pad view the head hosts; nothing is drawn on it, so its image is a blank one.
using Android.Content;
using Android.Graphics;

namespace Xamarin.Controls
{
	public class SignaturePadView : Android.Views.ViewGroup
	{
		public SignaturePadView(Context context) : base(context) { }

		public float StrokeWidth { get; set; }
		public Color StrokeColor { get; set; }
		public string CaptionText { get; set; }
		public string ClearLabelText { get; set; }

		public Bitmap GetImage(bool shouldCrop = true) => Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
	}
}
