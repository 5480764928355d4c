/*
 * Widget shapes: Box, Circle or CircleIndicator, valued 0 to 2.
 */
namespace Valsaria.UI.Widgets
{
	public enum ShapeType
	{
		Box,
		Circle,
		CircleIndicator
	}
}
