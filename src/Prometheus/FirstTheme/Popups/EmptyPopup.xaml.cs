/*
 * Puts a caller-supplied view inside a popup page, and its Dismiss handler raises OnDismiss with
 * null event args.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmptyPopup : ContentPage, IPopup
	{
		public EmptyPopup(View popUpContent)
		{
			InitializeComponent();
			PopupView.Content = popUpContent;
		}

		void Dismiss(object sender, System.EventArgs e)
		{

			OnDismiss?.Invoke(this, null);
		}

		public int Priority { get; set; }

		public bool isBlocking { get; set; }

		/// <summary>
		/// Returns the page's own Content, the whole page layout, and not the view that was passed
		/// in, which sits inside PopupView.
		/// </summary>
		View IPopup.Content => Content;

		public System.EventHandler OnDismiss { get; set; }

		public string UUID { get; set; }
		public bool SkipPopUpShowingRestrictions { get; set; }
	}
}
