using Prometheus.Core;
using Prometheus.MenuFirstTheme.Core;
using Xamarin.Forms;

namespace Prometheus.MenuThirdTheme.Core
{
    /// <summary>
    /// Fixed entry of an expanded group, indented and bold.
    /// </summary>
    public class MenuSubViewCellHeader : MenuCell
    {
        public MenuSubViewCellHeader() : base(true, true,
            Color.White,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black)
        {
        }
    }
}
