/*
 * Row template for movements that are neither reversed nor CARICO or SCARICO; it offers no action
 * and only loads its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

using Prometheus.Core.Entities;

using Prometheus.Core;
using Prometheus.Core.Utils;

using Prometheus.Admin.Customers.Core.Widgets;

namespace Prometheus.Admin.Customers.Core
{
    public partial class MovNormalCellNoAction : ViewCellSelectionStyleNone
    {

        public MovNormalCellNoAction()
        {
            InitializeComponent();
        }

    }
}
