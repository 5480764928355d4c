/*
 * A list cell for invitation items whose layout and bindings all come from its XAML.
 */
using Valsaria.Resources;
using Valsaria.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.Core.Entities;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class InvitoCell : ViewCell
    {

        public InvitoCell()
        {
            InitializeComponent();
        }
    }
}
