// Stand-in of the Xamarin.AndroidX.AppCompat binding (not served here): the activity base the head derives from, and the widget namespace it imports.
namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : Android.Views.ViewGroup { public Toolbar(Android.Content.Context context) : base(context) { } }
}
