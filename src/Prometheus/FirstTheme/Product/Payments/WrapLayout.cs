/*
 * Flows the visible children left to right at their requested size, wrapping when the next one
 * would pass the width. Arrange computes each position; measuring and layout both call it with
 * different callbacks, so the reported size matches the placement.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Payments
{
	/// <summary>
	/// Lays its children out left to right at their requested size, starting a new row when the
	/// next one does not fit the width.
	/// </summary>
	public class WrapLayout : Layout<View>
	{
		public double Spacing { get; set; } = 5;

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			double width = 0, height = 0;
			Arrange(widthConstraint, (child, x, y, size) =>
			{
				width = Math.Max(width, x + size.Width);
				height = Math.Max(height, y + size.Height);
			});
			return new SizeRequest(new Size(width, height));
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			Arrange(width, (child, cx, cy, size) => LayoutChildIntoBoundingRegion(child, new Rectangle(x + cx, y + cy, size.Width, size.Height)));
		}

		void Arrange(double width, Action<View, double, double, Size> place)
		{
			double cx = 0, cy = 0, rowHeight = 0;
			foreach (var child in Children)
			{
				if (!child.IsVisible)
					continue;
				var size = child.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
				// The cx > 0 test puts a child wider than the whole width alone on its row,
				// instead of adding an empty row first.
				if (cx > 0 && cx + size.Width > width)
				{
					cx = 0;
					// With Spacing 5, rows 20 then 30 high start the third row at y 60.
					cy += rowHeight + Spacing;
					rowHeight = 0;
				}
				place(child, cx, cy, size);
				cx += size.Width + Spacing;
				rowHeight = Math.Max(rowHeight, size.Height);
			}
		}
	}
}
