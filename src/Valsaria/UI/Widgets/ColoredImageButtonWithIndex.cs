/*
 * ColoredImageButton with a settable integer Index; the Color constructor sets ImageColor after
 * the parameterless base constructor runs.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
	public class ColoredImageButtonWithIndex : ColoredImageButton
	{
		public int Index { get; set; }

		public ColoredImageButtonWithIndex()
		{

		}

		public ColoredImageButtonWithIndex(Color imageColor)
		{
			ImageColor = imageColor;
		}
	}
}
