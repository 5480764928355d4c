/*
 * Supplies the calendar screen to the theme system: GetThemedPage ignores its arguments and
 * returns a new first-theme calendar page on each call.
 */
using Xamarin.Forms;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

namespace Prometheus
{
    public class CalendarPage : IThemedPage
    {
        public Page GetThemedPage(params object[] args)
        {
            return new global::Prometheus.FirstTheme.Product.CalendarPage();
        }
    }
    
 
        
}
