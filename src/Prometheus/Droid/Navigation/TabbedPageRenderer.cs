/*
 * Subclasses the AppCompat tabbed page renderer and adds nothing; the empty constructor only runs
 * the base constructor.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Prometheus.Droid.Navigation
{
	public class TabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {

        public TabbedPageRenderer()
        {
        }
    }
}
