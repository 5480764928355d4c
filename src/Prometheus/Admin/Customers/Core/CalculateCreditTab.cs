/*
 * Lets an admin enter an amount owed and an amount paid for a customer, shows the resulting change
 * to the customer's credit, and sends that change to the server. Both entries are re-formatted as
 * the user types, and each text-change handler ends in CalculateValue, which updates the preview
 * labels and the action button. LoadRequesr picks add or remove mode from the sign of paid minus
 * owed, asks for confirmation, posts the request, and on success writes the returned balances into
 * the shared Clienti object before reloading the parent page. When the special whitelabel and app
 * id pair is set, the paid amount is not typed but computed from the owed amount and a percentage,
 * and the paid entry is disabled.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;

using Prometheus.Core;
using Prometheus.Admin.Customers.Core.Widgets;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Resources;

using Prometheus.Admin.Customers.Core.Buttons;

namespace Prometheus.Admin.Customers.Core
{
	public partial class CalculateCreditTab : ContentView
	{

		/// <summary>
		/// Current credit parsed from the customer's string with commas turned into dots, so
		/// "12,50" gives 12.5. The special whitelabel/app id pair reads crediti instead of
		/// valore_credito. Any parse failure, including a null or empty string, yields 0.
		/// </summary>
		double ActualCredit
		{
			get
			{
				try {

					if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
						return Double.Parse(_currentCliente.crediti.Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture);
					}

					return Double.Parse(_currentCliente.valore_credito.Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture);

				} catch {
					return 0;
				}
			}
		}

		/// <summary>
		/// With the special pair and a positive owed amount, paid = owed minus a share: perc =
		/// perc_crediti * owed / 100, capped at the current credit. For example, perc_crediti 20,
		/// owed 50 and credit 30 give perc 10 and paid 40; with credit 5 the share is capped and
		/// paid is 45. Otherwise the paid entry's text is parsed after removing a literal " €"
		/// suffix. A parse failure yields 0.
		/// </summary>
		private double ImportVersatoCash
		{
			get
			{
				try {

					if (ImportoDocutoVariazione > 0 && Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {

						double perc_gardaro = Configs.UserData.iscritto.perc_crediti * ImportoDocutoVariazione / 100;
						if (perc_gardaro <= ActualCredit) {
							return ImportoDocutoVariazione - perc_gardaro;
						} else {
							return ImportoDocutoVariazione - ActualCredit;
						}

					} else {
						
						string impo = ImportoEntry.Text.Replace(" €", "").Replace(",", ".").Trim();
						return Double.Parse(impo, System.Globalization.CultureInfo.InvariantCulture);

					}

				} catch {
					return 0;
				}
			}
		}

		/// <summary>
		/// Owed amount parsed from ImportoDovutoEntry the same way; 0 on empty or unparsable text.
		/// </summary>
		double ImportoDocutoVariazione
		{
			get
			{
				try {
					
					string impo = ImportoDovutoEntry.Text.Replace(" €", "").Replace(",", ".").Trim();
					return Double.Parse(impo, System.Globalization.CultureInfo.InvariantCulture);
				} catch {
					return 0;
				}
			}
		}

		/// <summary>
		/// Paid minus owed. A positive value adds credit and a negative one removes it: paid 40 and
		/// owed 50 give -10, which removes 10.
		/// </summary>
		double ImportVariazione
		{
			get {

				return (ImportVersatoCash - ImportoDocutoVariazione);

			}
		}

		/// <summary>
		/// Magnitude of the variation, sent as "value"; the direction travels separately as the
		/// mode.
		/// </summary>
		double ImportoVariazioneAbs
		{
			get
			{

				return Math.Abs(ImportVariazione);

			}
		}




		Clienti _currentCliente { get; set; }
		CustomerModCheckCreditPage _parentPage { get; set; }

		public CalculateCreditTab(Clienti currentCliente, CustomerModCheckCreditPage parentPage)
		{
			InitializeComponent();

			_currentCliente = currentCliente;
			_parentPage = parentPage;

			EmptyCreditButton.Text = "\uF00D \uF0D6";

			DelButton1.Text = "\uF057";
			DelButton2.Text = "\uF057";

			// Runs once here so the labels and the action button start out matching the initial
			// (usually empty) entries.
			CalculateValue();

			// With the special pair the paid amount is computed, so manual input and the preset
			// amount buttons are turned off.
			if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
				ImportoEntry.IsEnabled = false;
				SpecialButtonsView.IsVisible = false;
			}
 


		}

		/// <summary>
		/// Rebuilds the entry text from val with every ',' and '.' dropped, so "12.50" becomes
		/// "1250". Text is reassigned once per character.
		/// </summary>
		void SetInputValue(Entry input, string val)
		{

			input.Text = "";

			char[] values = val.ToCharArray();

			foreach (char c in values)
			{
				if (c == ','
				    || c == '.')
					continue;

				input.Text += c.ToString();
			}

		}



		/// <summary>
		/// Mode is "add" for a positive variation and "remove" for a negative one. It is also "add"
		/// for a zero variation when both amounts are positive and the customer has a points card,
		/// so the operation is still recorded. In every other case nothing is sent.
		/// </summary>
		async void LoadRequesr(bool skip_check = false)
		{
			string action = "";

			if (ImportVariazione > 0) {
				action = "add";
			} else if (ImportVariazione < 0) {
				action = "remove";
			} else if (ImportVersatoCash > 0 && ImportoDocutoVariazione > 0 && _currentCliente.has_tessera_punti){
				action = "add";
			} else {
				return;
			}

			// skip_check is true only on a resend after the user accepted a server alert, so the
			// confirmation is not asked twice.
			if (!skip_check) {
				
				if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
					if (!await Prometheus.DisplayAlert("Modifica Smart Credit", "Confermi l'operazione?", Strings.Get("continua"), Strings.Get("annulla"))) {
						return;
					}
				} else {
					if (!await Prometheus.DisplayAlert(Strings.Get("modifica_buono"), Strings.Get("modifica_buono_conferma"), Strings.Get("continua"), Strings.Get("annulla"))) {
						return;
					}
				}


			}

			// The loading flag is cleared in both the result and the error callbacks.
			Prometheus.AppIsLoading = true;

			HttpHelper http = new HttpHelper();
			// Amounts use ToString with commas replaced by dots, so the server receives a dot
			// decimal separator whatever the current culture is.
			http.Post<CreditChangedHttpResponse>("api_azienda_clienti_modifica.php", new Dictionary<string, string>
			{
				{ "action", "modifica_credito" }
			}, new Dictionary<string, string>
			{
				{ "mode", action },
				{ "selected_activity_id", _currentCliente.id_attivita },
				{ "customer_id", _currentCliente.id_cliente },
				{ "value", ImportoVariazioneAbs.ToString().Replace(",", ".") },
				{ "importo_dovuto", ImportoDocutoVariazione.ToString().Replace(",", ".") },
				{ "importo_versato", ImportVersatoCash.ToString().Replace(",", ".") },
				{ "note", NoteEntry.Text },
				{ "skip_check",  skip_check ? "true" : "false" }
            });

			http.OnResult += async (object sender, EventArgs e) => {
				
				HttpHelperEventArgs<CreditChangedHttpResponse> context = (HttpHelperEventArgs<CreditChangedHttpResponse>)e;
				CreditChangedHttpResponse response = context.response;

				Prometheus.AppIsLoading = false;
				if (response.Success == 1)
				{
					// A server alert means the operation was not applied yet; confirming resends
					// the same form values with skip_check set to "true".
					if (response.alert == 1) {

						if (await Prometheus.DisplayAlert( Strings.Get("attenzione"), response.alert_text, Strings.Get("continua"), Strings.Get("annulla"))) {
							LoadRequesr(true);
						}

					} else {

						if (response.success_punti == 1){
							if (
								!String.IsNullOrWhiteSpace(response.punti_guadagnati_netti)
								&& !String.IsNullOrWhiteSpace(response.punti_guadagnati)
								&& !String.IsNullOrWhiteSpace(response.punti_disponibili)){

								// Net points differ from gross points when availability limited
								// the award; both figures and the remaining availability are
								// shown.
								if (response.punti_guadagnati_netti != response.punti_guadagnati) {

									await Prometheus.DisplayAlert( "Attenzione",
									"I Punti tessera da accreditare sarebbero " + response.punti_guadagnati 
										+ " ma causa la tua disponibilità limitata sono stati accreditati solo " + response.punti_guadagnati_netti + " punti. La tua attuale disponibilità punti è " + response.punti_disponibili
									, "Continua");


								} else if (!String.IsNullOrWhiteSpace(response.punti_disponibili)) {

									await Prometheus.DisplayAlert( "Attenzione",
									"La tua attuale disponibilità punti è " + response.punti_disponibili
									, "Continua");

								}
							}
						} else {

							await Prometheus.DisplayAlert( "Attenzione",
									"La tua attuale disponibilità punti è 0"
									, "Continua");
						}

						// After success the inputs are cleared and the returned credit, movement
						// lists and fidelity card data replace the customer's copies before the
						// parent page rebuilds from them.
						ImportoEntry.Text = "";
						NoteEntry.Text = "";

						_currentCliente.valore_credito = response.valore_credito;
						_currentCliente.crediti = response.crediti;
						_currentCliente.movimenti = response.movimenti_updated;
                        _currentCliente.movimenti_crediti = response.movimenti_crediti_updated;

						_currentCliente.tessera_fidelity = response.tessera_fidelity;
						_currentCliente.tessera_fidelity_movimenti = response.tessera_fidelity_movimenti;

                        _parentPage.LoadView();
						
					}


				} else {
					await Prometheus.DisplayError(response.Error);
				}

			};

			http.OnError += (object sender, Exception e) => {
				
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e);

			};

		}





		void AddButtonCliecked(object sender, System.EventArgs e)
		{

			// Only customers whose points can be edited may be changed, except under the special
			// pair, which always proceeds.
			if (_currentCliente.tessera_punti_edit || (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399")) {

				LoadRequesr();

			} else {
				
				Prometheus.DisplayAlert(Strings.Get("attenzione"), Strings.Get("no_auth"), Strings.Get("close"), AlertKind.Error);

			}
		}

		bool _skip { get; set; }

		/// <summary>
		/// Setting ImportoEntry.Text inside this handler raises TextChanged again, so _skip is set
		/// before the assignment and the nested call only resets it. Under the special pair _skip
		/// is forced true, so this handler never re-formats and only recalculates.
		/// </summary>
		void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{


			if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
				_skip = true;
			}

		
			if (!_skip)
			{

				_skip = true;

				string newval = null;
				if (e.NewTextValue != null)
				{
					newval = e.NewTextValue.Replace(" " + Configs.Valuta, "").Trim();
				
				}

				string oldval = null;
				if (e.OldTextValue != null)
				{
					oldval = e.OldTextValue.Replace(" " + Configs.Valuta, "").Trim();
				}

				// A shorter new text means a character was deleted. If the user deleted the last
				// character, the currency suffix no longer matches, and trimming leaves the whole
				// number, so one more character is dropped from the number.
				if (!String.IsNullOrWhiteSpace(e.OldTextValue) && e.NewTextValue != null && e.OldTextValue.Length > e.NewTextValue.Length)
				{

					if (newval.Length > 0)
					{
						newval = newval.Substring(0, newval.Length - 1);
					} else 
					{
						newval = "";
					}

				}

				// The resulting text gets the currency suffix only when it is non-blank, and the
				// clear button is shown only then.
				string text = Prometheus.ValidateCurrencyAmmountString(oldval, newval);
				if (!String.IsNullOrWhiteSpace(text)) 
				{
					text = text + " " + Configs.Valuta;
				}

				ImportoEntry.Text = text;

				if (!String.IsNullOrWhiteSpace(text))
				{
					DelButton2.IsVisible = true;
				}
				else 
				{
					DelButton2.IsVisible = false;
				}

			}
			else
			{
				_skip = false;
			}       



			CalculateValue();


		}

		bool _skip2 { get; set; }
		/// <summary>
		/// Same re-entrancy guard and deletion handling as Handle_TextChanged, but for the owed
		/// entry. Empty input clears the entry and leaves _skip2 false so the next keystroke is
		/// formatted. Under the special pair it also clears the computed paid entry.
		/// </summary>
		void Handle_TextChanged2(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			if (!_skip2)
			{

				_skip2 = true;

				string newval = null;
				if (e.NewTextValue != null && e.NewTextValue != "")
				{
					newval = e.NewTextValue.Replace(" " + Configs.Valuta, "").Trim();
				
					string oldval = null;
					if (e.OldTextValue != null)
					{
						oldval = e.OldTextValue.Replace(" " + Configs.Valuta, "").Trim();
					}

					if (!String.IsNullOrWhiteSpace(e.OldTextValue) && e.NewTextValue != null && e.OldTextValue.Length > e.NewTextValue.Length)
					{

						if (newval.Length > 0)
						{
							newval = newval.Substring(0, newval.Length - 1);
						} else 
						{
							newval = "";
						}

					}


					string text = Prometheus.ValidateCurrencyAmmountString(oldval, newval);
					if (!String.IsNullOrWhiteSpace(text)) 
					{
						text = text + " " + Configs.Valuta;
					}

					ImportoDovutoEntry.Text = text;

					if (!String.IsNullOrWhiteSpace(text))
					{
						DelButton1.IsVisible = true;
					}
					else 
					{
						DelButton1.IsVisible = false;
					}

				} else {
					ImportoDovutoEntry.Text = "";
					_skip2 = false;

					if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
						ImportoEntry.Text = "";
					}
				}



			}
			else
			{
				_skip2 = false;
			}



			CalculateValue();

		}

		/// <summary>
		/// Refreshes the preview from the current entries. Under the special pair it also writes
		/// the computed paid amount back into ImportoEntry, using a comma decimal separator.
		/// </summary>
		void CalculateValue()
		{

			if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
				Totale.Text = Strings.Get("variazione_") + " " + Prometheus.NumberFormat(ImportVariazione, false);
					ImportoEntry.Text = ImportVersatoCash.ToString().Replace(".", ",") + " €";
				} else {
				Totale.Text = Strings.Get("variazione_") + " " + Prometheus.NumberFormat(ImportVariazione, true);
			}

			if (
					ImportVariazione > 0 
					|| ImportVariazione < 0
					)
			{

				Totale.IsVisible = true;
				ButtonPerformAction.IsVisible = true;
				NoteContainer.IsVisible = true;
				CreditAfter.IsVisible = true;

				// Remaining credit equals the current credit plus the signed variation: credit 30
				// with variation -10 shows 20. Its colour reflects whether the result is negative,
				// positive or zero.
				double Remaining = 0;
				if ( ImportVariazione > 0 ) 
				{
					Remaining = ActualCredit + ImportoVariazioneAbs;
				}
				else 
				{
					Remaining = ActualCredit - ImportoVariazioneAbs;
				}

				if (Remaining < 0)
				{
					CreditAfter.TextColor = Color.FromHex("#FC6666");
				}
				else if (Remaining > 0)
				{
					CreditAfter.TextColor = Color.FromHex("#1BB058");
				}
				else
				{
					CreditAfter.TextColor = Color.Gray;
				}

				if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
					CreditAfter.Text = "Smart Credit residui " + Prometheus.NumberFormat(Remaining, false);
				} else {
					CreditAfter.Text = Strings.Get("buono_residuo_") + " " + Prometheus.NumberFormat(Remaining, true);
				}

				ButtonPerformAction.MainColor = Color.FromHex("#1BB058");

				if (Configs.Whitelabel == "GARDARO" && Configs.AdminAppId == "2399") {
					ButtonPerformAction.Text = "AGGIORNA SMART CREDIT";
				} else {
					ButtonPerformAction.Text = Strings.Get("aggiorna_buono");
				}

			} else if (
					ImportVersatoCash > 0 
					&& ImportoDocutoVariazione > 0
					&& _currentCliente.has_tessera_punti
					) {

				ButtonPerformAction.MainColor = Color.FromHex("#1BB058");
				ButtonPerformAction.Text = Strings.Get("registra_op");

				Totale.IsVisible = false;
				CreditAfter.IsVisible = false;
				NoteContainer.IsVisible = false;

			}
			else
			{
				Totale.IsVisible = false;
				CreditAfter.IsVisible = false;
				ButtonPerformAction.IsVisible = false;
				NoteContainer.IsVisible = false;

				ButtonPerformAction.MainColor = Color.Gray;
				ButtonPerformAction.Text = "...";
			}

			// The empty-credit button appears when a positive credit is smaller than the owed
			// amount, or when the credit is negative.
			if ( (ActualCredit > 0 && ActualCredit < ImportoDocutoVariazione) || ActualCredit < 0 ) {
				EmptyCreditButton.IsVisible = true;
			} else {
				EmptyCreditButton.IsVisible = false;
			}

		}






		/// <summary>
		/// Fills paid with owed minus current credit, the amount that makes the variation equal
		/// minus the credit. Owed 50 and credit 30 give "20.00", entered as "2000". Because
		/// SetInputValue strips both separators, the culture used by ToString("F") does not matter.
		/// </summary>
		private void EmptyButtonCliecked(object sender, System.EventArgs e)
		{
			double val = (ImportoDocutoVariazione - ActualCredit);
			SetInputValue(ImportoEntry, val.ToString("F"));
		}




		/// <summary>
		/// A ValueButton types its preset value. A MultiplierButton scales the current paid amount,
		/// and only when that amount is positive: 10 times 2 becomes "20.00".
		/// </summary>
		void SpecialButtonCliecked(object sender, System.EventArgs e)
		{
			
			if (sender is ValueButton) 
			{
				
				SetInputValue(ImportoEntry, ((ValueButton)sender).Value);

			} 
			else if (sender is MultiplierButton) 
			{

				double val = ImportVersatoCash;

				if (val > 0) {

					double now = val * ((MultiplierButton)sender).Multiplier;
					SetInputValue(ImportoEntry, now.ToString("F"));

				}

			}

		}


		private void DelButton1Clicked(object sender, System.EventArgs e)
		{
			ImportoDovutoEntry.Text = "";
		}

		private void DelButton2Clicked(object sender, System.EventArgs e)
		{
			ImportoEntry.Text = "";
		}

		void Handle_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
		}
		void Handle_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
		}
		void Handle_Unfocused2(object sender, Xamarin.Forms.FocusEventArgs e)
		{
		}


		/// <summary>
		/// Pressing return removes focus from the entry that raised the event.
		/// </summary>
		void Handle_Completed(object sender, System.EventArgs e)
		{
			if (sender is Entry) {
				((Entry)sender).Unfocus();
			}
		}




	}
}
