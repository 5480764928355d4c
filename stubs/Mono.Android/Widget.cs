// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Widget, only the members the head calls.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        public sealed class BufferType : Java.Lang.Object
        {
            BufferType() { }
            public static BufferType Spannable { get; } = new BufferType();
        }

        public class EditorActionEventArgs : EventArgs { }

        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public string Hint { get; set; }
        public int CurrentTextColor { get; private set; }
        public int CurrentHintTextColor { get; private set; }
        public ColorStateList LinkTextColors { get; private set; }
        public float TextSize { get; private set; }
        public int MaxLines { get; private set; }
        public int MinWidth { get; private set; }
        public int MinHeight { get; private set; }
        public virtual int LineHeight { get; }
        public virtual MatchOptions AutoLinkMask { get; set; }
        public virtual Typeface Typeface { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public virtual ImeAction ImeOptions { get; set; }
        public string ImeActionLabel { get; private set; }
        public virtual InputTypes InputType { get; set; }
        /// <summary>
        /// Never raised in this stub, not even when Text is set, unlike Android, which raises it on
        /// every change to the text.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetLinkTextColor(Color color) => LinkTextColors = ColorStateList.ValueOf(color);
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
        /// <summary>
        /// Ignores the unit and stores the size as given, unlike Android, where TextSize reports
        /// pixels after converting from that unit.
        /// </summary>
        public virtual void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public virtual void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public virtual void SetMinWidth(int minPixels) => MinWidth = minPixels;
        public virtual void SetMinHeight(int minPixels) => MinHeight = minPixels;
        public void SetImeActionLabel(string label, ImeAction actionId) => ImeActionLabel = label;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetColorFilter(Color color) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public virtual ColorStateList ProgressTintList { get; set; }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string text;
        public Toast(Context context) { }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { text = text };
        /// <summary>
        /// Draws nothing in this stub: it passes the text to Phone.Show with a "toast: " prefix and
        /// ignores the duration.
        /// </summary>
        public virtual void Show() => Phone.Show("toast: " + text);
    }
}
