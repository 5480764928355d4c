/*
 * Code-behind for a home cell derived from ViewCellSelectionStyleNone; once InitializeComponent
 * has created the XAML-named TitleLabel, the constructor sets its text from Strings.Get with the
 * tessera_punti key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prometheus.UI;
using Prometheus.UI.Widgets;

using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Resources;

namespace Prometheus.HomePage.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TesseraPuntiCell : Valsaria.UI.Widgets.ViewCellSelectionStyleNone
    {  
        public TesseraPuntiCell()
        {
            InitializeComponent();

            TitleLabel.Text = Strings.Get("tessera_punti", null); 
        }  
    }
}
