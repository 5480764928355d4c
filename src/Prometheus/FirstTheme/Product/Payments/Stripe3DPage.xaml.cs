/*
 * Runs a Stripe payment inside an in-app web view and then confirms it with the server. PayClicked
 * builds query parameters from GetParams, PostParams and, in carrello mode, the booking fields. It
 * then composes a full URL on Configs.BaseUrl and pushes a modal WebViewPage whose URL changes are
 * watched for success.php and cancel.php. Reaching success.php closes the web view and calls
 * CheckIfPaymentSuccess; because _check_payment is also set after the push, the next appearance of
 * the page triggers the same check. The check clears the flag before its request, so when two
 * triggers arrive together only the first queries api_payment.php.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
	public partial class Stripe3DPage : BaseContentPage
	{
		/// <summary>
		/// Whole cents, shown divided by 100 and sent unchanged as totale in carrello mode.
		/// </summary>
		public int AmmountToPayInCents { get; set; }

		public string Mode { get; set; }

		public string IdPrenotazione { get; set; }

		public string IdPrenotazionePagamento { get; set; }

		public Dictionary<string, string> GetParams { get; set; }

		public Dictionary<string, string> PostParams { get; set; }

		/// <summary>
		/// Set once the web view is pushed. CheckIfPaymentSuccess clears it on entry and sets it
		/// again only when the server answers without a confirmed payment.
		/// </summary>
		bool _check_payment = false;

		public EventHandler PaymentCompleted { get; set; }

		public Stripe3DPage(string mode, int ammountToPayInCents, string idPrenotazione, string idPrenotazionepagamento, Dictionary<string, string> getParams = null, Dictionary<string, string> postParams = null)
		{
			InitializeComponent();
			AmmountToPayInCents = ammountToPayInCents;
			IdPrenotazione = idPrenotazione;
			GetParams = getParams;
			PostParams = postParams;
			IdPrenotazionePagamento = idPrenotazionepagamento;
			Mode = mode;
			this.BuildView();
			DidAppear += (object sender, EventArgs e) =>
			{
				CheckIfPaymentSuccess();
			};
			Title = "Pagamento";
		}

		bool _paymentInProgress { get; set; }

		void PayClicked(object sender, EventArgs e)
		{
			// On a repeat click the pending payment is checked first, and a new web view is still
			// pushed afterwards.
			if (_paymentInProgress)
			{
				_check_payment = true;
				CheckIfPaymentSuccess();
			}
			_paymentInProgress = true;

			if(GetParams == null)
			{
				GetParams = new Dictionary<string, string>();
			}

			if(PostParams == null)
			{
				PostParams = new Dictionary<string, string>();
			}

			// Post values overwrite Get values that have the same key; all of them end up in the
			// URL's query string.
			foreach (var item in PostParams.Keys)
			{
				GetParams[item] = PostParams[item];
			}

			// The path is concatenated directly onto Configs.BaseUrl, so it carries its own
			// leading slash.
			var phpFile = "/stripe_do_payment.php";

			// Cart mode adds the booking ids, the total in cents and the gateway name, and
			// switches to stripe_payment.php.
			if(Mode == "carrello")
			{
				GetParams["id_prenotazione"] = IdPrenotazione;
				GetParams["id_prenotazioni_pagamenti"] = IdPrenotazionePagamento;
				GetParams["totale"] = AmmountToPayInCents.ToString();
				GetParams["gateway"] = "stripe";
				phpFile = "/stripe_payment.php";
			}

			GetParams = Configs.AddStaticHttpQueryParams(GetParams, false);

			// All parameters go into the query string of the URL that the web view loads; no
			// HttpHelper request is sent here.
			string url = Valsaria.Utils.HttpHelper.ComposeQueryUrl(Configs.BaseUrl + phpFile, GetParams);


			var page = new global::Prometheus.UtilityPages.WebViewPage("Pagamento", url, false, false, false);
			// Matches are substring tests, so any URL containing success.php or cancel.php counts.
			// Success closes the web view and checks the status; cancel only closes it.
			page.CurrentUrlChanged += (s,args) =>
			{
				if(!String.IsNullOrWhiteSpace(page.CurrentUrl))
				{
					if(page.CurrentUrl.Contains("success.php"))
					{
						Navigation.PopModalAsync();
						CheckIfPaymentSuccess();
						return;
					}
					if(page.CurrentUrl.Contains("cancel.php"))
					{
						Navigation.PopModalAsync();
					}
				}
			};
			// Same handling, but the URL is read from the sender's string form instead of
			// page.CurrentUrl. If both handlers fire for one navigation, the flag cleared on entry
			// to CheckIfPaymentSuccess stops the second from sending another request.
			page.CurrentUrlChanged2 += (s, args) =>
			{
				if (!String.IsNullOrWhiteSpace(s.ToString()))
				{
					if (s.ToString().Contains("success.php"))
					{
						Navigation.PopModalAsync();
						CheckIfPaymentSuccess();
						return;
					}
					if (s.ToString().Contains("cancel.php"))
					{
						Navigation.PopModalAsync();
					}
				}
			};
			var navPage = new Valsaria.UI.Pages.NavigationPage(page)
			{
				BarBackgroundColor = Configs.MainColors[0],
				BarTextColor = Configs.TextColors[0]
			};
			Navigation.PushModalAsync(navPage);
			// Setting the flag here also lets the DidAppear handler run the check when this page
			// shows again after the web view closes.
			_check_payment = true;
		}

		void BuildView()
		{
			// Example: 1250 cents gives 12.5, formatted as "12.50"; a decimal comma in "12,50" is
			// turned into a dot.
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
			if(!_check_payment)
			{
				return;
			}
			// Cleared before the delay and the request, so a second trigger that arrives meanwhile
			// returns at the test above.
			_check_payment = false;
			Prometheus.AppIsLoading = true;
			await Task.Delay(500);
			var helper = new global::Prometheus.Core.Utils.HttpHelper();
			// The action key is added to the shared GetParams, which still holds the payment
			// parameters, so the status request carries those as well.
			GetParams["action"] = "check_if_paypal_payment_success";
			helper.OnResult += async (s, ev) =>
			{
				var e = ev as HttpHelperEventArgs<Stripe3DCheckHttpResponse>;
				var response = e.response;
				Prometheus.AppIsLoading = false;
				if (response.Success == 1)
				{
					// If pagato is false the flag is set again and the check repeats the next time
					// the page appears.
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
							catch { }
							PaymentCompleted?.Invoke(this, new EventArgs());
						});
						_check_payment = false;
					}
					else
					{
						_check_payment = true;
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
			helper.Get<Stripe3DCheckHttpResponse>("api_payment.php", GetParams);
		}
	}

	/// <summary>
	/// Reply of api_payment.php. Success 1 with pagato false means the payment is not confirmed
	/// yet.
	/// </summary>
	public class Stripe3DCheckHttpResponse : HttpResponse
	{
		public bool pagato { get; set; }
	}
}
