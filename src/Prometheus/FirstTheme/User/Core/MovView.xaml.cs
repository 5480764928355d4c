/*
 * Displays one movement by binding its XAML layout to the given Movimento.
 */
using Xamarin.Forms;
using Prometheus.Core.Entities;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class MovView : ContentView
    {
        public MovView(Movimento mov)
        {
            InitializeComponent();

            BindingContext = mov;
        }
    }
}
