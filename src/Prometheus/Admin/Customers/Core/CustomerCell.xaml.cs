/*
 * Builds a customer list cell from its XAML layout and, on Android, hides the image and collapses
 * the grid's last column to zero width.
 */
using Prometheus;
using Prometheus.Core;
using Xamarin.Forms;
using Valsaria.UI;
using Prometheus.Resources;
using Prometheus.Core.Entities;
using Valsaria.UI.Widgets;

namespace Prometheus.Admin.Customers.Core
{
	public partial class CustomerCell : ViewCell
	{
		public CustomerCell()
		{
			InitializeComponent();


			if (Xamarin.Forms.Device.RuntimePlatform == "Android")
			{
				image.IsVisible = false;
				grid.ColumnDefinitions[grid.ColumnDefinitions.Count - 1].Width = 0;
			}
		}
	}
}
