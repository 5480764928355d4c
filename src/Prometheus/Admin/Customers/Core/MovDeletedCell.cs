/*
 * Row template for reversed movements; it only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Admin.Customers.Core
{
	public partial class MovDeletedCell : ViewCellSelectionStyleNone
	{
		public MovDeletedCell()
		{
			InitializeComponent();
		}

	}
}
