/*
 * Settable background and text colours for an element's view.
 */
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Activity.Core
{
    public interface IElementView
    {
        Color BackgroundColor { get; set; }
        Color TextColor { get; set; }
    }
}
