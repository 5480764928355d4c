/*
 * Restyles the native button each time a property of its ColoredImageButton changes. When the
 * element has an image and a positive size, the image is tinted with ImageColor and set, shrunk to
 * a 10x10 bitmap, as the background; otherwise the background becomes a solid colour with rounded
 * corners. Any exception during restyling is swallowed.
 */
using Android.Content;
using System.ComponentModel;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Prometheus.Droid.UI.Widgets;

namespace Prometheus.Droid.UI.Widgets
{
    public class ColoredImageButtonRenderer : ButtonRenderer
    {
        public ColoredImageButton XamarinButton { get; set; }

        public ColoredImageButtonRenderer(Context context) : base(context) { }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            try
            {
                // The sender is the element whose property changed; any other element type makes
                // this cast throw into the empty catch.
                XamarinButton = (ColoredImageButton)sender;
                if (Control != null)
                {
                    if (XamarinButton != null && XamarinButton.Image != null)
                    {
                        // Load the image 
                        var file = XamarinButton.Image.File;
                        // The image's File name is looked up as a drawable resource.
                        var imgFromDrawable = ResourceManager.GetDrawable(this.Resources, file);

                        // Tint it
                        var filter =
                           new Android.Graphics.LightingColorFilter(
                                    Android.Graphics.Color.Black,
                                    XamarinButton.ImageColor.ToAndroid());

                        // This is slow, but not usually horrible:
                        imgFromDrawable.SetColorFilter(filter);

                        // Only set up if we have a width and height:
                        var height = (int)XamarinButton.Height;
                        // Until layout gives the element a size, the image branch is skipped and
                        // the gradient background is used.
                        var width = (int)XamarinButton.Width;

                        if (height > 0 && width > 0)
                        {
                            // Not the fastest operation, but should work fine:
                            Android.Graphics.Drawables.Drawable imageBG = new Android.Graphics.Drawables.BitmapDrawable(Resources,
                                                                Android.Graphics.Bitmap.CreateScaledBitmap(((Android.Graphics.Drawables.BitmapDrawable)imgFromDrawable).Bitmap,
                                                                10, 10, true));
                            // The cast assumes a BitmapDrawable; the 10x10 bitmap is stretched to
                            // fill the button.
                            Control.SetBackgroundDrawable(imageBG);
                            Control.RequestLayout();
                            // Returning here keeps the gradient below from overwriting the image
                            // background.
                            return;

                        }

                    }

                    var backgroundGradient = new Android.Graphics.Drawables.GradientDrawable();
                    backgroundGradient.SetColor(XamarinButton.BackgroundColor.ToAndroid());
                    // BorderRadius is in device-independent units; multiplying by density gives
                    // pixels, e.g. 5 at density 3.0 gives a 15-pixel radius.
                    float cornerRadius = XamarinButton.BorderRadius * Resources.DisplayMetrics.Density;
                    backgroundGradient.SetCornerRadius(cornerRadius);

                    Control.SetBackgroundDrawable(backgroundGradient);

                    Control.RequestLayout();
                }
            }
            catch {}
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
        }
    }
}
