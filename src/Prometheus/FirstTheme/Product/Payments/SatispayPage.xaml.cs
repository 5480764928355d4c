/*
 * Starts a Satispay payment for an amount given in cents and later asks the server whether it was
 * paid. PayClicked merges PostParams into GetParams, adds booking fields in carrello mode, and
 * sends a GET whose reply carries a URL that is opened outside the app. That sets _check_payment,
 * so later appearances of the page run CheckIfPaymentSuccess against api_payment.php with the same
 * GetParams plus an action key. PaymentCompleted fires after a confirmed payment and also after
 * every error, so subscribers cannot tell the two apart from the event alone.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Prometheus.Core;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Resources;
using Prometheus.UtilityPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product.Payments
{
	public partial class SatispayPage : BaseContentPage
	{
		/// <summary>
		/// Whole cents. BuildView divides by 100 for display, and carrello mode sends the value
		/// unchanged as totale.
		/// </summary>
		public int AmmountToPayInCents { get; set; }

		/// <summary>
		/// Only the value carrello changes behaviour; any other value calls satispay_do_payment.php
		/// without booking fields.
		/// </summary>
		public string Mode { get; set; }

		public string IdPrenotazione { get; set; }

		public string IdPrenotazionePagamento { get; set; }

		public Dictionary<string, string> GetParams { get; set; }

		public Dictionary<string, string> PostParams { get; set; }

		/// <summary>
		/// Gate for CheckIfPaymentSuccess: set once a payment URL has been opened, and cleared
		/// after a confirmed payment or any error.
		/// </summary>
		bool _check_payment = false;

		public EventHandler PaymentCompleted { get; set; }

		public SatispayPage(string mode, int ammountToPayInCents, string idPrenotazione, string idPrenotazionepagamento, Dictionary<string, string> getParams = null, Dictionary<string, string> postParams = null)
		{
			InitializeComponent();
			AmmountToPayInCents = ammountToPayInCents;
			IdPrenotazione = idPrenotazione;
			GetParams = getParams;
			PostParams = postParams;
			IdPrenotazionePagamento = idPrenotazionepagamento;
			Mode = mode;
			this.BuildView();
			// Runs on every appearance; the check returns at once unless a payment URL has already
			// been opened.
			DidAppear += (object sender, EventArgs e) =>
			{
				CheckIfPaymentSuccess();
			};
			Title = "Pagamento";
		}

		bool _paymentInProgress { get; set; }

		void PayClicked(object sender, EventArgs e)
		{
			// On a repeat click the pending payment is checked first, and the code then still
			// sends a new payment request.
			if (_paymentInProgress)
			{
				_check_payment = true;
				CheckIfPaymentSuccess();
			}
			_paymentInProgress = true;

			if (GetParams == null)
			{
				GetParams = new Dictionary<string, string>();
			}

			if (PostParams == null)
			{
				PostParams = new Dictionary<string, string>();
			}

			// Post values overwrite Get values that have the same key, and all of them travel as
			// query parameters of one GET.
			foreach (var item in PostParams.Keys)
			{
				GetParams[item] = PostParams[item];
			}

			var phpFile = "satispay_do_payment.php";

			// Cart mode adds the booking ids, the total in cents and the gateway name, and
			// switches to satispay_payment.php.
			if (Mode == "carrello")
			{
				GetParams["id_prenotazione"] = IdPrenotazione;
				GetParams["id_prenotazioni_pagamenti"] = IdPrenotazionePagamento;
				GetParams["totale"] = AmmountToPayInCents.ToString();
				GetParams["gateway"] = "satispay";
				phpFile = "satispay_payment.php";
			}

			// The returned dictionary replaces GetParams, so later status checks reuse it with the
			// static parameters included.
			GetParams = Configs.AddStaticHttpQueryParams(GetParams, false);

			Prometheus.AppIsLoading = true;

			var helper = new global::Prometheus.Core.Utils.HttpHelper();

			helper.OnResult += async (s, ev) =>
			{
				var e = ev as HttpHelperEventArgs<SatispayCheckHttpResponse>;
				var response = e.response;
				Prometheus.AppIsLoading = false;
				// A reply counts only with Success equal to 1 and a non-empty url; anything else
				// shows the server's error and ends the flow.
				if (response.Success == 1 && !string.IsNullOrEmpty(response.url))
				{
					_check_payment = true;
					await Xamarin.Essentials.Launcher.OpenAsync(response.url);
				}
				else
				{
					await Prometheus.DisplayError(response.Error);
					PaymentCompleted?.Invoke(this, new EventArgs());
					_check_payment = false;
				}
			};
			helper.OnError += async (s, ev) =>
			{
				Prometheus.AppIsLoading = false;
				await Prometheus.DisplayUnknownError(ev);
				PaymentCompleted?.Invoke(this, new EventArgs());
				_check_payment = false;
			};
			helper.Get<SatispayCheckHttpResponse>(phpFile, GetParams);
		}

		void BuildView()
		{
			// Example: 1250 cents gives 12.5, formatted as "12.50"; cultures with a decimal comma
			// give "12,50", which Replace turns into "12.50".
			var euroAmmount = ((double)AmmountToPayInCents / (double)100).ToString("F2").Replace(",", ".");

			var currencyText = new Span
			{
				Text = "TOT. " + Configs.Valuta + " ",
				FontSize = 20,
				TextColor = Color.FromHex("#333333"),
				FontFamily = Device.OnPlatform<string>("HelveticaNeue-Thin", null, null),
			};
			var euroText = new Span
			{
				Text = euroAmmount,
				FontSize = 45,
				TextColor = Color.FromHex("#333333"),
				FontFamily = Device.OnPlatform<string>("HelveticaNeue-Thin", null, null),
			};
			var formattedString = new FormattedString();
			formattedString.Spans.Add(currencyText);
			formattedString.Spans.Add(euroText);

			AmmountLabel.FormattedText = formattedString;


		}

		async void CheckIfPaymentSuccess()
		{
			// The flag is only set inside PayClicked after GetParams exists, so this return also
			// keeps the code below from reading a null dictionary.
			if (!_check_payment)
			{
				return;
			}
			// AppIsLoading stays true from here until a reply or an error arrives.
			Prometheus.AppIsLoading = true;
			await Task.Delay(500);
			var helper = new global::Prometheus.Core.Utils.HttpHelper();
			GetParams["action"] = "check_if_paypal_payment_success";
			helper.OnResult += async (s, ev) =>
			{
				var e = ev as HttpHelperEventArgs<SatispayCheckHttpResponse>;
				var response = e.response;
				Prometheus.AppIsLoading = false;
				// With Success 1 but pagato false nothing changes and _check_payment stays set, so
				// the next appearance asks again.
				if (response.Success == 1)
				{
					if (response.pagato)
					{
						// The alert and the modal pop run on the main thread. PaymentCompleted
						// fires after the awaited alert, and any exception from the pop is
						// swallowed so the event still fires.
						Device.BeginInvokeOnMainThread(async () =>
						{
							await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), Strings.Get("PaymentSuccess"), Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
							try
							{
								await Navigation.PopModalAsync();
							}
							catch
							{
							}
							PaymentCompleted?.Invoke(this, new EventArgs());
						});
						_check_payment = false;
					}
				}
				else
				{
					await Prometheus.DisplayError(response.Error);
					PaymentCompleted?.Invoke(this, new EventArgs());
					_check_payment = false;
				}
			};
			helper.OnError += async (s, ev) =>
			{
				Prometheus.AppIsLoading = false;
				await Prometheus.DisplayUnknownError(ev);
				PaymentCompleted?.Invoke(this, new EventArgs());
				_check_payment = false;
			};
			helper.Get<SatispayCheckHttpResponse>("api_payment.php", GetParams);
		}
	}

	/// <summary>
	/// Reply of both endpoints: pagato tells the status check whether the payment went through, and
	/// url is the address that PayClicked opens.
	/// </summary>
	public class SatispayCheckHttpResponse : HttpResponse
	{
		public bool pagato { get; set; }
		public string url { get; set; }

		public SatispayCheckHttpResponse()
		{
		}
	}
}
