/*
 * Gives a FontLabel a custom typeface when its FontFamily is set, treating the value as a path
 * inside the app's assets. It runs only on element change, so a FontFamily set later is not
 * applied; null or empty keeps the default typeface.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Valsaria.UI.Widgets;
using Valsaria.Droid.Renderers;

[assembly: ExportRenderer(typeof(FontLabel), typeof(Valsaria.Droid.Renderers.FontLabelRenderer))]
namespace Valsaria.Droid.Renderers
{
    public class FontLabelRenderer : LabelRenderer
    {
        public FontLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (!string.IsNullOrEmpty(e.NewElement?.FontFamily))
            {
                var font = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.ApplicationContext.Assets, e.NewElement.FontFamily);
                Control.Typeface = font;
            }
        }
    }
}
