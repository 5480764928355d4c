/*
 * A list cell laid out in XAML. On Android it hides the image and sets the grid's last column
 * width to zero, so that column takes no space.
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
    public partial class PremioCell : ViewCell
    {

        public PremioCell()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "Android")
            {
                image.IsVisible = false;
                grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 1].Width = 0;
            }
        }
    }
}
