/*
 * Shows one user entry by making the passed User the binding context of its XAML layout.
 */
using Xamarin.Forms;
using Prometheus.Core.Entities;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class AmicoView : ContentView
    {
        public AmicoView(global::Prometheus.Core.Entities.User amico)
        {
            InitializeComponent();

            BindingContext = amico;
        }
    }
}
