/*
 * Shows an Editor with a transparent background and, when it uses a numeric keyboard, a
 * number-only input type.
 */
using System.ComponentModel;
using Android.Text;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.UI.Widgets;

[assembly: ExportRenderer(typeof(ExtendedEditor), typeof(ExtendedEditorRenderer))]

namespace Valsaria.Droid.Renderers
{
    public class ExtendedEditorRenderer : EditorRenderer
    {
        public ExtendedEditorRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            // While the native editor exists and holds focus, the base element change is skipped
            // so it does not reset the focused view. The background and input type below are still
            // applied.
            if (Control == null || !Control.HasFocus)
            {
                base.OnElementChanged(e);
            }

            Control.SetBackgroundResource(Android.Resource.Color.Transparent);

            if (e.NewElement != null && e.NewElement.Keyboard == Keyboard.Numeric)
            {
                // ClassNumber alone allows digits only, without sign or decimal flags.
                Control.InputType = InputTypes.ClassNumber;
            }
        }
    }
}
