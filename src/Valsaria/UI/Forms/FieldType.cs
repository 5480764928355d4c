/*
 * Kinds of tagged form field, read from ITaggedField.Type. Text is 0.
 */
namespace Valsaria.UI.Forms
{
	public enum FieldType
	{
		Text,
		Date,
		File,
        MultiFile,
		Array,
		Other
	}
}
