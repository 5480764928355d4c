/*
 * Renders one stay period of a QuataRel record as a Xamarin.Forms view. The constructor formats
 * the period's date range, then reads "0"/"1" string flags on the period and the record, plus the
 * current user, to show or hide labels and buttons for payment, cleaning, questionnaire, guest
 * check-in and checkout. When the period has a note, it also builds a photo grid and one detail
 * grid per guest, and taps on these open a gallery or a guest editor. The action handlers either
 * open a modal editor or send a confirmation GET to api_quatarel.php, toggling FromPage.IsLoading
 * meanwhile. After a success or a closed modal they raise ItemRefreshed; nothing here recomputes
 * visibility after construction.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Valsaria.UI.Themes;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Valsaria.UI.Pages;
using Prometheus.Core.Entities;
using Prometheus.Media;
using Prometheus.Product;
using Prometheus.Navigation;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class QuataRelPeriodo : ContentView
	{
		/// <summary>
		/// The period being shown; its id goes into every request and into the modal editors opened
		/// from this view.
		/// </summary>
		public Periodi CurrentPeriodo { get; set; }
		/// <summary>
		/// Owning page, used only to switch its IsLoading indicator on and off around the
		/// confirmation requests.
		/// </summary>
		QuataRelPage FromPage { get; set; }
		/// <summary>
		/// The record this period belongs to; its tipo_quatarel and id_cohost1 decide which actions
		/// the user may take, and its id is sent as id_prenotazioni_prodotti.
		/// </summary>
		QuataRel Quatarel { get; set; }

        /// <summary>
        /// Raised with this view as sender after a confirmed action succeeds or an editor closes;
        /// each raise is null-checked, so with no subscriber nothing happens.
        /// </summary>
        public EventHandler ItemRefreshed { get; set; }

		public QuataRelPeriodo(Periodi periodo, QuataRel quatarel, QuataRelPage fromPage)
		{
			InitializeComponent();

			this.CurrentPeriodo = periodo;
			this.FromPage = fromPage;
			this.Quatarel = quatarel;

			string formatString = "dd/MM/yyyy";

			// DateTime.Parse throws on a null or unparseable dal or al, so the view cannot be
			// built for such a period.
			var dal = DateTime.Parse(this.CurrentPeriodo.dal);
			var al = DateTime.Parse(this.CurrentPeriodo.al);

			// Both ends are shown as day/month/four-digit year joined by " - ".
			this.PeriodoLbl.Text = dal.ToString(formatString) + " - " + al.ToString(formatString);

			// Only the unpaid case sets text; for any other pagato value the label keeps whatever
			// the markup gives it.
			if(this.CurrentPeriodo.pagato == "0") {
				this.PagatoLbl.Text = "EVENTO DA PAGARE";
			}

			// Three-way cleaning status: done, allowed but not yet done, or hidden when cleaning
			// does not apply to this period.
			if(this.CurrentPeriodo.pulizie == "1") {
				this.PulizieLbl.IsVisible = true;
				this.PulizieLbl.Text = "Pulizie effettuate";
            } else if(this.CurrentPeriodo.can_pulizie == "1") {
				this.PulizieLbl.IsVisible = true;
				this.PulizieLbl.Text = "Pulizie NON ancora effettuate";
			} else {
				this.PulizieLbl.IsVisible = false;
			}

			// The cleaning button needs all five conditions at once; consegna_chiavi is
			// null-checked first so reading conferma_consegna cannot throw when there is no key
			// handover record.
			if (this.CurrentPeriodo.pulizie == "0" && this.Quatarel.tipo_quatarel == "COHOST1" && this.Quatarel.consegna_chiavi != null && this.Quatarel.consegna_chiavi.conferma_consegna == "1" && this.CurrentPeriodo.can_pulizie == "1") {
				this.PulizieButton.IsVisible = true;
			} else {
				this.PulizieButton.IsVisible = false;
			}

			// Runs after the blocks above and overrides them: when cohost1 and the client are the
			// same id, both cleaning controls are hidden whatever was decided before.
			if(this.Quatarel.id_cohost1 == this.Quatarel.id_cliente) {
				this.PulizieButton.IsVisible = false;
				this.PulizieLbl.IsVisible = false;
			}

			// A non-blank note switches the view to its filled-in state: note, photos and guests
			// are shown and the questionnaire button is hidden.
			if(!string.IsNullOrWhiteSpace(this.CurrentPeriodo.note)) {
				this.QuestionarioLbl.IsVisible = true;
				this.NoteLbl.IsVisible = true;

				this.NoteLbl.Text = this.CurrentPeriodo.note;

				this.FotoLbl.IsVisible = true;
				this.FotoStk.IsVisible = true;

				this.QuestionarioButton.IsVisible = false;

				// Photos are laid out four per row in Auto columns, with a fifth Star column
				// taking up the leftover width.
				if (this.CurrentPeriodo.foto != null && this.CurrentPeriodo.foto.Count > 0) {
					int currRow = 0;
					int currCol = 0;
					Grid grid = new Grid {
						VerticalOptions = LayoutOptions.End,
						ColumnSpacing = 10,
						Padding = new Thickness(10)
					};

					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

					grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

					// A new row is added just before the fifth, ninth, and later photos; with six
					// photos, row 0 holds columns 0 to 3 and row 1 holds columns 0 and 1.
					foreach (var item in this.CurrentPeriodo.foto) {
						if (currCol > 3) {
							grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
							currRow++;
							currCol = 0;
						}

						Xamarin.Forms.Image img = new Xamarin.Forms.Image {
							Source = item.Preview
						};

						var tapGestureRecognizer = new TapGestureRecognizer();
						// Every thumbnail opens the gallery with the whole photo list of the
						// period, not just the tapped image.
						tapGestureRecognizer.Tapped += async (object sender, EventArgs args) => {
							var themedPage = Instantiator.GetThemedPage<GalleryPage>(this.CurrentPeriodo.foto);
							await ControllerPage.OpenModalPage(themedPage);
						};
						tapGestureRecognizer.NumberOfTapsRequired = 1;
						img.GestureRecognizers.Add(tapGestureRecognizer);

						grid.Children.Add(img, currCol, currRow);
						currCol++;
					}


					this.FotoStk.Children.Add(grid);
				}

				// Guests are handled only inside the note branch; the two branches without a note
				// leave OspitiLbl and OspitiStk at their markup visibility.
				if (this.CurrentPeriodo.ospiti != null && this.CurrentPeriodo.ospiti.Count > 0) {
					this.OspitiLbl.IsVisible = true;
					this.OspitiStk.IsVisible = true;

					foreach (var ospite in this.CurrentPeriodo.ospiti) {
						// One grid per guest: a label column and a value column in a 1 to 1.5
						// width ratio, eight Auto rows for seven fixed fields plus an optional
						// document row.
						Grid grid = new Grid {
							VerticalOptions = LayoutOptions.Start,
							ColumnSpacing = 10,
							Padding = new Thickness(10),
							Margin = new Thickness(0, 0, 0, 20)
						};

						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
						grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


						// The font family is chosen per platform; on any platform other than iOS
						// and Android it is null, so the default font is used.
						Label lbl = new Label() { Text = "Nome: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 0);

						lbl = new Label() { Text = ospite.nome + " " + ospite.cognome, FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 0);


						lbl = new Label() { Text = "Data di nascita: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 1);

						formatString = "dd/MM/yyyy";
						// Each guest's dob is parsed the same way as the period dates and throws
						// if it cannot be parsed.
						var date = DateTime.Parse(ospite.dob);
						lbl = new Label() { Text = date.ToString(formatString), FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 1);

						lbl = new Label() { Text = "Sesso: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 2);

						lbl = new Label() { Text = ospite.sesso, FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 2);


						lbl = new Label() { Text = "Nazionalità: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 3);

						lbl = new Label() { Text = ospite.nazionalita, FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 3);

						lbl = new Label() { Text = "Tipo documento: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 4);

						lbl = new Label() { Text = ospite.tipo_documento, FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 4);


						lbl = new Label() { Text = "N. documento: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 5);

						lbl = new Label() { Text = ospite.n_documento, FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 5);


						lbl = new Label() { Text = "Rilasciato da: ", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
						grid.Children.Add(lbl, 0, 6);

						lbl = new Label() { Text = ospite.rilasciato_da, FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						grid.Children.Add(lbl, 1, 6);

						// The document row, row 7, is added only when the guest has at least one
						// document photo; otherwise that Auto row stays empty.
						if(ospite.foto_documento != null && ospite.foto_documento.Count > 0) {
							lbl = new Label() { Text = "Foto documento", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null, FontSize = 12 };
							grid.Children.Add(lbl, 0, 7);

							lbl = new Label() { Text = "Apri Documento", FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Bold" : (Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null, FontSize = 12 };
						
							var docGestureRecognizer = new TapGestureRecognizer();
							// The lambda captures the loop variable ospite, which C# gives a fresh
							// copy each iteration, so every label opens its own guest's photos.
							docGestureRecognizer.Tapped += async (object sender, EventArgs args) => {
								var themedPage = Instantiator.GetThemedPage<GalleryPage>(ospite.foto_documento);
								await ControllerPage.OpenModalPage(themedPage);
							};
							docGestureRecognizer.NumberOfTapsRequired = 1;
							lbl.GestureRecognizers.Add(docGestureRecognizer);

							grid.Children.Add(lbl, 1, 7);
						}

						// Same permission gate as the check-in button below: a COHOST1 record, or
						// the current user being cohost1, together with can_checkin "1" makes the
						// whole guest grid tappable to edit that guest.
						if (this.Quatarel.tipo_quatarel == "COHOST1" || this.Quatarel.id_cohost1 == Configs.GetCurrentUser().id) {
							if (this.CurrentPeriodo.can_checkin == "1") {
								var editGestureRecognizer = new TapGestureRecognizer();
								editGestureRecognizer.Tapped += async (object sender, EventArgs args) => {
									// The lambda is async but awaits nothing; ApriCheckin is async
									// void, so the tap handler returns before the editor is open.
									this.ApriCheckin(ospite);
								};
								editGestureRecognizer.NumberOfTapsRequired = 1;
								grid.GestureRecognizers.Add(editGestureRecognizer);
							}
						}

						this.OspitiStk.Children.Add(grid);
					}

				} else {
					this.OspitiLbl.IsVisible = false;
					this.OspitiStk.IsVisible = false;
				}

			} else if (this.Quatarel.tipo_quatarel == "COHOST1" && this.CurrentPeriodo.can_pulizie == "1") {
				this.QuestionarioLbl.IsVisible = false;
				this.NoteLbl.IsVisible = false;
				this.FotoLbl.IsVisible = false;
				this.FotoStk.IsVisible = false;

				this.QuestionarioButton.IsVisible = true;
			} else {
				this.QuestionarioLbl.IsVisible = false;
				this.NoteLbl.IsVisible = false;
				this.FotoLbl.IsVisible = false;
				this.FotoStk.IsVisible = false;

				this.QuestionarioButton.IsVisible = false;
			}

			// Hidden first, so it is shown only in the one branch below where guests already
			// exist.
			this.CheckinConfermaButton.IsVisible = false;

			// With no guests the button reads "Check-in"; with one or more it reads "Nuovo Ospite"
			// and the confirm button appears beside it.
			if (this.Quatarel.tipo_quatarel == "COHOST1" || this.Quatarel.id_cohost1 == Configs.GetCurrentUser().id) {
				if (this.CurrentPeriodo.can_checkin == "1") {
                    if (this.CurrentPeriodo.ospiti == null || this.CurrentPeriodo.ospiti.Count == 0) {
						this.CheckinButton.Text = "Check-in";
					} else {
						this.CheckinButton.Text = "Nuovo Ospite";
						this.CheckinConfermaButton.IsVisible = true;
					}

					this.CheckinButton.IsVisible = true;
				} else {
					this.CheckinButton.IsVisible = false;
				}
			} else {
				this.CheckinButton.IsVisible = false;
			}

			// Checkout uses the same user gate as check-in but its own can_checkout flag.
			if (this.Quatarel.tipo_quatarel == "COHOST1" || this.Quatarel.id_cohost1 == Configs.GetCurrentUser().id) {
				if (this.CurrentPeriodo.can_checkout == "1") {
					this.CheckoutButton.IsVisible = true;
				} else {
					this.CheckoutButton.IsVisible = false;
				}
			} else {
				this.CheckoutButton.IsVisible = false;
			}

			// The checkout label depends only on the period's checkout flag, not on who the user
			// is.
			if(this.CurrentPeriodo.checkout == "1") {
				this.CheckoutLbl.IsVisible = true;

			} else {
				this.CheckoutLbl.IsVisible = false;
			}
		}

		/// <summary>
		/// Opens the guest editor with no guest, that is, for inserting new guests.
		/// </summary>
		async void CheckinAction(object? sender, EventArgs e)
		{
			this.ApriCheckin();
		}

		/// <summary>
		/// Opens QuataRelCheckin as a modal inside a themed navigation page; a null ospite means
		/// insert, a given one means edit, which is reflected only in the title.
		/// </summary>
		async void ApriCheckin(Ospite? ospite = null)
		{
			var title = "Inserisci gli Ospiti";
			if(ospite != null) {
				title = "Modifica Ospite";
			}

			var themedPage = new QuataRelCheckin(this.CurrentPeriodo.id, ospite) { Title = title };

			themedPage.isModal = true;
			// Closing the editor raises ItemRefreshed, so the owner can reload the period and its
			// guests.
			themedPage.OnModalClosed += (object? sender1, EventArgs e1) => {
				if(this.ItemRefreshed != null)
					this.ItemRefreshed(this, new EventArgs());
			};
			// The editor can ask for another empty editor; this opens a fresh modal through the
			// same method, without a guest.
			themedPage.OnNewOne += (object? sender1, EventArgs e1) => {
				this.ApriCheckin();
			};
			// Bar colours come from the first entries of the configured main and text colour
			// lists.
			var navPage = new Valsaria.UI.Pages.NavigationPage(themedPage);
			navPage.BarBackgroundColor = Configs.MainColors[0];
			navPage.BarTextColor = Configs.TextColors[0];
			// The close button raises ItemRefreshed first, then, on the main thread, clears the
			// custom controller page before closing the modal, so the hardware back handler no
			// longer points at the page being closed.
			navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () => {
				if (this.ItemRefreshed != null)
					this.ItemRefreshed(this, new EventArgs());

					Device.BeginInvokeOnMainThread(() => {
						// Manually remove CustomControllerPage
						ControllerPage.ResetCustomControllerPage();
						ControllerPage.CloseModalPage();
					});
			}));
			// The custom controller page is set only after the modal has finished opening, so
			// hardware back acts on this navigation page.
			await ControllerPage.OpenModalPageAsync(navPage);

			// Set CustomControllerPage to catch Hardware back action
			ControllerPage.SetCustomControllerPage(navPage);
		}

		/// <summary>
		/// Same modal pattern as ApriCheckin, for the questionnaire of this period; here the close
		/// button does not raise ItemRefreshed itself, only the page's OnModalClosed does.
		/// </summary>
		async void QuestionarioAction(object? sender, EventArgs e)
		{
			var themedPage = new QuataRelQuestionario(this.CurrentPeriodo.id) { Title = "Compila il questionario" };

			themedPage.isModal = true;
			themedPage.OnModalClosed += (object? sender1, EventArgs e1) => {
				if (this.ItemRefreshed != null)
					this.ItemRefreshed(this, new EventArgs());
			};
			var navPage = new Valsaria.UI.Pages.NavigationPage(themedPage);
			navPage.BarBackgroundColor = Configs.MainColors[0];
			navPage.BarTextColor = Configs.TextColors[0];
			navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () => {
				Device.BeginInvokeOnMainThread(() => {
					// Manually remove CustomControllerPage
					ControllerPage.ResetCustomControllerPage();
					ControllerPage.CloseModalPage();
				});
			}));
			await ControllerPage.OpenModalPageAsync(navPage);

			// Set CustomControllerPage to catch Hardware back action
			ControllerPage.SetCustomControllerPage(navPage);
		}

		/// <summary>
		/// Asks for confirmation; on cancel nothing is sent. On confirm it sends action
		/// pulizie_conferma with the record id, record type and period id, and waits for the result
		/// through the helper's events.
		/// </summary>
		async void PulizieAction(object? sender, EventArgs e)
		{
			if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Confirm"), "Confermi l'operazione?", global::Prometheus.Resources.Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Success)) {
				this.FromPage.IsLoading = true;
				var parameters = new Dictionary<string, string>();
				parameters["action"] = "pulizie_conferma";
				parameters["id_prenotazioni_prodotti"] = this.Quatarel.id;
				parameters["tipo_quatarel"] = this.Quatarel.tipo_quatarel;
				parameters["id_periodo"] = this.CurrentPeriodo.id;

				var httpHelper = new HttpHelper();
				httpHelper.Get<Valsaria.Utils.HttpResponse>("api_quatarel.php", parameters, null, true);
				httpHelper.OnResult += async (object? sender1, EventArgs e1) => {
					var evtArgs = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e1;
					var response = evtArgs.response;
					// Success is read as the integer 1; any other value shows the server's Error
					// text. IsLoading is cleared on both paths and in OnError, so the indicator
					// never stays on after a reply or a failure.
					if (response.Success == 1) {
						this.FromPage.IsLoading = false;
						if (this.ItemRefreshed != null)
							this.ItemRefreshed(this, new EventArgs());
					} else {
						this.FromPage.IsLoading = false;
						await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
					}
				};
				// Transport or parsing failures end here and show a generic error instead of the
				// server message.
				httpHelper.OnError += async (object? sender1, Exception e1) => {
					this.FromPage.IsLoading = false;
					await Prometheus.DisplayUnknownError(e1);
				};
			}
		}

		/// <summary>
		/// Same request flow as PulizieAction with action checkin_conferma; on success
		/// ItemRefreshed lets the owner rebuild this view with the new period state.
		/// </summary>
		async void CheckinConfermaAction(object? sender, EventArgs e)
		{
			if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Confirm"), "Confermi l'operazione?", global::Prometheus.Resources.Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Success)) {
				this.FromPage.IsLoading = true;
				var parameters = new Dictionary<string, string>();
				parameters["action"] = "checkin_conferma";
				parameters["id_prenotazioni_prodotti"] = this.Quatarel.id;
				parameters["tipo_quatarel"] = this.Quatarel.tipo_quatarel;
				parameters["id_periodo"] = this.CurrentPeriodo.id;

				var httpHelper = new HttpHelper();
				httpHelper.Get<Valsaria.Utils.HttpResponse>("api_quatarel.php", parameters, null, true);
				httpHelper.OnResult += async (object? sender1, EventArgs e1) => {
					var evtArgs = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e1;
					var response = evtArgs.response;
					if (response.Success == 1) {
						this.FromPage.IsLoading = false;
						if (this.ItemRefreshed != null)
							this.ItemRefreshed(this, new EventArgs());
					} else {
						this.FromPage.IsLoading = false;
						await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
					}
				};
				httpHelper.OnError += async (object? sender1, Exception e1) => {
					this.FromPage.IsLoading = false;
					await Prometheus.DisplayUnknownError(e1);
				};
			}
		}

		/// <summary>
		/// Same request flow again with action checkout_conferma; only the action value differs
		/// from the other two confirmations.
		/// </summary>
		async void CheckoutConfermaAction(object? sender, EventArgs e)
		{
			if (await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Confirm"), "Confermi l'operazione?", global::Prometheus.Resources.Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Success)) {
				this.FromPage.IsLoading = true;
				var parameters = new Dictionary<string, string>();
				parameters["action"] = "checkout_conferma";
				parameters["id_prenotazioni_prodotti"] = this.Quatarel.id;
				parameters["tipo_quatarel"] = this.Quatarel.tipo_quatarel;
				parameters["id_periodo"] = this.CurrentPeriodo.id;

				var httpHelper = new HttpHelper();
				httpHelper.Get<Valsaria.Utils.HttpResponse>("api_quatarel.php", parameters, null, true);
				httpHelper.OnResult += async (object? sender1, EventArgs e1) => {
					var evtArgs = (Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e1;
					var response = evtArgs.response;
					if (response.Success == 1) {
						this.FromPage.IsLoading = false;
						if (this.ItemRefreshed != null)
							this.ItemRefreshed(this, new EventArgs());
					} else {
						this.FromPage.IsLoading = false;
						await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
					}
				};
				httpHelper.OnError += async (object? sender1, Exception e1) => {
					this.FromPage.IsLoading = false;
					await Prometheus.DisplayUnknownError(e1);
				};
			}
		}
	}
}
