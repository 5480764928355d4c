/*
 * Builds the admin dashboard and holds the static helpers it and other admin screens use to find
 * customers and products from QR codes. The constructor fills _pageItems with tile descriptors,
 * each gated by the current user's permissions or config flags, then either calls LoadView or
 * resets navigation. LoadView turns those descriptors into a grid whose column count comes from
 * the screen width. The static scan methods push a QRScannerPage, pop it when a code is read, and
 * pass the decoded text to HTTP loaders. Each loader sets Prometheus.AppIsLoading, clears it on
 * result or error, and on success hands the response to a caller-supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Prometheus.Core;
using Prometheus.Admin.Core;
using Prometheus.Admin.Customers;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Admin.Reservation;
using Prometheus.Navigation;
using Prometheus.Resources;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Popups;
using Prometheus.Videocall.Views;
using Prometheus.Admin.Chat;
using Prometheus.Admin.AdminUsers;
using Prometheus.Admin.CodaCasse;
using Prometheus.Admin.Tables;
using Prometheus.Admin.Forms;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Xamarin.Essentials;
using Valsaria.Utils;
using Prometheus.Product;
using System.Linq;

namespace Prometheus.Admin
{
	public partial class AdminPage : BaseContentPage
	{
		/// <summary>
		/// Logical row and column cursors for tile placement; each logical row covers two grid
		/// rows, so the grid row is rowNumber * 2.
		/// </summary>
		int rowNumber = 0;
		int colNumber = 0;

		double deviceWidth { get; set; }

		public AdminPage()
		{
			InitializeComponent();
			Configs.TipoCliente = "1";
			// Screen width in device-independent units, pixels divided by density and truncated,
			// e.g. 1080 px at density 2.625 gives 411.
			deviceWidth = Convert.ToInt32(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);
			this.Title = "Dashboard";
			this.BackgroundColor = Configs.AdminConsoleBGColor;

			if(Configs.GetCurrentUser().can_live == true)
			{
				_pageItems.Add(new AdminItemObject(Strings.Get("trasmetti_live"), "\uF1EB", () => 
				{
					LiveVideoPreferencesPage page = new LiveVideoPreferencesPage();
					ControllerPage.PushNewPage(page);
					Prometheus.TrackEvent("(ADMIN) Page: \"Live Page\" visited (LivePage)");
				}));
			}

			if (Configs.HasAdminCredit)
			{
				_pageItems.Add(new AdminItemObject(Strings.Get("scan_code"), "\uF029", HandleScanCustomerCode));
			}

			if (Configs.HasAdminCoda)
			{
				_pageItems.Add(new AdminItemObject(Strings.Get("coda_casse"), "\uF090", () => { ControllerPage.PushNewPage(new ElencoCasse()); }));
			}

			if (Configs.HasAtLeastOneRestourant)
			{
				_pageItems.Add(new AdminItemObject(Strings.Get("lista_tavoli"), "\uF0F5", () => 
				{
					ControllerPage.PushNewPage(new TableListPage());
					Prometheus.TrackEvent("(ADMIN) Page: \"Tables List Page\" visited (TableListPage)");
				}));
			}

			// The permission-gated tiles below are added only when vetrina_abilitata is null; when
			// it is 0 the view is never built, and for any other value the earlier tiles are laid
			// out without these.
			if (Configs.GetCurrentUser().vetrina_abilitata == null)
			{
				if (Configs.VisCarrelloAdmin && Configs.GetCurrentUser().autorizzazioni.elenco_prenotazioni)
				{
					string icon = "\uF07A";
					// For this one app id the cart icon is swapped for another glyph; the tile and
					// its action stay the same.
					if (Configs.CurrentAppId == "1905")
					{
						icon = "\uF0AD";
					}
					_pageItems.Add(new AdminItemObject(Strings.Get("ordini_prenotazioni"), icon, () => 
					{
						// The versioning check runs when the tile is tapped, not when it is built,
						// so the tile still appears and only shows an error.
						if (Configs.AdminVersioning == "error")
						{
							Prometheus.DisplayError("Errore nelle configurazioni dei tuoi progetti");
							return;
						}
						ReservationListPage page = new ReservationListPage();
						
						ControllerPage.PushNewPage(page);
						Prometheus.TrackEvent("(ADMIN) Page: \"Orders List Page\" visited (ReservationListPage)");
					}));
				}

				if (Configs.VisCarrelloAdmin && Configs.GetCurrentUser().autorizzazioni.elenco_prenotazioni)
				{
					_pageItems.Add(new AdminItemObject(Strings.Get("calendario"), "\uF073", () => 
					{
						var page = new Reservation.CalendarPage();
						ControllerPage.PushNewPage(page);
						Prometheus.TrackEvent("(ADMIN) Page: \"Calendar Page\" visited (CalendarPage)");
					}));
				}

				if (Configs.GetCurrentUser().autorizzazioni.chat_clienti)
				{
					_pageItems.Add(new AdminItemObject(Strings.Get("CostumerChats"), "\uF0E6", () => 
					{
						ControllerPage.PushNewPage(new BraviroChatList());
						Prometheus.TrackEvent("(ADMIN) Page: \"Customers Chat List Page\" visited (BraviroChatList)");
					}));
				}

				if (Configs.GetCurrentUser().autorizzazioni.lista_clienti)
				{
					_pageItems.Add(new AdminItemObject(Strings.Get("lista_clienti"), "\uF0C0", () => {
						ControllerPage.PushNewPage(new CustomerListPage());
						Prometheus.TrackEvent("(ADMIN) Page: \"Customers List Page\" visited (CustomerListPage)");
					}));
				}

				if (Configs.GetCurrentUser().autorizzazioni.contatti_ricevuti)
				{
					_pageItems.Add(new AdminItemObject(Strings.Get("contatti_ricevuti"), "\uF2BC", () => {
						FormsListPage page = new FormsListPage("");
						ControllerPage.PushNewPage(page);
						Prometheus.TrackEvent("(ADMIN) Page: \"Forms List Page\" visited (FormsListPage)");
					}));
				}

				if (Configs.GetCurrentUser().autorizzazioni.chat_interna)
				{
					_pageItems.Add(new AdminItemObject(Strings.Get("UserChats"), "\uF086", () => 
					{
						ControllerPage.PushNewPage(new BraviroAdminChatList());
						Prometheus.TrackEvent("(ADMIN) Page: \"Admins Chat List Page\" visited (BraviroAdminChatList)");
					}));
				}

				if (Configs.GetCurrentUser().autorizzazioni.lista_utenti)
				{
					_pageItems.Add(new AdminItemObject(Strings.Get("lista_utenti"), "\uF0B1", () => 
					{
						ControllerPage.PushNewPage(new AdminListPage());
						Prometheus.TrackEvent("(ADMIN) Page: \"Admins List Page\" visited (AdminListPage)");
					}));
				}
			}

			// A value of 0 skips LoadView entirely; the alert is shown and the menu close plus
			// return to root are queued on the main thread.
			if (Configs.GetCurrentUser().vetrina_abilitata == 0)
			{
				Prometheus.DisplayAlert("Attenzione", "il tuo contratto non risulta ancora firmato, Attendi qualche minuto e riprova", Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
				{
					ControllerPage.IsPresented = false;
					MenuPage.ShowAdminActivities = false;
					ControllerPage.ReturnToRootPage(false);
				});
			}
			else
			{
				LoadView();
			}

			Prometheus.TrackEvent("(ADMIN) Page: \"Admin Console\" visited (AdminPage)");
		}

		List<AdminItemObject> _pageItems { get; set; } = new List<AdminItemObject>();
		/// <summary>
		/// Lays out _pageItems in GridPageContent, then may open the presence page; the constructor
		/// calls it once, after all tiles are collected.
		/// </summary>
		void LoadView()
		{
			// With no tiles nothing is done: no availability switch and no presence check either.
			if (_pageItems == null || _pageItems.Count == 0)
				return;

			rowNumber = 0;
			colNumber = 0;

			if (Configs.GetCurrentUser() != null)
			{
				if (Configs.GetCurrentUser().enabled_chiamate == true)
				{
					StackDisponibile.IsVisible = true;
					this.SetDisponibile.IsToggled = Configs.GetCurrentUser().disponibile_chiamate;
					// The switch sends "1" when turned on and "0" when turned off; the handler is
					// added on each LoadView call.
					this.SetDisponibile.Toggled += (sender, e) =>
					{
						string Disponibile = "0";
						if (SetDisponibile.IsToggled)
						{
							Disponibile = "1";
						}
						SettaDisponibile(Disponibile);
					};
					// An extra row holds the availability stack; setting rowNumber to 1 makes the
					// first tile start at grid row 2.
					GridPageContent.RowDefinitions.Add(new RowDefinition { Height = Device.RuntimePlatform == Device.Android ? GridLength.Auto : GridLength.Auto});
					rowNumber = 1;
					colNumber = 0;
				}
			}

			// One column per 180 units of width, e.g. 411 / 180 = 2 and 800 / 180 = 4; the loop
			// adds numberOfColumns - 2 star columns to those already in the grid, and the
			// availability stack is stretched across all of them.
			var numberOfColumns = (int)deviceWidth / 180;
			if (numberOfColumns > 2)
			{
				for (int i = 2; i < numberOfColumns; i++)
				{
					GridPageContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				}

				Grid.SetColumnSpan(StackDisponibile, numberOfColumns);
			}

			foreach (var pageItem in _pageItems)
			{
				var adminItem = new global::Prometheus.Admin.Core.AdminItem(pageItem.Text, pageItem.FAIcon, TapAction: pageItem.TapAction);
				adminItem.MainColor = Configs.TextColors[4];

				// Each tile spans two grid rows, so logical row 1 starts at grid row 2 and logical
				// row 2 at grid row 4.
				int actualRow = rowNumber * 2;

				GridPageContent.Children.Add(adminItem, colNumber, actualRow);
				Grid.SetRowSpan(adminItem, 2);

				colNumber++;
				// When the column count is reached, e.g. after the fourth tile with four columns,
				// placement wraps to column 0 of the next logical row and two auto-height rows are
				// added for it.
				if (colNumber % numberOfColumns == 0)
				{
					colNumber = 0;
					rowNumber++;
					GridPageContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					GridPageContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				}
			}

			// GESTIONE PRESENZE ------>
			if (Configs.GestionePresenze && Configs.GetCurrentUser().presenza != null)
			{
				// The presence check runs only when presence tracking is on, the user has presence
				// data and a non-empty alert text.
				if (!string.IsNullOrEmpty(Configs.GetCurrentUser().presenza.alert_presenza_str))
				{
					RegistraPresenza();
				}
			}
			// GESTIONE PRESENZE ------>
		}

		/// <summary>
		/// Pushes PresenzaPage on the main thread when any of the four morning or afternoon open or
		/// close flags is set; otherwise does nothing.
		/// </summary>
		public async void RegistraPresenza()
		{
			if (Configs.GetCurrentUser().presenza.open_presenza_am || Configs.GetCurrentUser().presenza.close_presenza_am || Configs.GetCurrentUser().presenza.open_presenza_pm || Configs.GetCurrentUser().presenza.close_presenza_pm)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					PresenzaPage page = new PresenzaPage();


					await ControllerPage.PushNewPage(page);
				});
			}
		}

		/// <summary>
		/// Sends the availability flag to the videocall endpoint; a success value other than 1
		/// shows the server error, and any exception in the result handler, such as a null
		/// response, is swallowed.
		/// </summary>
		private static async void SettaDisponibile(string disponibile)
		{
			var http = new HttpHelper();
			Dictionary<string, string> dictionary = new Dictionary<string, string>
			{
				{
					"action",
					"set_disponibile"
				},
				{
					"disponibile",
					disponibile
				}
			};
			http.Get<CallHttpResponse>("api_videocall_utils.php", dictionary, null, true);
			http.OnResult += async (sender, e) =>
			{
				var httpArgs = (HttpHelperEventArgs<CallHttpResponse>)e;
				CallHttpResponse obj = httpArgs.response;

				try
				{
					if (obj.Success != 1)
					{
						Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), obj.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
					}
				}
				catch { }
			};
			http.OnError += (sender, e) =>
			{
				Prometheus.DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Asks whether to scan or type the customer code; a true answer opens the scanner with no
		/// picker, otherwise a non-blocking code entry popup is registered.
		/// </summary>
		public static async void HandleScanCustomerCode()
		{
			bool alertPopUpAutomatico = false;
			alertPopUpAutomatico = await Prometheus.DisplayAlert(
				Strings.Get("scan_code1"),
				Strings.Get("scan_enter"),
				Strings.Get("scan_code2"),
				Strings.Get("enter_code"),
				AlertKind.Success
				);

			if (alertPopUpAutomatico)
			{
				HandleScanCustomerCode(null);
			}
			else
			{
				var popUp = new CodeClientePopUp().GetThemedPopup();
				popUp.isBlocking = false;
				((IPopupHelper)Application.Current).RegisterPopup(popUp);

				popUp.OnDismiss += async (s, a) =>
				{
				};
			}
		}

		/// <summary>
		/// Scans a customer QR code, then looks the customer up by that code; with no picker the
		/// credit page opens, with a picker the customer is assigned to it.
		/// </summary>
		public static void HandleScanCustomerCode(TaggedCustomerPicker picker)
		{
			Prometheus.TrackEvent("(ADMIN) Page: \"Scan Customer Qr-Code\" visited (QRScannerPage)");
			var overlay = new QrCodeOverlay(Strings.Get("inquadra_qr"));

			var scanPage = new QRScannerPage(overlay);
			scanPage.BackgroundColor = Color.Black;

			scanPage.OnScanResult += (result) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// The scanner page is removed first, so the lookup and any page pushed
					// afterwards start from the page that opened it.
					ControllerPage.PopBack();


					var resultText = result.Text;

					Action<ClientiHttpResponse> allTheStuff = async (obj) =>
					{
						// Only the first customer in the response is used; an empty or null list
						// shows the not-found error.
						if (obj.clienti != null && obj.clienti.Count > 0)
						{
							var cliente = obj.clienti[0];
							// Visualizzare scheda cliente

							string nome = cliente.nome + " " + cliente.cognome;
							if (String.IsNullOrWhiteSpace(nome))
							{
								nome = cliente.email;
							}

							if (String.IsNullOrWhiteSpace(nome))
							{
								nome = Strings.Get("cliente_no_name");
							}

							nome = nome + "\n(" + cliente.nome_attivita + ")";

							if (picker == null)
							{
								CustomerModCheckCreditPage page = new CustomerModCheckCreditPage(cliente);
								await ControllerPage.PushNewPage(page);
							}
							else
							{
								// With a picker one more page is popped, returning to the screen
								// that owns the picker, before the customer is set on it.
								ControllerPage.PopBack();
								picker.selectedCliente = cliente;
							}
							return;
						}
						else
						{
							await Prometheus.DisplayError(Strings.Get("cliente_no_found"));
						}
					};

					LoadCustomerByCustomerCode(resultText, allTheStuff);
				});
				// Scanning stops right after the first result is queued, so later frames do not
				// start more lookups.
				scanPage.IsScanning = false;
			};

			scanPage.Disappearing += (sender, e) =>
			{
				// Leaving the scanner by any route stops the overlay's progress animation.
				overlay.AbortProgression = true;
			};

			ControllerPage.PushNewPage(scanPage);
		}

		/// <summary>
		/// Looks up customers by the scanned code; the loading flag is cleared on both result and
		/// error, and the callback runs only when Success is 1, otherwise the server error is
		/// shown.
		/// </summary>
		public static void LoadCustomerByCustomerCode(string customerCode, Action<ClientiHttpResponse> continueWith)
		{
			Prometheus.AppIsLoading = true;
			var http = new HttpHelper();
			Dictionary<string, string> dictionary = new Dictionary<string, string> 
			{
				{ "customer_code", customerCode }
			};

			http.Get<ClientiHttpResponse>("api_azienda_clienti_v2.php", dictionary, null, true);
			http.OnResult += (sender, e) =>
			{
				var httpArgs = (HttpHelperEventArgs<ClientiHttpResponse>)e;
				ClientiHttpResponse obj = httpArgs.response;

				Prometheus.AppIsLoading = false;
				if (obj.Success == 1)
				{
					continueWith?.Invoke(obj);

					return;
				}
				else
				{
					Prometheus.DisplayError(obj.Error);
					return;
				}
			};

			http.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Same flow as the code lookup but keyed by customer id and activity id, against the same
		/// endpoint.
		/// </summary>
		public static void LoadCustomerById(string customerId, string idAttivita, Action<ClientiHttpResponse> continueWith)
		{
			Prometheus.AppIsLoading = true;
			var http = new HttpHelper();

			Dictionary<string, string> dictionary = new Dictionary<string, string>
			{
				{ "customer_id", customerId },
				{ "customer_id_attivita", idAttivita }
			};
			http.Get<ClientiHttpResponse>("api_azienda_clienti_v2.php", dictionary, null, true);
			
			http.OnResult += (sender, e) =>
			{
				var httpArgs = (HttpHelperEventArgs<ClientiHttpResponse>)e;
				ClientiHttpResponse obj = httpArgs.response;

				Prometheus.AppIsLoading = false;
				if (obj.Success == 1)
				{
					continueWith?.Invoke(obj);

					return;
				}

				Prometheus.DisplayError(obj.Error);
			};

			http.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Scans a product QR code; only text containing "/qr_code/" is accepted, and the part
		/// after its first occurrence is the product code, e.g. "x/qr_code/P12" gives "P12", while
		/// empty or other text shows the invalid-QR error.
		/// </summary>
		public static void HandleScanProductCode(string idAttivita, Action<AdminChooseProductsHttpResponse> continueWith)
		{
			var overlay = new QrCodeOverlay(Strings.Get("inquadra_qr_prodotto"));

			var scanPage = new QRScannerPage(overlay);
			scanPage.BackgroundColor = Color.Black;

			scanPage.OnScanResult += (result) =>
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
				{

					ControllerPage.PopBack();

					if (!String.IsNullOrWhiteSpace(result.Text))
					{
						// Capire tipo di qr code
						if (result.Text.Contains("/qr_code/"))
						{
							var array = result.Text.Split(new string[] { "/qr_code/" }, StringSplitOptions.None);
							if (array.Length > 1)
							{
								LoadProductByCode(array[1], idAttivita, continueWith);

								return;
							}
						}

						Prometheus.DisplayError(Strings.Get("qr_no_valido"));
						return;
					}
					else
					{
						Prometheus.DisplayError(Strings.Get("qr_no_valido"));
						return;
					}
				});
				scanPage.IsScanning = false;
			};

			scanPage.Disappearing += (sender, e) =>
			{
				overlay.AbortProgression = true;
			};

			ControllerPage.PushNewPage(scanPage);
		}

		/// <summary>
		/// Fetches orderable products for the code within the chosen activity; the callback runs
		/// only when Success is 1, otherwise the server error is shown.
		/// </summary>
		public static void LoadProductByCode(string prodCode, string idAttivita, Action<AdminChooseProductsHttpResponse> continueWith)
		{
			Prometheus.AppIsLoading = true;
			var http = new HttpHelper();

			Dictionary<string, string> dictionary = new Dictionary<string, string>
			{
				{ "product_code", prodCode },
				{"selected_activity_id", idAttivita}
			};
			http.Get<AdminChooseProductsHttpResponse>("api_azienda_get_ordinable_products.php", dictionary, null, true);
			http.OnResult += (sender, e) =>
			{
				var httpArgs = (HttpHelperEventArgs<AdminChooseProductsHttpResponse>)e;
				AdminChooseProductsHttpResponse obj = httpArgs.response;

				Prometheus.AppIsLoading = false;
				if (obj.Success == 1)
				{
					continueWith?.Invoke(obj);

					return;
				}

				Prometheus.DisplayError(obj.Error);
			};

			http.OnError += (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(e);
			};
		}
	}

	/// <summary>
	/// Describes one dashboard tile: caption, icon glyph and tap action, which LoadView turns into
	/// an AdminItem.
	/// </summary>
	public class AdminItemObject
	{
		public string Text { get; set; }
		public string FAIcon { get; set; }
		public Action TapAction { get; set; }

		public AdminItemObject(string text, string faIcon, Action tapAction)
		{
			this.Text = text;
			this.FAIcon = faIcon;
			this.TapAction = tapAction;
		}
	}
}
