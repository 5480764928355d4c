/*
 * Code-behind for a list cell whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Admin.Reservation.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewReservationCell : ViewCell
    {
        public NewReservationCell()
		{
            // Builds the cell's views from its XAML markup.
            InitializeComponent();
        }
    }
}
