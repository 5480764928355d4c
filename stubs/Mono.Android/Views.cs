// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Views and Android.Views.InputMethods, only the members the head calls.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Gone = 8 }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(View v, bool hasFocus) { V = v; HasFocus = hasFocus; }
            public View V { get; }
            public bool HasFocus { get; }
        }

        public class LayoutChangeEventArgs : EventArgs { }

        public View(Context context) { Context = context; }
        public Context Context { get; }
        public virtual Resources Resources => Context?.Resources;
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// Never set in this stub, so it is always 0, unlike Android, where it is the height from
        /// the last layout.
        /// </summary>
        public int Height { get; }
        public virtual bool HasFocus { get; }
        public virtual bool Focusable { get; set; }
        public virtual bool Clickable { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual Drawable Background { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        /// <summary>
        /// Never raised in this stub, since no layout ever runs.
        /// </summary>
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// Does nothing in this stub, and DispatchDraw is never called, so nothing is ever drawn.
        /// </summary>
        public void Invalidate() { }
        public virtual void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetBackgroundDrawable(Drawable background) => Background = background;
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) { }
        public virtual void RequestLayout() { }
        protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }
        protected virtual void DispatchDraw(Canvas canvas) { }
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source?.Width ?? 0, source?.Height ?? 0) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }

        public ViewGroup(Context context) : base(context) { }
        public bool ClipToPadding { get; private set; } = true;
        /// <summary>
        /// Only sets the child's Parent in this stub, unlike Android, which also adds the child to
        /// the group's own list of children.
        /// </summary>
        public virtual void AddView(View child) => child.Parent = this;
        public virtual void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
    }

    public sealed class MotionEvent : Java.Lang.Object { }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, ForceNotFullscreen = 0x800 }

    public class Window : Java.Lang.Object
    {
        public Window(Context context) { }
        public WindowManagerFlags Flags { get; private set; }
        public virtual void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public virtual void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize) { outSize.X = Phone.WidthPixels; outSize.Y = Phone.HeightPixels; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }
}
