using Prometheus.Activity;
using Prometheus.Activity.Attendies;
using Prometheus.Activity.Buttons;
using Prometheus.Appeal.Search;
using Prometheus.Appeal.Search.Core;
using Prometheus.Core.Entities;
using Prometheus.Helpers;
using Prometheus.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core
{
    public enum AppealKind
    {
        /// <summary>
        /// Appeal is value 0, the value an AppealKind holds if never set.
        /// </summary>
        Appeal,
        AmicoPeloso
    }
}
