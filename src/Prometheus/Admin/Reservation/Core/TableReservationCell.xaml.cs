/*
 * A Xamarin.Forms list cell whose views are declared in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Admin.Reservation.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TableReservationCell : ViewCell
    {
        public TableReservationCell()
        {
            // Builds the XAML-declared views; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
