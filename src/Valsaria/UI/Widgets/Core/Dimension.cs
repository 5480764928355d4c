/*
 * Selects width or height. Width is 0 and Height is 1.
 */
namespace Valsaria.UI.Widgets.Core
{
    public enum Dimension
    {
        Width,
        Height
    }
}
