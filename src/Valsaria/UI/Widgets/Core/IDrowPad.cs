/*
 * Returns the pad's image as a byte array.
 */
namespace Valsaria.UI.Widgets.Core
{
    public interface IDrowPad
    {
        byte[] GetImageByteArray();
    }
}
