/*
 * Pairs an element type with the dashboard colours. Colors re-reads Configs.DashboardColors on
 * every access and stores nothing itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core.Entities
{
    public class SummaryElement
    {
        public SummaryElementType ElementType { get; set; }

        public AppDashboardColors Colors
        {
            get
            {
                return Configs.DashboardColors;
            }
        }
    }
}
