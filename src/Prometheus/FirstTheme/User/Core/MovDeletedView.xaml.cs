/*
 * Displays a cancelled movement by binding its XAML layout to the given Movimento.
 */
using Xamarin.Forms;

using Prometheus.Core.HttpResponses;
using Prometheus.Core.Entities;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class MovDeletedView : ContentView
    {
        public MovDeletedView(Movimento mov)
        {
            InitializeComponent();

            BindingContext = mov;
        }
    }
}
