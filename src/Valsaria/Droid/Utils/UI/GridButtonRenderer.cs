/*
 * Strips the native button's minimum width, minimum height and padding so that its size follows
 * the Forms layout. The reset runs on every property change once the native control exists, and it
 * is reapplied after the base renderer has handled the change.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Valsaria.Droid.Utils.UI {
    public class GridButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer {
        public GridButtonRenderer(Context context) : base(context) {

        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);

            if (Control != null) {
                Control.SetMinWidth(0);
                Control.SetMinHeight(0);
                Control.SetPadding(0, 0, 0, 0);
            }

        }
    }
}
