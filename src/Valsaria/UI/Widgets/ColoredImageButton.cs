/*
 * ObjectButton with an image tint that raises change notifications; MainColor applies one color to
 * border and image over a transparent background.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
	public class ColoredImageButton : ObjectButton
	{
		public Color ImageColor
		{
			get => _imageColor;
			set
			{
				_imageColor = value;
				// ImageColor is a plain property rather than a BindableProperty, so the change
				// notification is raised here by hand.
				OnPropertyChanged(nameof(ImageColor));
			}
		}
		Color _imageColor { get; set; } = Color.White;

		Color _mainColor;

		/// <summary>
		/// Overwrites BackgroundColor, BorderColor and ImageColor, so set MainColor before any of
		/// those that should differ.
		/// </summary>
		public Color MainColor
		{
			get => _mainColor;
			set
			{
				_mainColor = value;
				BackgroundColor = Color.Transparent;
				BorderColor = value;
				ImageColor = value;
			}
		}

		public ColoredImageButton()
		{
		}

		public ColoredImageButton(Color imageColor) : this()
		{
			ImageColor = imageColor;
		}
	}
}
