using Prometheus.Core;
using Prometheus.MenuFirstTheme.Core;
using Xamarin.Forms;

namespace Prometheus.MenuThirdTheme.Core
{
    /// <summary>
    /// Entry marked IsButton: the header colours, as a filled band.
    /// </summary>
    public class MenuViewCellButton : MenuCell
    {
        public MenuViewCellButton() : base(false, true,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White)
        {
        }
    }
}
