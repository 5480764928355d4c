/*
 * A Forms button renderer that adds nothing to the base ButtonRenderer's behavior.
 */
using Android.Content;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Prometheus.Droid.UI.Widgets;

namespace Prometheus.Droid.UI.Widgets
{
    public class BorderedButtonRenderer : ButtonRenderer
    {
        public BorderedButtonRenderer()
        {

        }
    }
}
