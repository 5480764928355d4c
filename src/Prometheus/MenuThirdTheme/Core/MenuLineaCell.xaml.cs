/*
 * Builds a menu cell whose Linea element gets the current menu header background color, or black
 * when no menu colors are set.
 */
using Prometheus.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.MenuThirdTheme.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuLineaCell : Valsaria.UI.Widgets.ViewCellSelectionStyleNone
    {
        public MenuLineaCell()
        {
            InitializeComponent();
            Linea.BackgroundColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black;
        }
    }
}
