/*
 * Hosts a ShapeView in a native Shape view. The first attach builds a Shape from the display
 * density, the Android context and the element. On a later element change the existing Shape is
 * pointed at the new element and invalidated so it redraws.
 */
using AImageView = Android.Widget.ImageView;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.UI.Extentions;
using Valsaria.UI.Widgets;
using Valsaria.Droid.Renderers;
using Valsaria.Droid.Widgets;
using Drawable = Android.Graphics.Drawables.Drawable;

[assembly: ExportRenderer(typeof(ShapeView), typeof(ShapeRenderer))]
namespace Valsaria.Droid.Renderers
{
    public class ShapeRenderer : ViewRenderer<ShapeView, Shape>
    {

        public ShapeRenderer(Android.Content.Context context) : base(context)
        {


        }

        protected override void OnElementChanged(ElementChangedEventArgs<ShapeView> e)
        {
            base.OnElementChanged(e);
            // This branch covers element replacement and detach; with Element null nothing is
            // updated and the old control is kept.
            if (e.OldElement != null || this.Element == null)
            {
                if (this.Control != null && this.Element != null)
                {
                    this.Control.ShapeView = this.Element;
                    this.Control.Invalidate();
                }
                return;
            }
            var native = new Shape(Resources.DisplayMetrics.Density, Context) { ShapeView = this.Element };
            this.SetNativeControl(native);
        }

    }
}
