/*
 * Code-behind for a XAML cell derived from ViewCellSelectionStyleNone; its constructor only loads
 * the compiled layout and sets nothing else in code.
 */
using Prometheus.UI;
using Prometheus.UI.Widgets;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Prometheus.HomePage.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnloggedTesseraPuntiCell : Valsaria.UI.Widgets.ViewCellSelectionStyleNone
    { 
        public UnloggedTesseraPuntiCell()
        {
            InitializeComponent();
        }
    }
}
