/*
 * Extends the Android entry renderer for EntryExt with a configurable keyboard action key and an
 * optional transparent background. When the element attaches, and again when ReturnKeyType
 * changes, the return key type is mapped to an ImeAction and labelled with its enum name. An
 * EditorAction handler is then installed that raises the element's Completed through
 * InvokeCompleted. The single handler field lets each re-install remove the previous handler, so
 * one key press completes the entry once.
 */
using System.ComponentModel;
using Android.Views;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Valsaria.Droid.Renderers;
using Valsaria.Droid.Utils;
using Valsaria.UI.Widgets;
[assembly: ExportRenderer(typeof(Valsaria.UI.Widgets.EntryExt), typeof(Valsaria.Droid.Renderers.EntryExtRenderer_Droid))]

namespace Valsaria.Droid.Renderers
{
    public class EntryExtRenderer_Droid : EntryRenderer
    {
        /// <summary>
        /// Holds the handler currently attached to Control.EditorAction; removal only works with
        /// this same delegate instance.
        /// </summary>
        private System.EventHandler<Android.Widget.TextView.EditorActionEventArgs> _editorActionHandler;
        public EntryExtRenderer_Droid(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null && e.NewElement != null)
            {
                var entryExt = e.NewElement as EntryExt;
                // Plain Entry elements keep the stock renderer behaviour.
                if (entryExt == null)
                    return;
                // GetValueFromDescription throws NotSupportedException when no ImeAction matches,
                // so an unmappable ReturnKeyType fails here.
                Control.ImeOptions = entryExt.ReturnKeyType.GetValueFromDescription();
                // The key label is the ReturnKeyType member name as text, shown with the
                // ImeOptions action just set.
                Control.SetImeActionLabel(entryExt.ReturnKeyType.ToString(), Control.ImeOptions);
                // Removing the old handler first keeps a single subscription; otherwise a
                // re-attach would invoke Completed twice per key press.
                if (_editorActionHandler != null)
                    Control.EditorAction -= _editorActionHandler;
                _editorActionHandler = (s, ev) =>
                {
                    entryExt.InvokeCompleted();
                };
                Control.EditorAction += _editorActionHandler;
                // Only turns the background transparent; false leaves whatever background is
                // already set.
                if (entryExt.ClearBackGround)
                {
                    Control.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // The property names are EntryExt's constants, the ones its bindable properties are
            // registered with.
            if (e.PropertyName == EntryExt.ReturnKeyPropertyName)
            {
                var entryExt = sender as EntryExt;
                if (entryExt == null)
                    return;

                Control.ImeOptions = entryExt.ReturnKeyType.GetValueFromDescription();
                Control.SetImeActionLabel(entryExt.ReturnKeyType.ToString(), Control.ImeOptions);
                if (_editorActionHandler != null)
                    Control.EditorAction -= _editorActionHandler;
                // The new handler captures this sender, so Completed goes to the element that
                // raised the change.
                _editorActionHandler = (s, ev) =>
                {
                    entryExt.InvokeCompleted();
                };
                Control.EditorAction += _editorActionHandler;
            }
            if (e.PropertyName == EntryExt.ClearBackGroundPropertyName)
            {
                var entryExt = sender as EntryExt;
                if (entryExt == null)
                    return;
                // Setting ClearBackGround back to false does not restore the earlier background.
                if (entryExt.ClearBackGround)
                {
                    Control.SetBackgroundResource(Android.Resource.Color.Transparent);
                }
            }
        }
    }
}
