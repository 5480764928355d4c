/*
 * Caps the native Android text view of a Forms label at as many lines as fit in the height the
 * layout gives it. The first property change after the native control exists attaches one
 * layout-change handler, and every later layout pass recomputes the limit from the control's
 * current height.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Text;
using Android.Text.Util;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using NewLineText = System.Environment;

namespace Valsaria.Droid.Renderers {
    public class MultiLineLabelRenderer : LabelRenderer {
        /// <summary>
        /// Set once the layout-change handler is attached, so repeated property changes never add a
        /// second handler.
        /// </summary>
        private bool Instantiated = false;
        public MultiLineLabelRenderer(Context context) : base(context) {

        }

        protected override void OnElementChanged (ElementChangedEventArgs<Label> e) {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && !this.Instantiated) {
                this.Instantiated = true;
                Control.LayoutChange += (s, ev) => {
                    // so now, the Lable is laid out and its control got height.
                    this.SetTextViewHeight();
                };
            }
        }

        private void SetTextViewHeight() {
            int _line_height = this.Control.LineHeight;
            int _textview_height = this.Control.Height;
            if (_textview_height <= 0) {
                return;
            }
            // Integer division drops a partial line: a 130-pixel view with 40-pixel lines gets 3
            // lines.
            int _final_line_count = (int)(_textview_height / _line_height);
            this.Control.SetMaxLines(_final_line_count);
        }
    }
}
