/*
 * Builds a menu footer cell: the label takes its color from the current menu colors, the footer is
 * painted white, the image and label are hidden, and a shared configuration flag is set.
 */
using Prometheus.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.MenuThirdTheme.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuFooterCell : Valsaria.UI.Widgets.ViewCellSelectionStyleNone
    {
        public MenuFooterCell()
        {
            InitializeComponent();

            // Black is used when no menu colors are configured.
            wwwLabel.TextColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuHeaderSfondo : Color.Black;
            footerView.BackgroundColor = Color.White;

            Xamarin.Forms.MenuItem cellInfo = (Xamarin.Forms.MenuItem)this.BindingContext;

            image.IsVisible = false;
            wwwLabel.IsVisible = false;
            Configs.SecondoGiro = true;


        }
    }
}
