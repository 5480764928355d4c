/*
 * Shows the user's credit balance with buttons for viewing movements and for transferring credit.
 * For the GARDARO whitelabel with app id 2399 the texts are fixed Italian strings and the amount
 * uses NumberFormat with false. Any other configuration uses localized texts and NumberFormat with
 * true. The movements button opens a MoovmentListPage for the stored enrolment.
 */
using System;
using Xamarin.Forms;
using Valsaria.Utils;
using Valsaria.UI.Widgets;
using Prometheus.Core.Entities;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.Resources;
using Prometheus.Core;
using Prometheus.Navigation;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using ZXing.Net.Mobile.Forms;
using ZXing;
using System.Net.Http;

using Prometheus.Resources;

namespace Prometheus.FirstTheme.User.Core
{
	public partial class IscrittoCreditoView : ContentView
	{
		IscrittoCorso _iscritto { get; set; }

		public IscrittoCreditoView(IscrittoCorso _currentUser)
		{
			InitializeComponent ();

			_iscritto = _currentUser;

			// Both the whitelabel and the app id must match; any other combination takes the
			// localized branch.
			if (Configs.Whitelabel == "GARDARO" && Configs.CurrentAppId == "2399")
			{
				CreditTitle.Text = "CREDITI";
				CreditVal.Text = "Valore: " + Prometheus.NumberFormat(_currentUser.valore_credito, false);
				VisMovButton.Text = "MOVIMENTI SMART CREDIT";
				TransferCreditButton.Text = "TRASFERISCI SMART CREDIT";
			}
			else
			{
				CreditTitle.Text = FirstTheme.Resources.Strings.Get("tuo_buono_spesa", null).ToUpper();
				CreditVal.Text = "Valore: " + Prometheus.NumberFormat(_currentUser.valore_credito, true);
				VisMovButton.Text = FirstTheme.Resources.Strings.Get("mov_buono_spesa_upper", null);
				TransferCreditButton.Text = FirstTheme.Resources.Strings.Get("trasf_buono_spesa_upper", null);
			}
			VisMovButton.MainColor = Configs.MainColors [0];

			TransferCreditButton.MainColor = Configs.MainColors [0];

			// Written as not-greater-than-zero, so a balance of 0.0, a negative balance or NaN
			// disables the transfer button.
			if (!(_currentUser.ActualCredit > 0.0))
			{
				TransferCreditButton.IsEnabled = false;
			}

			Separator.BackgroundColor = Configs.MainColors [0];
 
			VisMovButton.IsVisible = true;
			VisMovButton.IsEnabled = true;
		}

		/// <summary>
		/// Opens the movements list in "movimenti" mode, and does nothing if the view was built
		/// without an enrolment.
		/// </summary>
		void ShowMoovment (object sender, EventArgs e)
		{
			if (_iscritto != null)
			{
				var moovmentPage = new MoovmentListPage(_iscritto, "movimenti");
				ControllerPage.PushNewPage(moovmentPage);
			}
		}

		void TransferCredit (object sender, EventArgs e)
		{
		}
	}
}
