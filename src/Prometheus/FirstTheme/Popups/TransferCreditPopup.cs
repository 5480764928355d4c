/*
 * Lets the current user move credit to another customer or, when no customer is given, turn credit
 * into a coupon. The amount entry is reformatted on every edit to keep a trailing currency symbol.
 * Continuing checks the amount, asks for confirmation and posts a transfer_credit request. A
 * successful response hands the gift code, amount and note to ParentTab and dismisses with
 * non-null EventArgs. Going back dismisses with null.
 */
#pragma warning disable CA2252 // This API requires opting into preview features

namespace Prometheus.FirstTheme.Popups;

using Xamarin.Forms;
using Valsaria.UI.Pages;
using Xamarin.Forms.Xaml;
using global::Prometheus.Core;
using global::Prometheus.Core.Entities;
using Valsaria.UI.Widgets;
using global::Prometheus.Admin.Customers;
using global::Prometheus.FirstTheme.User.Core;
using global::Prometheus.FirstTheme.Resources;
using System;
using System.Collections.Generic;

public partial class TransferCreditPopup : ContentPage, IPopup {
	public int Priority { get; set; }
	public bool isBlocking { get; set; }
	public System.EventHandler OnDismiss { get; set; }
	public string UUID { get; set; }
	public MoovmentTabWrapper ParentTab { get; set; }

	/// <summary>
	/// Strips the currency suffix, turns commas into dots and parses with the invariant culture.
	/// For example, "12,50 €" becomes "12.50", which gives 12.5. Empty or unparsable text yields 0.
	/// </summary>
	private double ImportVariazione {
		get {
			try {
				string val = ImportoEntry.Text.Replace (" " + Configs.Valuta, "").Replace (",", ".").Trim ();
				return double.Parse (val, System.Globalization.CultureInfo.InvariantCulture);
			} catch {
				return 0;
			}
		}
	}

	private IscrittoCorso _currentUser { get; set; }
	private Clienti _userToTransfer { get; set; }
	public bool SkipPopUpShowingRestrictions { get; set; }

	/// <summary>
	/// A null cliente switches the page to coupon-creation texts. Otherwise the page shows that
	/// customer as the recipient.
	/// </summary>
	public TransferCreditPopup (IscrittoCorso userData, Clienti cliente) {
		InitializeComponent ();
		DelButton2.Text = "\uF057";

		_currentUser = userData;
		_userToTransfer = cliente;
		if (cliente != null) {
			Titolo.Text = Strings.Get ("trasferimento_buono");
			SubTitolo.Text = Strings.Get ("destinatario");
			string Destinatario = cliente.nome + " " + cliente.cognome;
			// If both names are empty, Destinatario is a single space, which counts as whitespace
			// and is replaced by the "no_name" text.
			if (string.IsNullOrWhiteSpace (Destinatario))
				Destinatario = Strings.Get ("no_name");
			Testo1.Text = Destinatario + "\n" + cliente.email;
			SubTitolo2.Text = Strings.Get ("importo");
			MessageLabel.Text = Strings.Get ("messaggio_") + " ";
			Testo2.Text = Strings.Get ("importo_transfer");
		} else {
			Titolo.Text = Strings.Get ("crea_coupon");
			MessageLabel.Text = Strings.Get ("msg_coupon_") + " ";
			Testo2.Text = Strings.Get ("sel_importo_coupon");
		}
		Info.Text = Strings.Get ("disponibilita_") + " " + Configs.Valuta + userData.ActualCredit.ToString ("F");

		NextStepButton.MainColor = Configs.MainColors [0];
		BackButton.MainColor = Configs.MainColors [1];
	}

	/// <summary>
	/// Assigning ImportoEntry.Text inside the handler raises TextChanged again. This flag makes
	/// that nested call do nothing and resets itself.
	/// </summary>
	bool _skip { get; set; } = false;
	void Handle_TextChanged (object sender, Xamarin.Forms.TextChangedEventArgs e) {
		if (!_skip) {
			_skip = true;
			string validatorInput = null;
			if (e.NewTextValue != null)
				validatorInput = e.NewTextValue.Replace (" " + Configs.Valuta, "").Trim ();


			string validatorOldInput = null;
			if (e.OldTextValue != null)
				validatorOldInput = e.OldTextValue.Replace (" " + Configs.Valuta, "").Trim ();

			// When the text got shorter, one more character is dropped from the stripped value.
			// For example, "12 €" backspaced to "12 " trims to "12" and then becomes "1", so a
			// backspace removes a digit rather than the suffix.
			if (!string.IsNullOrWhiteSpace (e.OldTextValue) && e.NewTextValue != null && e.OldTextValue.Length > e.NewTextValue.Length) {
				if (validatorInput.Length > 0)
					validatorInput = validatorInput.Substring (0, validatorInput.Length - 1);
				else
					validatorInput = "";
			}

			string withoutSymbol = Prometheus.ValidateCurrencyAmmountString (validatorOldInput, validatorInput);

			// The currency suffix is added back only to non-blank results, and the clear button is
			// visible only then.
			if (!string.IsNullOrWhiteSpace (withoutSymbol))
				withoutSymbol = withoutSymbol + " " + Configs.Valuta;

			ImportoEntry.Text = withoutSymbol;

			if (!string.IsNullOrWhiteSpace (withoutSymbol))
				DelButton2.IsVisible = true;
			else
				DelButton2.IsVisible = false;
		} else
			_skip = false;
	}

	void Handle_Completed (object sender, System.EventArgs e) {
		if (sender is Entry)
			((Entry)sender).Unfocus ();
	}

	/// <summary>
	/// Rebuilds val in input without commas or dots, appending one character at a time, so each
	/// append sets Text and raises TextChanged.
	/// </summary>
	private void SetInputValue (Entry input, string val) {
		input.Text = "";
		char [] arr = val.ToCharArray ();

		foreach (char c in arr) {
			switch (c) {
				case ',':
					continue;
				case '.':
					continue;
				default:
					input.Text += c.ToString ();
					break;
			}
		}
	}

	async void ProseguiClicked (object sender, System.EventArgs e) {
		// The credit limit is checked first and positivity second. Unparsable input reads as 0 and
		// gets the second message.
		if (ImportVariazione > _currentUser.ActualCredit) {
			await Prometheus.DisplayError (Strings.Get ("importo_maggiore_buono"));
			return;
		}

		if (ImportVariazione <= 0) {
			await Prometheus.DisplayError (Strings.Get ("importo_inserito"));
			return;
		}

		bool confirm;
		if (_userToTransfer != null)
			confirm = await Prometheus.DisplayAlert (Strings.Get ("confirm_txt"), Strings.Get ("transfer_confirm"), Strings.Get ("yes_confirm"), Strings.Get ("annulla"));
		else
			confirm = await Prometheus.DisplayAlert (Strings.Get ("confirm_txt"), Strings.Get ("crea_coupon_txt"), Strings.Get ("yes_confirm"), Strings.Get ("annulla"));
		if (!confirm)
			return;

		// The loading flag is cleared in both the result and the error handlers.
		Prometheus.AppIsLoading = true;
		global::Prometheus.Core.Utils.HttpHelper hp = new global::Prometheus.Core.Utils.HttpHelper ();
		var httpData = new Dictionary<string, string> { { "action", "transfer_credit" } };
		// ToString uses the current culture, so a comma decimal separator is turned into a dot for
		// the server.
		string v = this.ImportVariazione.ToString ().Replace (",", ".");
		var dataToSend = new Dictionary<string, string> {
					{ "value", v },
					{ "customer_id", _userToTransfer != null ? _userToTransfer.id_cliente : "0"},
					{ "note", NoteEntry.Text}
					};

		hp.Post<global::Prometheus.Core.HttpResponses.CreditTransferHttpResponse> ("api_user_credit_transfer.php", httpData, dataToSend);
		hp.OnResult += (s, ev) => {
			var HResponse = ((Valsaria.Utils.HttpHelperEventArgs<global::Prometheus.Core.HttpResponses.CreditTransferHttpResponse>)ev).response;

			Prometheus.AppIsLoading = false;
			if (HResponse.Success == 1) {
				if (ParentTab != null) {
					ParentTab.GiftCode = HResponse.gift_code;
					// The amount is sent back formatted with two decimals and a dot separator, for
					// example 12.5 becomes "12.50".
					ParentTab.AmmountTransferred = ImportVariazione.ToString ("F").Replace (",", ".");
					ParentTab.TransferMessage = NoteEntry.Text;
				}
				OnDismiss?.Invoke (this, new System.EventArgs ());
			} else {
				Prometheus.DisplayError (HResponse.Error);
			}
		};
		hp.OnError += (s, ev) => {
			Prometheus.AppIsLoading = false;
			Prometheus.DisplayUnknownError (ev);
		};
	}

	/// <summary>
	/// Passing null EventArgs separates going back from a successful transfer, which passes a new
	/// EventArgs.
	/// </summary>
	void GoBackClicked (object sender, System.EventArgs e) => OnDismiss?.Invoke (this, null);
	void DelButton2Clicked (object sender, System.EventArgs e) => ImportoEntry.Text = "";
}
