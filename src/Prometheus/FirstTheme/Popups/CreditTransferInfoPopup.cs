/*
 * Shows transfer information from five constructor strings and reports the user's choice through
 * OnDismiss. Continuing passes a new EventArgs and going back passes null, so a listener can tell
 * the two apart by the second argument.
 */
#pragma warning disable CA2252 // This API requires opting into preview features

namespace Prometheus.FirstTheme.Popups;

using Xamarin.Forms;
using Valsaria.UI.Pages;
using Xamarin.Forms.Xaml;
using global::Prometheus.Core;
using Valsaria.UI.Widgets;

public partial class CreditTransferInfoPopup : ContentPage, IPopup {
	public int Priority { get; set; }
	public bool isBlocking { get; set; }
	public System.EventHandler OnDismiss { get; set; }
	public string UUID { get; set; }
	public bool SkipPopUpShowingRestrictions { get; set; }


	public CreditTransferInfoPopup (string title, string text1, string imageSrc, string text2, string info) {
		InitializeComponent ();

		Titolo.Text = title;
		Testo1.Text = text1;
		ImgView.Source = imageSrc;
		Testo2.Text = text2;
		Info.Text = info;

		// The back button takes the second configured main color, so Configs.MainColors must hold
		// at least two entries here.
		BackButton.MainColor = Configs.MainColors [1];
	}

	void ProseguiClicked (object sender, System.EventArgs e) => OnDismiss?.Invoke (this, new System.EventArgs ());
	void GoBackClicked (object sender, System.EventArgs e) => OnDismiss?.Invoke (this, null);
}
