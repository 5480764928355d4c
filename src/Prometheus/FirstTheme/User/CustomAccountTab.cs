/*
 * Account tab that pairs a title and content layout, handled by the base Tab, with a TabSelected
 * value naming its kind.
 */
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.User
{
    public class CustomAccountTab : global::Prometheus.Core.Entities.Tab
    {
        public TabSelected TabKind { get; set; }

        public CustomAccountTab(string title, Layout tabContent, TabSelected tabKind) : base(title, tabContent)
        {
            this.TabKind = tabKind;
        }

    }
}
