/*
 * List cell for a card movement, built entirely from its XAML layout.
 */
using Prometheus.Core.Entities;

using Xamarin.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class TesseraMovNormal : ViewCellSelectionStyleNone
    {
        public TesseraMovNormal()
        {
            InitializeComponent();
        }
    }
}
