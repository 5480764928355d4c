// Stand-in of Xamarin.Forms.Platform.Android (Xamarin.Forms' Android platform, not served here): the renderer base classes the head derives from; they draw nothing, the host's text screen draws the views.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self) =>
			new AColor((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
	}

	public static class ResourceManager
	{
		// The head has no drawables, so every name is unknown: null, as the binding answers for one.
		public static Drawable GetDrawable(Resources resource, string name) => null;
	}

	public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		protected VisualElementRenderer() : this(Forms.Context) { }

		public TElement Element { get; private set; }
		/// <summary>
		/// Only stored here; nothing in this stub builds child renderers from it, unlike
		/// Xamarin.Forms.
		/// </summary>
		protected bool AutoPackage { get; set; } = true;

		public void SetElement(TElement element)
		{
			var oldElement = Element;
			if (oldElement != null)
				oldElement.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null)
				element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		protected ViewRenderer() { }

		public TNativeView Control { get; private set; }

		protected virtual TNativeView CreateNativeControl() => default;

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			// Unlike Xamarin.Forms, where each renderer makes its own control in its
			// OnElementChanged, this base class makes it from CreateNativeControl when an element
			// is first set.
			if (Control == null && e.NewElement != null && CreateNativeControl() is TNativeView control)
				SetNativeControl(control);
		}

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control);
		}
	}

	public class ViewRenderer : ViewRenderer<View, AView>
	{
		protected ViewRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		protected ViewRenderer() { }
	}

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		public ButtonRenderer() { }

		protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);
	}

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		public LabelRenderer(Context context) : base(context) { }

		protected override TextView CreateNativeControl() => new TextView(Context);
	}

	public class ImageRenderer : ViewRenderer<Image, ImageView>
	{
		public ImageRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		public ImageRenderer() { }

		protected override ImageView CreateNativeControl() => new ImageView(Context);
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		public EntryRenderer(Context context) : base(context) { }

		protected override EditText CreateNativeControl() => new EditText(Context);
	}

	public class EditorRenderer : ViewRenderer<Editor, EditText>
	{
		public EditorRenderer(Context context) : base(context) { }

		protected override EditText CreateNativeControl() => new EditText(Context);
	}

	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		public PickerRenderer(Context context) : base(context) { }

		protected override EditText CreateNativeControl() => new EditText(Context);
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
	{
		public SearchBarRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		public SearchBarRenderer() { }

		protected override SearchView CreateNativeControl() => new SearchView(Context);
	}

	public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
	{
		public ProgressBarRenderer(Context context) : base(context) { }

		protected override global::Android.Widget.ProgressBar CreateNativeControl() => new global::Android.Widget.ProgressBar(Context);
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		public WebViewRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		public WebViewRenderer() { }

		protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
	}

	public class PageRenderer : VisualElementRenderer<Page>
	{
		public PageRenderer(Context context) : base(context) { }
	}
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
	{
		public TabbedPageRenderer(Context context) : base(context) { }

		[Obsolete("Use the constructor that takes a Context")]
		public TabbedPageRenderer() { }
	}
}
