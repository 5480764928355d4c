/*
 * Displays an IconView's drawable resource in a native ImageView, recoloured to the element's
 * Foreground. The ImageView is created when the renderer gets its first element. The drawable is
 * rebuilt on every element change and whenever Source or Foreground changes. After each rebuild,
 * Forms is told the native size changed so the layout is measured again.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;
using Android.Runtime;

[assembly: ExportRenderer(typeof(IconView), typeof(IconViewRenderer))]
namespace Valsaria.Droid.Renderers
{
    public class IconViewRenderer : ViewRenderer<IconView, ImageView>
    {
        public IconViewRenderer(Context context) : base(context)
        {
            // With AutoPackage off, the base renderer creates no renderers for child elements; the
            // ImageView is the only content.
            AutoPackage = false;
        }

        private bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            // Makes Dispose run once, and the flag set next lets UpdateBitmap stop after teardown.
            if (_isDisposed) return;

            _isDisposed = true;

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<IconView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                SetNativeControl(new ImageView(Context));
            }
            UpdateBitmap(e.OldElement);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == IconView.SourceProperty.PropertyName)
            {
                UpdateBitmap();
            }

            if (e.PropertyName == IconView.ForegroundProperty.PropertyName)
            {
                UpdateBitmap();
            }
        }

        private void UpdateBitmap(IconView previous = null)
        {
            if (_isDisposed || string.IsNullOrWhiteSpace(Element.Source))
                return;

            // Mutate gives this drawable its own state, so the filter and alpha below don't affect
            // other users of the same resource.
            var image = ResourceManager.GetDrawable(Resources, Element.Source).Mutate();
            // With Foreground as both multiplier and addend, a black pixel becomes Foreground and
            // lighter pixels are pushed brighter, each channel clamped at 255. For example,
            // channel 128 with Foreground 100 gives 128*100/255+100, about 150.
            image.SetColorFilter(new LightingColorFilter(Element.Foreground.ToAndroid(), Element.Foreground.ToAndroid()));
            // Alpha is taken from Foreground, so 0 hides the icon and 255 draws it opaque.
            image.Alpha = Element.Foreground.ToAndroid().A;

            Control.SetImageDrawable(image);
            ((IVisualElementController)Element).NativeSizeChanged();
        }
    }
}
