/*
 * List cell for a gift card movement; its content and bindings come from its XAML.
 */
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class GiftCardCell : ViewCellSelectionStyleNone
    {
        public GiftCardCell()
        {
            InitializeComponent();
        }
    }
}
