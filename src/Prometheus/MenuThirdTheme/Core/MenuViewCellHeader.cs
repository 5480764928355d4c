using Prometheus.Core;
using Prometheus.MenuFirstTheme.Core;
using Xamarin.Forms;

namespace Prometheus.MenuThirdTheme.Core
{
    /// <summary>
    /// Fixed menu entry: bold text in the header colour on white.
    /// </summary>
    public class MenuViewCellHeader : MenuCell
    {
        public MenuViewCellHeader() : base(false, true,
            Color.White,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black)
        {
        }
    }
}
