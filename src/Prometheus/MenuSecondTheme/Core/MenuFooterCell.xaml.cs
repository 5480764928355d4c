/*
 * Builds a menu footer cell from its XAML layout, then colours its version label and background
 * from the current menu colours, falling back to white text on black when none are set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.MenuSecondTheme.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuFooterCell : Valsaria.UI.Widgets.ViewCellSelectionStyleNone
    {
        public MenuFooterCell()
        {
            // Must run first, because it creates VersionLabel and footerView, which the following
            // lines colour.
            InitializeComponent();

            VersionLabel.TextColor = global::Prometheus.Core.Configs.CurrentMenuColors != null ? global::Prometheus.Core.Configs.CurrentMenuColors.AppMenuHeaderTesto : Color.White;
            footerView.BackgroundColor = global::Prometheus.Core.Configs.CurrentMenuColors != null ? global::Prometheus.Core.Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black;
        }
    }
}
