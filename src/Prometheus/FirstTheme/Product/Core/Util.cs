/*
 * Extension and static shorthands that hand number formatting and alert display, unchanged, to the
 * matching static methods on the Prometheus application class, so theme code can call them without
 * the full qualification.
 */
using System.Threading.Tasks;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product.Core
{
    /// <summary>
    /// Shorthands for the app-wide helpers in Prometheus.AlertsAndLoading.cs.
    /// </summary>
    public static class Util
    {
        public static string NumberFormat(this object value, bool showValuta = true)
        {
            return global::Prometheus.Prometheus.NumberFormat(value, showValuta);
        }

        public static Task<bool> DisplayAlert(string title, string message, string accept, string cancel, AlertKind kind = AlertKind.Undefined)
        {
            return global::Prometheus.Prometheus.DisplayAlert(title, message, accept, cancel, kind);
        }
    }
}
