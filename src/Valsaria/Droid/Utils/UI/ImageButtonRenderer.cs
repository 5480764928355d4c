/*
 * Renders a Forms button with zero padding on Android. Padding is cleared once, right after the
 * base renderer handles an element change; the property-change override only delegates to the base
 * renderer and does not reapply it.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Xamarin.Forms.Button;

namespace Valsaria.Droid.Utils.UI {
    public class ImageButtonRenderer : ButtonRenderer {
        public ImageButtonRenderer(Context context) : base(context) {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e) {
            base.OnElementChanged(e);
            Control.SetPadding(0, 0, 0, 0);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);
        }
    }

}
