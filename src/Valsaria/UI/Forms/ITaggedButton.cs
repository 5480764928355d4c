/*
 * A button with a settable string Tag, like the tagged fields.
 */
namespace Valsaria.UI.Forms
{
	public interface ITaggedButton
	{
		string Tag { get; set; }
	}
}
