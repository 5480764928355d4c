/*
 * A list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Product.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserReservationCell : ViewCell
    {
        public UserReservationCell()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
