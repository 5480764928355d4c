/*
 * Displays one card movement by binding its XAML layout to the given TesseraMovimento.
 */
using Xamarin.Forms;
using Prometheus.Core.Entities;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class TesseraMovView : ContentView
    {
        public TesseraMovView(TesseraMovimento mov)
        {
            InitializeComponent();

            BindingContext = mov;
        }
    }
}
