/*
 * Tints a ColouredImage's native ImageView with a single colour. The colour is read from the
 * element's imageColor when the element is attached, and defaults to black otherwise. It is
 * reapplied after every property change, so a reloaded image gets the same filter.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;

[assembly: ExportRenderer(typeof(ColouredImage), typeof(ColouredImageRenderer))]

namespace Valsaria.Droid.Renderers
{
    class ColouredImageRenderer : ImageRenderer
    {
        public Color ImageColor { get; set; }

        public ColouredImageRenderer(Android.Content.Context context) : base(context)
        {
            this.ImageColor = Color.Black;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is ColouredImage)
            {
                // Read only on attach; property changes reapply this stored value rather than
                // reading the element again.
                ImageColor = ((ColouredImage)e.NewElement).imageColor;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
            {
                Control.SetColorFilter(ImageColor.ToAndroid());
            }
        }
    }
}
