/*
 * A list row cell whose content comes entirely from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Admin.Reservation.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloccoCell : ViewCell
    {
        public BloccoCell()
        {
            // Builds the XAML-declared content, so named elements are null until this call.
            InitializeComponent();
        }
    }
}
