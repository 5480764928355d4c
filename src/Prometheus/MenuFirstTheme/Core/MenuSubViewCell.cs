using Prometheus.Core;
using Xamarin.Forms;

namespace Prometheus.MenuFirstTheme.Core
{
    /// <summary>
    /// Entry of an expanded group, indented under its header.
    /// </summary>
    public class MenuSubViewCell : MenuCell
    {
        public MenuSubViewCell() : base(true, false,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuSfondoVoce : Color.Transparent,
            Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuTestoVoce : Color.Black)
        {
        }
    }
}
