/*
 * Calendar view with no behavior beyond loading its XAML layout.
 */
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Core
{
    public partial class CustomCalendarLorvaraView : ContentView
    {
        public CustomCalendarLorvaraView()
        {
            InitializeComponent();
        }
    }
}
