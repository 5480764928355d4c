/*
 * The delegate shape for Android activity results: a request code, a Result code and an Intent.
 */
using Android.App;
using Android.Content;

namespace Valsaria.Droid.Events
{
	public delegate void ActivityResultEventHandler(int requestCode, Result resultCode, Intent data);
}
