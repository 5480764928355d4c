using Prometheus.Core;
using Prometheus.MenuFirstTheme.Core;
using Xamarin.Forms;

namespace Prometheus.MenuThirdTheme.Core
{
    /// <summary>
    /// Dynamic entry of an expanded group, indented.
    /// </summary>
    public class MenuSubViewCell : MenuCell
    {
        public MenuSubViewCell() : base(true, false,
            Color.White,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black)
        {
        }
    }
}
