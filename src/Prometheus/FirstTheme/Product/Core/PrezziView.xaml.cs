/*
 * Shows a product variant's quantity pickers, availability and price breakdown, and keeps them in
 * step with the server. Assigning CurrentVariante redraws everything through LoadView. LoadData
 * posts the current quantities, dates, options and booking selections with action get_giacenza,
 * then assigns the returned variant back through CurrentVariante, so each successful reply redraws
 * the view. Every quantity change, whether from the buttons or the popups, ends in LoadData. The
 * reply also sets MaxQuantita, which bounds later increments. When a NewBookPage is attached,
 * replies push umbrellas, operators, time slots and periods to it, and the view reports its own
 * visibility to that page.
 */
using Prometheus.Admin.Reservation;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Popups;
using Prometheus.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class PrezziView : ContentView
	{
		/// <summary>
		/// Quantity sent as "qta". The remove button never takes it below 1, and in booking mode it
		/// is kept no higher than QtaPrenotazione.
		/// </summary>
		public int Quantita { get; set; } = 1;
		/// <summary>
		/// Total booking quantity. It is sent as "qta_prenotazione" only when VisQtaPrenotazione is
		/// set.
		/// </summary>
		public int QtaPrenotazione { get; set; } = 1;
		/// <summary>
		/// Stays -1 until the first successful reply, then becomes the sent quantity plus the
		/// remaining stock; for example qta 2 and giacenza 3 give 5.
		/// </summary>
		private int MaxQuantita { get; set; } = -1;
		/// <summary>
		/// True while the red error label replaces the content. Changes of this flag decide when
		/// ContentChanged is raised.
		/// </summary>
		private bool errorDisplayed = false;
		/// <summary>
		/// Blocks further period taps until the refetch a tap started has returned or failed.
		/// </summary>
		private bool IsLoadingPeriodi { get; set; }
		private ProdottoVariante _currentVariante { get; set; }
		private NewBookPage _newbookpage { get; set; }

		public DateTime? SelectedStartingDate { get; set; }
		public DateTime? SelectedEndingDate { get; set; }

		/// <summary>
		/// Periods from the last reply. Their check flags, toggled by taps, are sent back as JSON
		/// under the "periodiNot" filter.
		/// </summary>
		public List<Periodi> PeriodiSos { get; set; }

		public String Metodo { get; set; } = "";
		/// <summary>
		/// Raised when the view switches between the error label and the normal content, and after
		/// the first reply when a booking page is attached.
		/// </summary>
		public EventHandler ContentChanged { get; set; }
		public string IdFascia { get; set; }
		public string IdSede { get; set; }
		public string Operatori { get; set; }
		public string Ombrelloni { get; set; }
		public List<ReservationOmbrellone> OmbrelloniSelect { get; set; }
		/// <summary>
		/// Both additional-price values are sent with any comma turned into a dot, so a
		/// comma-decimal culture still yields a dot decimal.
		/// </summary>
		public double PrezzoAggiuntivo { get; set; }
		public double PrezzoAggiuntivoComplessivo { get; set; }
		/// <summary>
		/// Payment-method cost. It is shown with the Metodo label only when above zero, and is then
		/// added to the amount due.
		/// </summary>
		public double CostoMetodo { get; set; }

		/// <summary>
		/// Sent as one string with a trailing comma, for example ["3","7"] becomes "3,7,".
		/// </summary>
		public List<string> SelectedOptions = new List<string>();
		public bool VisQtaPrenotazione { get; set; }

		/// <summary>
		/// Every assignment redraws the view, even when the same instance is assigned again.
		/// </summary>
		public ProdottoVariante CurrentVariante
		{
			get => _currentVariante;

			set
			{
				_currentVariante = value;
				LoadView();
			}
		}

		private global::Prometheus.Core.Entities.Product CurrentProdotto { get; set; }
		private string IdImmobile { get; set; }
		/// <summary>
		/// Each flag stays false while its quantity popup is open, so a second tap cannot open
		/// another popup.
		/// </summary>
		private bool ApriQta = true;
		private bool ApriQtaPrenotazione = true;

		public PrezziView(ProdottoVariante currentVariante, global::Prometheus.Core.Entities.Product currentProdotto, NewBookPage page = null, bool qtaPrenotazione = false)
		{
			InitializeComponent();
			AddBtn.Text = "\uF055";
			RemoveBtn.Text = "\uF056";
			AddPrenotazioneBtn.Text = "\uF055";
			RemovePrenotazioneBtn.Text = "\uF056";

			CurrentProdotto = currentProdotto;
			_newbookpage = page;
			VisQtaPrenotazione = qtaPrenotazione;
			// Assigning through the property runs LoadView, so CurrentProdotto, the page and the
			// booking flag must already be set before this line.
			CurrentVariante = currentVariante;

			// IdImmobile is only read by LoadData, so it must be set before the LoadData call
			// below.
			if (_newbookpage != null)
			{
				IdImmobile = _newbookpage.IdImmobile;
			}

			MessageView.BackgroundColor = Color.FromHex("#7f6560").MultiplyAlpha(.2);
			MessageGift.IsVisible = false;

			if(!string.IsNullOrWhiteSpace(currentVariante.message_gift))
			{
				MessageGift.IsVisible = true;
				MessageGift.Text = currentVariante.message_gift;
			}


			// When availability is checked, stock is fetched at once. Otherwise MaxQuantita stays
			// -1 until a quantity change triggers LoadData.
			if (currentVariante.verifica_disponibilita == "1")
			{
				LoadData();
			}
		}

		/// <summary>
		/// Opens the quantity popup. In booking mode the popup is capped by QtaPrenotazione instead
		/// of the stock.
		/// </summary>
		public void HandleQtaSelection()
		{
			if (!ApriQta) return;

			ApriQta = false;

			int giacenza = MaxQuantita;

			if(VisQtaPrenotazione)
			{
				giacenza = QtaPrenotazione;
			}

			// When availability isn't checked outside booking mode, -1 is passed instead of a
			// stock figure. -1 is also MaxQuantita's value before any server response.
			if (_currentVariante.verifica_disponibilita == "0" && !VisQtaPrenotazione)
			{
				giacenza = -1;
			}

			String image = "";

			if (CurrentProdotto.Images != null && CurrentProdotto.Images.Count > 0)
			{
				image = CurrentProdotto.Images[0].Preview;
			}

			IPopup popUpToRegister = new QtaPopUp(CurrentProdotto.QuantityLabel, giacenza, image).GetThemedPopup();
			popUpToRegister.isBlocking = false;
			((IPopupHelper)Application.Current).RegisterPopup(popUpToRegister);

			var result = popUpToRegister;

			// The popup returns the chosen number as text in UUID. An empty value means it was
			// closed without a choice, and int.Parse throws if the text is not numeric.
			result.OnDismiss += (s, a) =>
			{
				if (!String.IsNullOrWhiteSpace(popUpToRegister.UUID))
				{
					Quantita = int.Parse(popUpToRegister.UUID);
					LoadData();
				}

				// Reset whether or not a value was chosen, so the label can be tapped again.
				ApriQta = true;
			};
		}

		/// <summary>
		/// Opens the popup for the total booking quantity, capped by MaxQuantita unless
		/// availability is not checked.
		/// </summary>
		public void HandleQtaPrenotazioneSelection()
		{
			if (!ApriQtaPrenotazione) return;

			ApriQtaPrenotazione = false;

			int giacenza = MaxQuantita;

			if (_currentVariante.verifica_disponibilita == "0")
			{
				giacenza = -1;
			}

			String image = "";

			if (CurrentProdotto.Images != null && CurrentProdotto.Images.Count > 0)
			{
				image = CurrentProdotto.Images[0].Preview;
			}

			IPopup popUpToRegister = new QtaPopUp(Strings.Get("quantita_totale_prenotazione") + " (" + CurrentVariante.dicitura_quantita + "):", giacenza, image).GetThemedPopup();
			popUpToRegister.isBlocking = false;
			((IPopupHelper)Application.Current).RegisterPopup(popUpToRegister);

			var result = popUpToRegister;

			result.OnDismiss += (s, a) =>
			{
				if (!String.IsNullOrWhiteSpace(popUpToRegister.UUID))
				{
					QtaPrenotazione = int.Parse(popUpToRegister.UUID);
					// Keeps the item quantity within the booking total; for example Quantita 5
					// drops to 3 when the total becomes 3.
					if (Quantita > QtaPrenotazione)
						Quantita = QtaPrenotazione;

					LoadData();
				}

				ApriQtaPrenotazione = true;
			};
		}

		/// <summary>
		/// Rebuilds the visible rows from CurrentVariante and the local quantities and costs. If
		/// the variant reports a stock error, a red label replaces the whole content instead.
		/// </summary>
		private void LoadView()
		{
			if (!CurrentVariante.giacenza_reale.check)
			{
				this.Content = new Label()
				{
					Text = CurrentVariante.giacenza_reale.error,
					TextColor = Color.Red,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				this.IsVisible = true;
				// ContentChanged fires only on entering the error state, not on each repeated
				// error redraw.
				if (!errorDisplayed) ContentChanged?.Invoke(this, new EventArgs());
				errorDisplayed = true;
				return;
			}

			// Puts back the normal layout in case an earlier call swapped in the error label.
			this.Content = ViewContent;

			// Set by every section that shows something. If nothing is shown, the whole view is
			// hidden.
			var building = false;

			if (CurrentVariante.quantita == "1")
			{
				QuantityView.IsVisible = true;
				QuantityPrenotazioneView.IsVisible = VisQtaPrenotazione;

				QuantitaDicitura.Text = CurrentVariante.dicitura_quantita;
				QuantitaLbl.Text = Quantita.ToString();

				QuantitaPrenotazioneDicitura.Text = Strings.Get("quantita_totale_prenotazione") + " (" + CurrentVariante.dicitura_quantita + "):";
				QuantitaPrenotazioneLbl.Text = QtaPrenotazione.ToString();

				building = true;  
			} else
			{
				QuantityView.IsVisible = false;
				QuantityPrenotazioneView.IsVisible = false;
			}

			var tapGestureRecognizer = new TapGestureRecognizer();
			// Tapping the quantity label opens the picker popup.
			tapGestureRecognizer.Tapped += (sender, args) =>
			{
				HandleQtaSelection();
			};
			tapGestureRecognizer.NumberOfTapsRequired = 1;
			QuantitaLbl.GestureRecognizers.Add(tapGestureRecognizer);

			if (VisQtaPrenotazione)
			{
				var tapGestureRecognizer2 = new TapGestureRecognizer();
				tapGestureRecognizer2.Tapped += (sender, args) =>
				{
					HandleQtaPrenotazioneSelection();
				};
				tapGestureRecognizer2.NumberOfTapsRequired = 1;
				QuantitaPrenotazioneLbl.GestureRecognizers.Add(tapGestureRecognizer2);
			}

			if (CurrentVariante.verifica_disponibilita == "1")
			{
				GiacenzaLbl.IsVisible = false;
				GiacenzaTxt.IsVisible = true;
				GiacenzaTxt.Text = String.Format("{0}", Strings.Get("DispImmediata"));
				GiacenzaTxt.TextColor = Color.Green;

				building = true;
			}
			else
			{
				GiacenzaLbl.IsVisible = false;
				GiacenzaTxt.IsVisible = false;
			}

			// The unit price appears only for non-"normal" price types with a nonzero unit value.
			if (CurrentVariante.prezzo_reale.tipo != "normal" && CurrentVariante.prezzo_reale.unitario != 0)
			{
				//prezzo unitario
				UnitPriceLbl.IsVisible = true;
				UnitPriceTxt.IsVisible = true;
				UnitPriceLbl.Text = Prometheus.NumberFormat(Strings.Get("UnitPrice"));
				UnitPriceTxt.Text = Prometheus.NumberFormat(CurrentVariante.prezzo_reale.unitario) + " " + CurrentVariante.dicitura_prezzo;
				UnitPriceTxt.TextColor = Configs.MainColors[0];
				building = true;
			}
			else
			{
				UnitPriceLbl.IsVisible = false;
				UnitPriceTxt.IsVisible = false;
			}

			//anticipo
			if (CurrentVariante.prezzo_reale.tipo == "giacenza")
			{
				AnticipoLbl.IsVisible = true;
				Anticipotxt.IsVisible = true;
				AnticipoLbl.Text = String.Format("{0}:", Strings.Get("Anticipation"));
				Anticipotxt.Text = Prometheus.NumberFormat(CurrentVariante.prezzo_reale.anticipo);
				Anticipotxt.TextColor = Configs.MainColors[0];
				building = true;
			}
			else
			{
				AnticipoLbl.IsVisible = false;
				Anticipotxt.IsVisible = false;
			}

			//totale
			if (CurrentVariante.prezzo_reale.totale > 0)
			{
				TotalLbl.Text = String.Format("{0}:", Strings.Get("Total"));
				TotalTxt.Text = "";
				// With a VAT discount present, the total is shown net of VAT, followed by the
				// product's VAT text.
				if (CurrentVariante.prezzo_reale.iva_sconto != null && CurrentVariante.prezzo_reale.iva_sconto > 0)
					TotalTxt.Text += Prometheus.NumberFormat(CurrentVariante.prezzo_reale.totale_siva) + " + I.V.A. " + CurrentProdotto.IvaProd.testo;
				else
					TotalTxt.Text += Prometheus.NumberFormat(CurrentVariante.prezzo_reale.totale);

				TotalTxt.TextColor = Configs.MainColors[0];
				TotalLbl.IsVisible = true;
				TotalTxt.IsVisible = true;

				//sconti
				if(CurrentVariante.sconto > 0)
				{
					// Percentage discount on the full total; for example totale 200 and sconto 10
					// give 20.
					var scontoPrezzo = CurrentVariante.prezzo_reale.totale * (CurrentVariante.sconto/100);
					ScontoLbl.Text = FirstTheme.Resources.Strings.Get("sconto_1_acquisto_") + " ";
					ScontoTxt.Text = "-" + Prometheus.NumberFormat(scontoPrezzo);
					ScontoTxt.TextColor = Configs.MainColors[0];
					ScontoLbl.IsVisible = true;
					ScontoTxt.IsVisible = true;
				}
				else
				{
					ScontoLbl.IsVisible = false;
					ScontoTxt.IsVisible = false;
				}

				//sconto utente
				if(CurrentVariante.prezzo_reale.sconto > 0)
				{
					// User discount shown as the gap between the total and the discounted total.
					var scontoPrezzo = CurrentVariante.prezzo_reale.totale - CurrentVariante.prezzo_reale.totale_sconto;
					ScontoUtenteLbl.Text = CurrentVariante.prezzo_reale.dicitura_sconto + ": ";
					ScontoUtenteTxt.Text = "-" + Prometheus.NumberFormat(scontoPrezzo);
					ScontoUtenteTxt.TextColor = Configs.MainColors[0];
					ScontoUtenteLbl.IsVisible = true;
					ScontoUtenteTxt.IsVisible = true;
				}
				else
				{
					ScontoUtenteLbl.IsVisible = false;
					ScontoUtenteTxt.IsVisible = false;
				}

				//crediti
				double crediti_utilizzabili = 0;
				// Credits apply to the total after both discounts, at perc_crediti percent, capped
				// by the credit balance. For example, a base of 80 at 20% gives 16, which a
				// balance of 15 caps to 15. The label shows the full balance.
				if (CurrentVariante.valore_crediti > 0 && CurrentVariante.perc_crediti > 0)
				{
					double? preciso = CurrentVariante.prezzo_reale.totale;
					if(CurrentVariante.prezzo_reale.sconto > 0)
					{
						preciso = preciso -  (CurrentVariante.prezzo_reale.totale - CurrentVariante.prezzo_reale.totale_sconto);
					}
					if (CurrentVariante.sconto > 0)
					{
						double? scontoPrezzoLoc = CurrentVariante.prezzo_reale.totale * (CurrentVariante.sconto / 100);
						preciso = preciso - scontoPrezzoLoc;
					}
					double perce = CurrentVariante.perc_crediti / 100;
					crediti_utilizzabili = preciso.Value * perce;
					double cre = CurrentVariante.valore_crediti;
					if (crediti_utilizzabili <= cre)
						cre = crediti_utilizzabili;
					else
						crediti_utilizzabili = cre;

					CreditiLbl.Text = "Crediti (" + Prometheus.NumberFormat(CurrentVariante.valore_crediti, false) + ")";
					CreditiTxt.Text = "-" + Prometheus.NumberFormat(cre);
					CreditiTxt.TextColor = Configs.MainColors[0];
					CreditiLbl.IsVisible = true;
					CreditiTxt.IsVisible = true;
				}
				else
				{
					CreditiLbl.IsVisible = false;
					CreditiTxt.IsVisible = false;
				}

				//buono
				if (CurrentVariante.valore_buono_spesa > 0)
				{
					// The voucher base also subtracts the credits used. The deduction shown is
					// capped at that base; for example a base of 30 with a 50 voucher shows -30.
					double? preciso = CurrentVariante.prezzo_reale.totale;
					if (CurrentVariante.prezzo_reale.sconto > 0)
					{
						preciso = preciso - (CurrentVariante.prezzo_reale.totale - CurrentVariante.prezzo_reale.totale_sconto);
					}
					if (CurrentVariante.sconto > 0)
					{
						double? scontoPrezzoLoc = CurrentVariante.prezzo_reale.totale * (CurrentVariante.sconto / 100);
						preciso = preciso - scontoPrezzoLoc;
					}

					if (crediti_utilizzabili > 0)
						preciso = preciso - crediti_utilizzabili;

					double cre = CurrentVariante.valore_buono_spesa;
					if (preciso <= cre)
						cre = preciso.Value;


					BuonoLbl.Text = FirstTheme.Resources.Strings.Get("buono_spesa_") + " (" + Prometheus.NumberFormat(CurrentVariante.valore_buono_spesa) + ")";
					BuonoTxt.Text = "-" + Prometheus.NumberFormat(cre);
					BuonoTxt.TextColor = Configs.MainColors[0];
					BuonoLbl.IsVisible = true;
					BuonoTxt.IsVisible = true;
				}
				else
				{
					BuonoLbl.IsVisible = false;
					BuonoTxt.IsVisible = false;
				}

				//costo metodo pagamento
				if(CostoMetodo > 0)
				{
					MetodoLbl.Text = Metodo + ": ";
					MetodoTxt.Text = Prometheus.NumberFormat(CostoMetodo);
					MetodoTxt.TextColor = Configs.MainColors[0];
					MetodoLbl.IsVisible = true;
					MetodoTxt.IsVisible = true;
				} 
				else
				{
					MetodoLbl.IsVisible = false;
					MetodoTxt.IsVisible = false;
				}

				//totale da pagare
				if (CurrentVariante.valore_buono_spesa > 0 || CurrentVariante.sconto > 0 || CostoMetodo > 0 || CurrentVariante.prezzo_reale.sconto > 0)
				{
					double? preciso = CurrentVariante.prezzo_reale.totale;
					if(CurrentVariante.prezzo_reale.sconto > 0)
					{
						preciso = preciso - (CurrentVariante.prezzo_reale.totale - CurrentVariante.prezzo_reale.totale_sconto);
					}

					if (CurrentVariante.sconto > 0)
					{
						double? scontoPrezzoLoc = CurrentVariante.prezzo_reale.totale * (CurrentVariante.sconto / 100);
						preciso = preciso - scontoPrezzoLoc;
					}

					if (crediti_utilizzabili > 0)
						preciso = preciso - crediti_utilizzabili;

					if (CurrentVariante.valore_buono_spesa > 0)
					{
						// The voucher cannot take the amount below zero.
						if (preciso < CurrentVariante.valore_buono_spesa)
							preciso = 0;
						else
							preciso = preciso - CurrentVariante.valore_buono_spesa;
					}

					if (CostoMetodo > 0)
					{
						preciso = preciso + CostoMetodo;
					}

					daPagareLbl.Text = FirstTheme.Resources.Strings.Get("totale_da_pagare_") + " ";
					daPagareTxt.Text = Prometheus.NumberFormat(preciso);
					daPagareLbl.IsVisible = true;
					daPagareTxt.IsVisible = true;
				}
				else
				{
					daPagareLbl.IsVisible = false;
					daPagareTxt.IsVisible = false;
				}
				building = true;
			}
			else
			{
				TotalLbl.IsVisible = false;
				TotalTxt.IsVisible = false;
				BuonoLbl.IsVisible = false;
				BuonoTxt.IsVisible = false;
			}

			this.IsVisible = building;

			//dimensione form
			if(_newbookpage != null)
			{
				// The booking page resizes its form to match, on the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					_newbookpage.VisibilitaPrice(this.IsVisible);
				});
			}

			// Leaving the error state raises ContentChanged once.
			if (errorDisplayed) ContentChanged?.Invoke(this, new EventArgs());
			errorDisplayed = false;
		}

		/// <summary>
		/// Fetches price and stock for the current selection. toexclude set to "ombrelloni",
		/// "operatori", "fasce_orarie" or "all" stops that reply data from being pushed to the
		/// booking page.
		/// </summary>
		public void LoadData(String toexclude = "")
		{
			// Cleared again in both the result and the error handler.
			Prometheus.AppIsLoading = true;

			var dic = new Dictionary<string, string>();
			dic["qta"] = Quantita.ToString();
			if(VisQtaPrenotazione)
			{
				dic["qta_prenotazione"] = QtaPrenotazione.ToString();
			}
			dic["id_prodotto"] = CurrentProdotto.Id;
			// Dates are sent as yyyy-MM-dd.
			if (SelectedStartingDate.HasValue) dic["data_servizio"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");
			if (SelectedEndingDate.HasValue) dic["data_servizio_fine"] = SelectedEndingDate.Value.ToString("yyyy-MM-dd");
			if (!string.IsNullOrWhiteSpace(IdFascia)) dic["id_fascia"] = IdFascia;
			if (!string.IsNullOrWhiteSpace(IdSede)) dic["id_sede"] = IdSede;
			if (!string.IsNullOrWhiteSpace(Operatori)) dic["operatori"] = Operatori;
			if (!string.IsNullOrWhiteSpace(Ombrelloni)) dic["ombrelloni"] = Ombrelloni;
			if (_currentVariante != null && !string.IsNullOrWhiteSpace(_currentVariante.id)) dic["id_var"] = _currentVariante.id;
			if (!string.IsNullOrWhiteSpace(IdImmobile)) dic["id_immobile"] = IdImmobile;
			dic["action"] = "get_giacenza";

			dic["prezzo_aggiuntivo_totale"] = PrezzoAggiuntivo.ToString().Replace(",", ".");
			dic["prezzo_aggiuntivo_totale_complessivo"] = PrezzoAggiuntivoComplessivo.ToString().Replace(",", ".") ;
			if (SelectedOptions != null && SelectedOptions.Count > 0) dic["opzioni"] = string.Join(",", SelectedOptions) + ",";

			// Sent as an empty string when there is no booking page or no code.
			if (_newbookpage != null && !string.IsNullOrEmpty(_newbookpage.IdCodicePrenotazione))
			{
				dic["id_codice_prenotazione"] = _newbookpage.IdCodicePrenotazione;
			} else
			{
				dic["id_codice_prenotazione"] = "";
			}

			if (_newbookpage != null)
				dic["id_prenotazioni_prodotti"] = _newbookpage.idPrenotazioniProdotti ;

			Dictionary<string, string> filters = new Dictionary<string, string>();
			if (PeriodiSos != null && PeriodiSos.Count > 0)
			{
				string json = Newtonsoft.Json.JsonConvert.SerializeObject(PeriodiSos);
				filters["periodiNot"] = json;
			}

			HttpHelper httpHelper = new HttpHelper();
			httpHelper.Post<AggiornaGiacenzaHttpResponse>("api_add_item.php", dic, filters);
			httpHelper.OnResult += (sender, e) =>
			{
				var x = (HttpHelperEventArgs<AggiornaGiacenzaHttpResponse>)e;
				var response = x.response;
				// A successful reply redraws the view through the CurrentVariante setter, before
				// the page updates below run.
				if (response.Success == 1)
				{
					this.PeriodiSos = response.periodi;
					if (_newbookpage != null)
						this._newbookpage.PeriodiSos = this.PeriodiSos;
					CurrentVariante = response.prodotto_variante;

					// On the page's first round, only time slots are pushed. PrimoGiro is then
					// cleared, and errorDisplayed is set so ContentChanged fires at the end of
					// this handler.
					if (_newbookpage != null && !_newbookpage.PrimoGiro)
					{
						if(toexclude != "ombrelloni" && toexclude != "all" && response.ombrelloni != null)
						{
							_newbookpage.Ombrelloni = response.ombrelloni;
							_newbookpage.AggiornaOmbrelloniView();
						}

						if (toexclude != "operatori" && toexclude != "all" && response.operatori != null)
						{
							_newbookpage.Operatori = response.operatori;
							_newbookpage.AggiornaOperatoriView();
						}

						if (toexclude != "fasce_orarie" && toexclude != "all" && response.fasce_orarie != null)
						{
							_newbookpage.CurrentVariante.fasce_orarie = response.fasce_orarie;
							_newbookpage.ricaricaHour();
						}

						errorDisplayed = false;
					}
					else if (_newbookpage != null)
					{
						if (toexclude != "fasce_orarie" && toexclude != "all" && response.fasce_orarie != null)
						{
							_newbookpage.CurrentVariante.fasce_orarie = response.fasce_orarie;
							_newbookpage.ricaricaHour();
						}

						_newbookpage.PrimoGiro = false;
						errorDisplayed = true;
					}

					// Reads back the quantity that was sent, not the current field, which may have
					// changed while the request was running.
					var qta = int.Parse(dic["qta"]);

					if(VisQtaPrenotazione)
					{
						qta = int.Parse(dic["qta_prenotazione"]);
					}

					var qta_max = 0;
					
					// A null stock counts as 0 remaining.
					if(CurrentVariante.giacenza_reale.giacenza != null)
					{
						qta_max = CurrentVariante.giacenza_reale.giacenza.Value;
					}

					// Rebuilds the period list. Column 0 holds a tick shown for checked periods,
					// and column 1 holds the date range, black if checked and gray otherwise.
					if (PeriodiSos != null && PeriodiSos.Count > 0)
					{
						PeriodiView.IsVisible = true;
						Periodi.Children.Clear();
						Grid grid = new Grid
						{
							VerticalOptions = LayoutOptions.End,
							ColumnSpacing = 10,
							Padding = new Thickness(2)
						};

						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

						int cont = 0;
						foreach (var per in PeriodiSos)
						{
							Color tempColor = Color.Gray;
							if (per.check)
							{
								tempColor = Color.Black;
							}

							grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
							StackLayout info = new StackLayout { Padding = 15 };

							DateTime sDate, fDate;
							try
							{
								sDate = DateTime.ParseExact(per.dal, "yyyy-MM-dd", null);
								fDate = DateTime.ParseExact(per.al, "yyyy-MM-dd", null);
							}
							catch
							{
								// A period with an unparseable date is skipped without advancing
								// cont, so the next period takes its grid row.
								continue;
							}

							String sD = sDate.ToString("dd/MM/yyyy");
							String fD = fDate.ToString("dd/MM/yyyy");

							Label lblInfo = new Label
							{
								Text = "Dal " + sD + " al " + fD + " ("+per.tipo+")",
								FontSize = 14,
								TextColor = tempColor,
								FontFamily = (Device.RuntimePlatform == "iOS") ? "Poppins-Regular" :
								(Device.RuntimePlatform == "Android") ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" :
								null
							};

							info.Children.Add(lblInfo);

							grid.Children.Add(info, 1, cont);

							//disponibilita
							Xamarin.Forms.Image disp = new Xamarin.Forms.Image
							{
								HeightRequest = 20,
								WidthRequest = 20,
								Source = "alertSuccess.png",
								IsVisible = per.check
							};

							grid.Children.Add(disp, 0, cont);

							var tapGestureRecognizerInfo = new TapGestureRecognizer();
							// A tap toggles the period's check flag and refetches. The flag
							// travels back in PeriodiSos, and IsLoadingPeriodi blocks further taps
							// until the reply.
							tapGestureRecognizerInfo.Tapped += (sender1, args1) => {
								if (IsLoadingPeriodi == false)
								{
									IsLoadingPeriodi = true;
									per.check = !per.check;
									LoadData();
								}
							};
							tapGestureRecognizerInfo.NumberOfTapsRequired = 1;
							info.GestureRecognizers.Add(tapGestureRecognizerInfo);

							cont++;
						}
						Periodi.Children.Add(grid);
					}

					// Remaining stock plus what is already chosen; for example sent qta 2 and
					// giacenza 3 give 5.
					MaxQuantita = qta + qta_max;

					if (errorDisplayed) ContentChanged?.Invoke(this, new EventArgs());
					errorDisplayed = false;
				}
				else
				{
					// On a failure reply, only an alert is shown; the view keeps its previous
					// contents.
					Prometheus.DisplayAlert(FirstTheme.Resources.Strings.Get("error"), response.Error, FirstTheme.Resources.Strings.Get("close"), AlertKind.Error);
				}

				Prometheus.AppIsLoading = false;
				IsLoadingPeriodi = false;
			};

			// Transport errors release both loading flags before showing a generic alert.
			httpHelper.OnError += async (sender, e) =>
			{
				Prometheus.AppIsLoading = false;
				IsLoadingPeriodi = false;
				await Prometheus.DisplayAlert(
					FirstTheme.Resources.Strings.Get("error"),
					FirstTheme.Resources.Strings.Get("error") + " " + FirstTheme.Resources.Strings.Get("unknown"),
					FirstTheme.Resources.Strings.Get("close"),
					AlertKind.Error
				);
			};
		}

		/// <summary>
		/// In booking mode the limit is QtaPrenotazione. Otherwise the limit is a known positive
		/// MaxQuantita, unless availability is not checked. Because &amp;&amp; binds tighter than
		/// ||, "0" availability always allows the increment.
		/// </summary>
		private void AddBtnClicked(object sender, EventArgs e)
		{

			if (VisQtaPrenotazione)
			{
				if(QtaPrenotazione > 0 && Quantita < QtaPrenotazione)
				{
					Quantita++;
					LoadData();
				} 
				else
				{
					Prometheus.DisplayAlert(FirstTheme.Resources.Strings.Get("attenzione"), FirstTheme.Resources.Strings.Get("max_reached"), FirstTheme.Resources.Strings.Get("close"), AlertKind.Error);
				}
			} else if (MaxQuantita > 0 && Quantita < MaxQuantita || _currentVariante.verifica_disponibilita == "0")
			{
				Quantita++;
				LoadData();
			}
			else
			{
				Prometheus.DisplayAlert(FirstTheme.Resources.Strings.Get("attenzione"), FirstTheme.Resources.Strings.Get("max_reached"), FirstTheme.Resources.Strings.Get("close"), AlertKind.Error);
			}
		}

		private void RemoveBtnClicked(object sender, EventArgs e)
		{
			// The quantity never drops below 1.
			if (Quantita > 1)
			{
				Quantita--;
				LoadData();
			}
		}

		private void AddPrenotazioneBtnClicked(object sender, EventArgs e)
		{
			// Same rule as the item quantity, applied to the booking total.
			if (MaxQuantita > 0 && QtaPrenotazione < MaxQuantita || _currentVariante.verifica_disponibilita == "0")
			{
				QtaPrenotazione++;
				LoadData();
			}
			else
			{
				Prometheus.DisplayAlert(FirstTheme.Resources.Strings.Get("attenzione"), FirstTheme.Resources.Strings.Get("max_reached"), FirstTheme.Resources.Strings.Get("close"), AlertKind.Error);
			}
		}

		private void RemovePrenotazioneBtnClicked(object sender, EventArgs e)
		{
			// The total never drops below 1. Because Quantita was at most the old total, a single
			// decrement restores Quantita ≤ QtaPrenotazione.
			if (QtaPrenotazione > 1)
			{
				QtaPrenotazione--;
				if(QtaPrenotazione < Quantita)
				{
					Quantita--;
				}
				LoadData();
			}
		}
	}
}
