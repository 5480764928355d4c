using Prometheus.Core;
using Prometheus.MenuFirstTheme.Core;
using Xamarin.Forms;

namespace Prometheus.MenuThirdTheme.Core
{
    /// <summary>
    /// Dynamic menu entry: plain text in the header colour on white.
    /// </summary>
    public class MenuViewCell : MenuCell
    {
        public MenuViewCell() : base(false, false,
            Color.White,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black)
        {
        }
    }
}
