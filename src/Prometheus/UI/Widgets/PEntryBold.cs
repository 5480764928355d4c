/*
 * ClearEntry subclass whose constructor sets no properties of its own.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class PEntryBold : Valsaria.UI.Widgets.ClearEntry
    {
        public PEntryBold()
        {
        }
    }
}
