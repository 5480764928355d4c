using Valsaria.UI.Widgets;

namespace Lorvara.Core.Cells
{
    /// <summary>
    /// Lorvara name of the framework cell without selection highlight.
    /// </summary>
    public class ViewCellWithSelectionStyle : ViewCellSelectionStyleNone
    {
        public ViewCellWithSelectionStyle() : base()
        {
        }
    }
}
