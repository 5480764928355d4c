/*
 * A dashboard tile: a bordered frame with an icon glyph over a bold label. MainColor paints the
 * icon, the label and the border together. A tap gesture on the whole view runs TapAction.
 */
using System;
using Prometheus.UI.Widgets;
using Xamarin.Forms;

namespace Prometheus.Admin.Core
{
	/// <summary>
	/// One dashboard tile: the icon glyph above its label. A tap runs TapAction.
	/// </summary>
	public class AdminItem : ContentView
	{
		readonly PFontAwesomeLabel _icon;
		readonly Label _text;
		readonly Frame _frame;

		/// <summary>
		/// Can be replaced after construction. The tap handler reads it at tap time, and when it is
		/// null a tap does nothing.
		/// </summary>
		public Action TapAction { get; set; }

		/// <summary>
		/// The getter returns the icon colour. The setter keeps the icon, the label and the border
		/// the same colour.
		/// </summary>
		public Color MainColor
		{
			get { return _icon.TextColor; }
			set
			{
				_icon.TextColor = value;
				_text.TextColor = value;
				_frame.BorderColor = value;
			}
		}

		public AdminItem(string text, string faIcon, Action TapAction)
		{
			this.TapAction = TapAction;

			_icon = new PFontAwesomeLabel { Text = faIcon, FontSize = 40, HorizontalTextAlignment = TextAlignment.Center };
			_text = new Label { Text = text, FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
			_frame = new Frame
			{
				HasShadow = false,
				CornerRadius = 10,
				Padding = new Thickness(10, 20),
				BackgroundColor = Color.Transparent,
				Content = new StackLayout { Spacing = 10, VerticalOptions = LayoutOptions.Center, Children = { _icon, _text } }
			};
			Padding = 8;
			Content = _frame;

			var tap = new TapGestureRecognizer();
			// This refers to the property, not the constructor parameter of the same name, so a
			// later assignment takes effect.
			tap.Tapped += (sender, e) => this.TapAction?.Invoke();
			GestureRecognizers.Add(tap);
		}
	}
}
