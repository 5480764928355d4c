/*
 * A view with no drawing of its own that exposes two bindable properties: an icon source string,
 * null by default, and a foreground colour, default(Color) by default. Both bind two-way by
 * default and are stored through BindableProperty, so bindings and change notifications work on
 * them.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class IconView : View
	{
		public static readonly BindableProperty ForegroundProperty =
			BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), default(Color), BindingMode.TwoWay);

		public Color Foreground
		{
			get { return (Color)GetValue(ForegroundProperty); }
			set { SetValue(ForegroundProperty, value); }
		}

		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create(nameof(Source), typeof(string), typeof(IconView), null, BindingMode.TwoWay);

		public string Source
		{
			get { return (string)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public IconView()
		{
		}
	}
}
