/*
 * Defines two appeal kinds; Appeal, declared first with value zero, is the default value.
 */
using Prometheus.Activity;
using Prometheus.Appeal.Search;
using Prometheus.Appeal.Search.Core;
using Prometheus.Core.Entities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Prometheus.Core
{
    public enum AppealKind
    {
        Appeal,
        AmicoPeloso
    }
}
