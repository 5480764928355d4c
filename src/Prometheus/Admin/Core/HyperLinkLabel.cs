using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Prometheus.Admin.Core
{
	/// <summary>
	/// A label whose tap opens the first web address found in its text. Text without an address
	/// reacts to nothing.
	/// </summary>
	public class HyperLinkLabel : Label
	{
		static readonly Regex UrlRegex = new Regex(@"(https?://|www\.)\S+", RegexOptions.IgnoreCase);

		public static readonly BindableProperty HyperLinkColorProperty = BindableProperty.Create(nameof(HyperLinkColor), typeof(Color), typeof(HyperLinkLabel), Color.Blue);

		/// <summary>
		/// Colour of the addresses in the text; only the platform renderer applies it.
		/// </summary>
		public Color HyperLinkColor
		{
			get => (Color)GetValue(HyperLinkColorProperty);
			set => SetValue(HyperLinkColorProperty, value);
		}

		public HyperLinkLabel()
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) =>
			{
				var match = string.IsNullOrWhiteSpace(Text) ? null : UrlRegex.Match(Text);
				if (match == null || !match.Success)
					return;
				var url = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
				Device.OpenUri(new Uri(url));
			};
			GestureRecognizers.Add(tap);
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == TextProperty.PropertyName)
				TextDecorations = !string.IsNullOrWhiteSpace(Text) && UrlRegex.IsMatch(Text) ? TextDecorations.Underline : TextDecorations.None;
		}
	}
}
