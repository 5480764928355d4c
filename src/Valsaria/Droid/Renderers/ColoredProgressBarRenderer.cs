/*
 * Applies a ColoredProgressBar's BarColor to the native progress bar as its progress tint. This
 * happens once on attach and again whenever the BarColor property changes. The instantiated flag
 * limits this wiring to the first element the renderer receives, so later element changes add no
 * second handler.
 */
using Android.Graphics;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.UI.Widgets;
using Valsaria.Droid.Renderers;

[assembly: ExportRenderer(typeof(ColoredProgressBar), typeof(ColoredProgressBarRenderer))]

namespace Valsaria.Droid.Renderers
{
    public class ColoredProgressBarRenderer : ProgressBarRenderer
    {
        private bool instantiated;
        public ColoredProgressBarRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && !instantiated)
            {
                e.NewElement.PropertyChanged += (sender, ev) =>
                {
                    // Matched by a literal name, so this string must stay equal to the bindable
                    // property's name.
                    if (ev.PropertyName == "BarColor")
                    {
                        SetColor(((ColoredProgressBar)e.NewElement).BarColor);
                    }
                };
                SetColor(((ColoredProgressBar)e.NewElement).BarColor);
                instantiated = true;
            }
        }

        private void SetColor(Xamarin.Forms.Color color)
        {
            // ProgressTintList tints only the progress indicator and leaves the track colour as it
            // was.
            Control.ProgressTintList = ColorStateList.ValueOf(color.ToAndroid());
        }
    }
}
