/*
 * Shows one badge movement by making the given MovimentoBadge the binding context of its XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Entities;
using Valsaria.Utils;



namespace Prometheus.FirstTheme.User.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BadgeMovView : ContentView
    {
        public BadgeMovView(MovimentoBadge mov)
        {
            InitializeComponent();
            BindingContext = mov;
        }
    }
}
