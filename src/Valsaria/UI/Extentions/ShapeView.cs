using Xamarin.Forms;

namespace Valsaria.UI.Extentions
{
	/// <summary>
	/// A shape drawn by the platform renderer, which hands this element to its native view.
	/// </summary>
	public class ShapeView : View
	{
	}
}
