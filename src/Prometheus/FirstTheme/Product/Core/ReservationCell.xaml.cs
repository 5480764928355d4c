/*
 * A reservation list cell whose code only loads its XAML.
 */
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class ReservationCell : ViewCell
	{
		public ReservationCell()
		{
			InitializeComponent();
		}
	}
}
