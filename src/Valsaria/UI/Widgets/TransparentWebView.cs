using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    /// <summary>
    /// Web view subclass with no added behaviour except the ScrollDismiss hook.
    /// </summary>
    public class TransparentWebView : WebView
    {

        //This is an event to emit in order to dismiss the keyboard
        public System.EventHandler ScrollDismiss { get; set; }


        public TransparentWebView()
		{
        }
	}
}
