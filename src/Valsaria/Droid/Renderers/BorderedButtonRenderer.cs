/*
 * Draws an Android background for a BorderedButton each time one of its properties changes. When
 * the button has an image and a measured size, the image drawable is recoloured to MainColor and
 * set as the background. Otherwise a rounded GradientDrawable, filled with BackgroundColor and
 * stroked in MainColor, is used. OnElementChanged only turns on padding clipping, so the
 * background first appears on the first property change after the element is attached.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;
using Color = Android.Graphics.Color;
using Image = Xamarin.Forms.Image;

[assembly: ExportRenderer(typeof(BorderedButton), typeof(Valsaria.Droid.Renderers.BorderedButtonRenderer))]
namespace Valsaria.Droid.Renderers
{
    public class BorderedButtonRenderer : ButtonRenderer
    {
        public Android.Content.Context _context { get; set; }
        public BorderedButtonRenderer(Android.Content.Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // Clips drawing of child views to the padding area.
            this.SetClipToPadding(true);
        }

        public BorderedButton XamarinButton { get; set; }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            try
            {

                // The sender is cast directly, so it must be a BorderedButton. Any other type
                // throws into the empty catch below and leaves the background unchanged.
                XamarinButton = (BorderedButton)sender;

                if (Control != null)
                {
                    if (XamarinButton != null)
                        if (XamarinButton.Image != null)
                        {
                            var ResourceImageName = XamarinButton.Image.File;
                            Drawable currentDrawable = ResourceManager.GetDrawable(this.Resources, ResourceImageName);
                            // LightingColorFilter multiplies each channel by black, which zeroes
                            // it, then adds MainColor. Every pixel therefore takes MainColor's RGB
                            // while keeping its own alpha, so a shaped icon keeps its outline in
                            // one flat colour.
                            ColorFilter cf = new LightingColorFilter(Color.Black, XamarinButton.MainColor.ToAndroid());
                            currentDrawable.SetColorFilter(cf);
                            var height = (int)XamarinButton.Height;
                            var width = (int)XamarinButton.Width;
                            // Before the first layout, Height and Width are not yet positive, so
                            // the image path is skipped and the gradient below is used until a
                            // later size change.
                            if (height > 0 && width > 0)
                            {
                                var myDrawable = new BitmapDrawable(this.Resources, Android.Graphics.Bitmap.
                                                      CreateScaledBitmap(((BitmapDrawable)currentDrawable).Bitmap, 10, 10, true));
                                Control.SetBackgroundDrawable(myDrawable);
                                Control.RequestLayout();
                                // Returning here keeps the gradient code from replacing the image
                                // background.
                                return;
                            }
                        }

                    // Runs on property changes where the image branch set no background, and
                    // sets the background that stays.
                    var gradientDrawable = new GradientDrawable();
                    gradientDrawable.SetColor(this.Element.BackgroundColor.ToAndroid());
                    //Corner radius
                    var radiusInPx = XamarinButton.CornerRadius * Resources.DisplayMetrics.Density;
                    gradientDrawable.SetCornerRadius(radiusInPx);
                    // BorderWidth is truncated before doubling, so 1.5 becomes 1 and the stroke is
                    // 2 px; a width below 1 gives a stroke width of 0.
                    gradientDrawable.SetStroke(2 * (int)XamarinButton.BorderWidth, XamarinButton.MainColor.ToAndroid());
                    //Assign BackgroundDrawable
                    Control.SetBackgroundDrawable(gradientDrawable);

                    Control.RequestLayout();
                }
            }
            catch
            {
            }

        }
    }
}
