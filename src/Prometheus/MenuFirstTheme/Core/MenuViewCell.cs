using Prometheus.Core;
using Xamarin.Forms;

namespace Prometheus.MenuFirstTheme.Core
{
    /// <summary>
    /// Main menu entry in the menu colours; black on transparent until they are loaded.
    /// </summary>
    public class MenuViewCell : MenuCell
    {
        public MenuViewCell() : base(false, false,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuSfondoVoce : Color.Transparent,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuTestoVoce : Color.Black)
        {
        }
    }
}
