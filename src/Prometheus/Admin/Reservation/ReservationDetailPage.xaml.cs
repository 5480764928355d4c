/*
 * Shows one reservation and lets the user change its state, mark payments as paid, open the
 * subscriber's details or delete it. The page is built either from a reservation it is handed or
 * from an order id alone. On the first DidAppear it renders the reservation with LoadView, or
 * first fetches it through Refresh. Refresh copies the server's copy into CurrentPrenotazione and
 * re-renders. The status, payment and delete actions send requests whose callbacks re-render,
 * refresh or close the page. CurrentPrenotazione, the one-shot _refresh flag and the calling list
 * page's Reservations collection are the state these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prometheus.Admin.Customers;
using Prometheus.Admin.Reservation.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Resources;
using Prometheus.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation
{
    public partial class ReservationDetailPage : LoadingPage, IRefreshablePage
	{
        /// <summary>
        /// Reservation being displayed. It stays null after the id-only constructor until Refresh
        /// fills it, and it is read by every handler and by LoadView.
        /// </summary>
        public Reservation CurrentPrenotazione { get; set; }
        /// <summary>
        /// Order id used for fetching and for the payment update; the reservation constructor takes
        /// it from the reservation's id.
        /// </summary>
        private string _orderId { get; set; } 
        /// <summary>
        /// Calling list page; may be null. Its Reservations list is updated here (marked read, or
        /// removed after deletion), and its calendar settings drive the product highlight.
        /// </summary>
        private ReservationListPage _fromPage { get; set; }
        /// <summary>
        /// One-shot flag so that only the first DidAppear loads data; later appearances keep what
        /// is already shown.
        /// </summary>
        private bool _refresh { get; set; } = true;
		/// <summary>
		/// Id-only constructor. CurrentPrenotazione stays null, so the first appearance goes
		/// through Refresh to fetch the reservation.
		/// </summary>
		public ReservationDetailPage(string orderId, ReservationListPage fromPage)
		{
            _orderId = orderId;
            _fromPage = fromPage;
            SetProperties();
		}

        /// <summary>
        /// Constructor for an already loaded reservation. It reads currentReservation.id at once,
        /// so the argument must not be null. The first appearance renders it directly without a
        /// server call.
        /// </summary>
        public ReservationDetailPage(Reservation currentReservation, ReservationListPage fromPage)
        {
            CurrentPrenotazione = currentReservation;
            _orderId = CurrentPrenotazione.id;
            _fromPage = fromPage;
            SetProperties();
        }

        /// <summary>
        /// Initialization shared by both constructors. InitializeComponent creates the XAML
        /// controls that LoadView and the handlers use, so it must run first.
        /// </summary>
        private void SetProperties()
        {
				
			InitializeComponent();

			Title = Strings.Get("OrderDetail");

			// The flag is cleared before loading, so an appearance event raised while a request is
			// still pending does not start a second load.
			DidAppear += (sender, e) => {
				if (_refresh)
				{
					_refresh = false;
					if (CurrentPrenotazione != null)
					{
						LoadView();
					}
					else {
                        Refresh();
                    }
				}
			};

        }

        string selectedStato { get; set; }
        /// <summary>
        /// Records the picker's current item whenever the selection changes.
        /// </summary>
        private void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedStato = (string)StatoPicker.SelectedItem;
        }

        /// <summary>
        /// When the state picker loses focus with a real state chosen, asks for confirmation and
        /// only then sends the update. The blank first item that SetPickerItemSource always inserts
        /// means no change, so leaving the picker on it sends nothing.
        /// </summary>
        async void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            if (StatoPicker.SelectedItem != null)
            {
                if ("" != ((string)StatoPicker.SelectedItem).ToLower())
                {
                    var result = await Prometheus.DisplayAlert("Cambio di stato", "Confermi l'operazione?", "Ok", "Annulla", AlertKind.Generic);
                    if (result == true)
                    {
                        SendStatusUpdate((string)StatoPicker.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the new text state for the whole reservation. On success it copies that state onto
        /// every product locally, clears the notification badge and re-renders without refetching.
        /// In both the success and the error path the picker is reset afterwards.
        /// </summary>
        private void SendStatusUpdate(string requestedState)
        {
            Prometheus.AppIsLoading = true;
            HttpHelper httpHelper = new HttpHelper();
            Dictionary<string, string> args = new Dictionary<string, string>
            {
                { "campo" , "stato_testo"},
                { "valore" , requestedState},
                { "id_prenotazione" , CurrentPrenotazione.id},
                { "skip_field_check" , "true"}
            };
            httpHelper.Post<ChangeProductStateHttpResponse>("api_azienda_aggiorna_prenotazione.php", null, args);
            httpHelper.OnResult += (sender, e) =>
            {
                HttpHelperEventArgs<ChangeProductStateHttpResponse> eventArgs = (HttpHelperEventArgs<ChangeProductStateHttpResponse>)e;
                var response = eventArgs.response;
                Prometheus.AppIsLoading = false;
                // A Success value of 1 marks an accepted update; any other value shows an error
                // and leaves local data unchanged.
                if (response.Success == 1)
                {
                    foreach (ReservationProduct p in CurrentPrenotazione.prodotti)
                    {
                        p.stato = requestedState;
                    }
                    NotificationManager.UpdateBadge(false, 0);
                    LoadView();
                }
                else {
                    Prometheus.DisplayAlert("Errore", "Si è verificato un errore nel cambio di stato di questo prodotto.", "Chiudi", AlertKind.Error);
                }
                // Putting the picker back on its blank item means a later unfocus finds nothing to
                // send. The same state can also be picked again.
                SetPickerItemSource();

            };
            httpHelper.OnError += (sender, e) => {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayError("Si è verificato un errore nel cambio di stato di questo prodotto.", e);
                SetPickerItemSource();
            };
        }

        /// <summary>
        /// Merges a fetched reservation into the displayed one. If nothing is displayed yet, r is
        /// simply adopted. Otherwise each property of r that has a public setter is written onto
        /// the existing CurrentPrenotazione. The object instance stays the same, so anything else
        /// holding a reference to it sees the new values. A null r changes nothing.
        /// </summary>
        void CopyReservation(Reservation r)
        {
            if (CurrentPrenotazione == null)
            {
                CurrentPrenotazione = r;
                return;
            }

            if (r != null)
            {
                foreach (PropertyInfo propertyInfo in r.GetType().GetProperties())
                {
                    object value = propertyInfo.GetValue(r, null);
                    if (propertyInfo.GetSetMethod() != null)
                    {
                        propertyInfo.SetValue(CurrentPrenotazione, value);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches this order by id and renders it. Only the first reservation in the response is
        /// used. The state list is returned at the top level of the response and is attached to
        /// that reservation before copying, because LoadView and SetPickerItemSource read it from
        /// the reservation. It also clears the badge and marks the order as read in the calling
        /// list.
        /// </summary>
        public void Refresh()
        {
            IsLoading = true;
            HttpHelper httpHelper = new HttpHelper();
            Dictionary<string, string> args = new Dictionary<string, string>
            {
                { "action" , "get_reservation_list"},
                { "id_order" , _orderId }
            };
            httpHelper.Get<ReservationHttpResponce>("api_azienda_prenotazioni_v3.php", args);
            httpHelper.OnResult += (sender, e) => {
                HttpHelperEventArgs<ReservationHttpResponce> eventArgs = (HttpHelperEventArgs<ReservationHttpResponce>)e;
                var response = eventArgs.response;
                IsLoading = false;
                if (response.Success == 1)
                {
                    // An empty or missing list means the order was not found. An error is shown
                    // and the current view is left as is.
                    if (response.prenotazioni != null && response.prenotazioni.Count > 0)
                    {
                        response.prenotazioni[0].stati_prenotazione = response.stati_prenotazione;
                        CopyReservation(response.prenotazioni[0]);
                        LoadView();
                    }
                    else {
                        Prometheus.DisplayError("La prenotazione desiderata non è stata trovata.");
                    }

                    NotificationManager.UpdateBadge(false, 0);
                    // Every entry in the calling list whose id equals this order's id is flagged
                    // read with letto "1", not only the first match.
                    if (CurrentPrenotazione != null && this._fromPage != null && this._fromPage.Reservations != null && this._fromPage.Reservations.Count > 0)
                    {
                        for (int i = 0; i < this._fromPage.Reservations.Count; i++)
                        {
                            if (this._fromPage.Reservations[i].id == CurrentPrenotazione.id)
                            {
                                this._fromPage.Reservations[i].letto = "1";
                            }
                        }
                    }

                }
                else {
                    Prometheus.DisplayError(response.Error);
                }

            };
            httpHelper.OnError += (sender, e) => {
                IsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Rebuilds every section of the page from CurrentPrenotazione. It is called on first
        /// appearance, after Refresh and after a status change. The dynamic containers and toolbar
        /// are cleared before refilling, so repeated calls don't stack duplicate rows.
        /// </summary>
        void LoadView()
        {
            SetPickerItemSource();
            // The state picker is only made visible here, when cambio_stato is 1; nothing in this
            // method hides it again.
            if (CurrentPrenotazione.cambio_stato == 1)
            {
                StatoTitle.IsVisible = true;
                StatoPicker.IsVisible = true;
            }

            TitleView.BackgroundColor = Color.FromHex("#008a10");
            TitleLabel.TextColor = Color.White;
            // Title joins three numbers; for example progressivo 12, id_cliente 34 and id_attivita
            // 5 give "Ordine #12-34-5".
            TitleLabel.Text = $"Ordine #{CurrentPrenotazione.progressivo}-{CurrentPrenotazione.id_cliente}-{CurrentPrenotazione.id_attivita}";

            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.titolo_edit))
            {
                EditLabel.IsVisible = true;
                EditLabel.Text = $"{CurrentPrenotazione.titolo_edit}\n{CurrentPrenotazione.testo_edit}";
            }

            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.Ombrellone))
            {
                ActivityName.IsVisible = true;
                ActivityName.Text = CurrentPrenotazione.Ombrellone;
            }
            if (!string.IsNullOrWhiteSpace(CurrentPrenotazione.Categoria))
            {
                CategoriaName.IsVisible = true;
                CategoriaName.Text = CurrentPrenotazione.Categoria;
            }
            ProdStack.Children.Clear();
            DetailStack.Children.Clear();

            // Stops rendering before the detail, product, payment and tracking sections when there
            // is no reservation.
            if (CurrentPrenotazione == null)
            {
                return;
            }

            DetailStack.Children.Add(new OrderView(CurrentPrenotazione, this));

            SummaryTitle.Text = CurrentPrenotazione.SummaryTitle.ToUpper();
            Summary.Text = CurrentPrenotazione.Summary;
            FaSpan.TextColor = CurrentPrenotazione.PagatoColor;
            FaSpan.Text = CurrentPrenotazione.FaPagato;
            TextSpan.TextColor = CurrentPrenotazione.PagatoColor;
            TextSpan.Text = CurrentPrenotazione.PayedLblText;

            if (CurrentPrenotazione.prodotti != null)
            {
                foreach (ReservationProduct item in CurrentPrenotazione.prodotti)
                {
                    // The product view takes the unit-price flag as the string "1" or "0", derived
                    // from show_price.
                    string showUnitPrice = "1";
                    if (CurrentPrenotazione.show_price == false)
                    {
                        showUnitPrice = "0";
                    }
                    // Each product gets the reservation's state list, so the product views see the
                    // same states as the picker.
                    item.stati_prenotazione = CurrentPrenotazione.stati_prenotazione;
                    PrenotazioneProdottoView prodottoView = new PrenotazioneProdottoView(item, this, CurrentPrenotazione.utenti, showUnitPrice, CurrentPrenotazione.id_attivita);
                    ProdStack.Children.Add(prodottoView);

                    // When the list page was opened from a calendar, products whose service date
                    // falls on the selected calendar day are highlighted green. Both dates are
                    // formatted as day-month-year strings, so the time of day is ignored.
                    if (_fromPage != null && _fromPage.FromCalendar == true)
                    {
                        string checkDate = item.DataServizio.ToString("dd-MM-yyyy");
                        string active = _fromPage.FromCalendarDate.ToString("dd-MM-yyyy");
                        if (checkDate == active)
                        {
                            prodottoView.BackgroundColor = Color.Green;
                        }
                    }

                    var separator = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        HeightRequest = 0.5
                    };
                    ProdStack.Children.Add(separator);
                }
            }

            // The toolbar is rebuilt on each render. Both the delete and the subscriber buttons
            // appear only when show_price is true, and the subscriber button also needs a non-null
            // iscritto.
            ToolbarItems.Clear();
            if (CurrentPrenotazione.show_price)
            {
                ToolbarItems.Add(new ToolbarItem("Cancella ordine", "trashWhite.png", DeleteCurrentOrder, ToolbarItemOrder.Default, 0));

                if (CurrentPrenotazione.iscritto != null)
                {
                    ToolbarItems.Add(new ToolbarItem("Dettaglio iscritto", "customer.png", () =>
                    {
                        // Opens the child subscriber (iscritto_figlio) when one is present,
                        // otherwise the main subscriber.
                        Clienti cliente = CurrentPrenotazione.iscritto;
                        if (CurrentPrenotazione.iscritto_figlio != null)
                        {
                            cliente = CurrentPrenotazione.iscritto_figlio;
                        }
                        CustomerDetailPage pop = new CustomerDetailPage(cliente);
                        ControllerPage.PushNewPage(pop);
                    }, ToolbarItemOrder.Default, 0));
                }
            }

            // The payments section is filled only when there is at least one payment and prices
            // may be shown; otherwise it is hidden along with its title.
            if (CurrentPrenotazione.pagamenti != null && CurrentPrenotazione.pagamenti.Count > 0 && CurrentPrenotazione.show_price == true)
            {
                PagamentiTitle.Text = "PAGAMENTI";
                PagamentiStk.Children.Clear();
                foreach (PrenotazioniPagamenti p in CurrentPrenotazione.pagamenti)
                {
                    StackLayout horizontalStack = new StackLayout ()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 0,
                        Spacing = 15
                    };

                    string text = "";

                    // Installment number, when present, gets its own bold label to the left of the
                    // details.
                    if (!string.IsNullOrWhiteSpace(p.numero_rata))
                    {
                        var lbl = new Label()
                        {
                            FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                            FontSize = 13,
                            TextColor = Color.FromHex("#303030")
                        };
                        text += "Rata n. " + p.numero_rata + "\n";
                        lbl.Text = text;
                        horizontalStack.Children.Add(lbl);
                    }

                    var label = new Label()
                    {
                        FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null,
                        FontSize = 13,
                        TextColor = Color.FromHex("#303030")
                    };
                    // Detail text is built line by line, with each optional field added only when
                    // it is not blank. For example, a paid payment with importo 50 and nothing
                    // else set ends with "Importo + " plus the formatted 50, then "PAGATO: SI" and
                    // the payment date line.
                    string detailLbl = "";
                    if (!string.IsNullOrWhiteSpace(p.metodo))
                    {
                        detailLbl += p.metodo + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(p.tipo_carta))
                    {
                        detailLbl += p.tipo_carta + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(p.num_carta))
                    {
                        detailLbl += p.num_carta + "\n";
                    }
                    if (!string.IsNullOrWhiteSpace(p.scadenza_carta))
                    {
                        detailLbl += "scade il " + p.scadenza_carta + "\n";
                    }

                    // The payment's extra text is shown only while it is unpaid (pagato "0").
                    if (p.pagato == "0" && !string.IsNullOrWhiteSpace(p.testo))
                    {
                        detailLbl += p.testo + "\n";
                    }

                    // The method surcharge line appears only for a positive CostoMetodo.
                    if (p.CostoMetodo > 0)
                    {
                        detailLbl += "Sovrapprezzo di + " + Prometheus.NumberFormat(p.CostoMetodo) + "\n";
                    }


                    detailLbl += "Importo + " + Prometheus.NumberFormat(p.importo) + "\n";
                    if (!string.IsNullOrWhiteSpace(p.ParsedScadenza))
                    {
                        detailLbl += "Scadenza " + p.ParsedScadenza + "\n";
                    }

                    detailLbl += "PAGATO: ";
                    detailLbl += p.pagato == "1" ? "SI\n" : "NO\n";

                    if (p.pagato == "1")
                    {
                        detailLbl += "pagamento effettuato il " + p.ParsedData + "\n";
                    }
                    
                    label.Text = detailLbl;
                    horizontalStack.Children.Add(label);

                    var statoView = new StackLayout()
                    {
                        Padding = 0
                    };

                    var title = new PLabel()
                    {
                        TextColor = Color.Gray,
                        FontSize = 13,
                        Text = "PAGATO"
                    };
                    statoView.Children.Add(title);

                    // Switch shows the paid state and is disabled once the payment is paid, so
                    // from here a payment can only move from unpaid to paid.
                    bool isPagato = p.pagato == "1";
                    ExtendedSwitch sw = new ExtendedSwitch()
                    {
                        IsEnabled = !isPagato,
                        ToggledStateFromCode = isPagato,
                        OnColor = Color.Green
                    };
                    // A user toggle asks for confirmation. Cancelling puts the switch back to its
                    // previous position, the opposite of the value just set. Confirming sends the
                    // update.
                    sw.UserToggled += async (sender, args) => {

                        var on = await Prometheus.DisplayAlert(p.metodo, "Sei sicuro di voler modificare lo stato di questo pagamento?", "Modifica", "Annulla", AlertKind.Generic);
                        if (on)
                        {
                            SetPagato(p, sw);
                        }
                        else {
                            sw.ToggledStateFromCode = !args.Value;
                        }
                    };
                    statoView.Children.Add(sw);
                    horizontalStack.Children.Add(statoView);

                    PagamentiStk.Children.Add(horizontalStack);
                }
            }
            else {
                PagamentiStk.IsVisible = false;
                PagamentiStkTitle.IsVisible = false;
            }

            PaymentView.IsVisible = true;
            FinalStack.IsVisible = true;

            // Tracking rows are rebuilt from scratch; each row's callback reloads the whole page
            // from the server through Refresh.
            TrackingStack.Children.Clear();    
            if (CurrentPrenotazione.tracking != null)
            {
                foreach (var track in CurrentPrenotazione.tracking)
                {
                    // The tracking view takes its edit permission as the string "1" or "0",
                    // derived from edit_tracking.
                    string trackPermission = "1";
                    if (CurrentPrenotazione.edit_tracking == false)
                    {
                        trackPermission = "0";
                    }
                    var pTrack = new PrenotazioneTrackingView(track, this, trackPermission, new EventHandler<string>((se, evv) => {
                        Refresh();
                    }));
                    TrackingStack.Children.Add(pTrack);
                    var separator = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        HeightRequest = 0.5
                    };
                    TrackingStack.Children.Add(separator);
                }

                // An input row for adding a new tracking entry is appended only when edit_tracking
                // is true.
                if (CurrentPrenotazione.edit_tracking == true)
                {
                    var newTracking = new PrenotazioneTrackingEdit(CurrentPrenotazione.id, CurrentPrenotazione.is_agente, new EventHandler<string>((se, evv) => {
                        Refresh();
                    }));
                    TrackingStack.Children.Add(newTracking);
                    var separator = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.Gray,
                        HeightRequest = 0.5
                    };
                    TrackingStack.Children.Add(separator);
                }

                TrackingStack.IsVisible = true;
                // The divider before tracking is visible only when the payments section is
                // visible.
                TrackingDelimiter.IsVisible = PagamentiStk.IsVisible;
            }
        }

        /// <summary>
        /// Marks a payment as paid on the server. The request carries only the reservation and
        /// payment ids, with no target value. On success it reports loyalty points, then reloads
        /// through Refresh, which re-renders the switch from server data. On rejection or error the
        /// switch is forced back off.
        /// </summary>
        private void SetPagato(PrenotazioniPagamenti pagamento, ExtendedSwitch fromSwitch)
        {
            Prometheus.AppIsLoading = true;
            HttpHelper httpHelper = new HttpHelper();
            Dictionary<string, string> args = new Dictionary<string, string>
            {
                { "campo" , "pagato_pagamento"},
                { "id_prenotazione" , _orderId},
                { "id_prenotazione_pagamento" , pagamento.id}
            };
            httpHelper.Post<ChangeProductStateHttpResponse>("api_azienda_aggiorna_prenotazione.php", null, args);
            httpHelper.OnResult += (sender, e) =>
            {
                HttpHelperEventArgs<ChangeProductStateHttpResponse> eventArgs = (HttpHelperEventArgs<ChangeProductStateHttpResponse>)e;
                var response = eventArgs.response;
                Prometheus.AppIsLoading = false;
                if (response.Success == 1)
                {
                    // A success_punti of 1 with all three point values present shows either the
                    // reduced credit (when net and gross points differ) or the available balance.
                    // Any other success_punti shows a zero balance.
                    if (response.success_punti == 1)
                    {
                        if (!string.IsNullOrWhiteSpace(response.punti_guadagnati_netti) && !string.IsNullOrWhiteSpace(response.punti_guadagnati) && !string.IsNullOrWhiteSpace(response.punti_disponibili))
                        {
                            if (response.punti_guadagnati_netti != response.punti_guadagnati)
                            {
                                Prometheus.DisplayAlert("Attenzione", $"I Punti tessera da accreditare sarebbero {response.punti_guadagnati} ma causa la tua disponibilità limitata sono stati accreditati solo {response.punti_guadagnati_netti} punti. La tua attuale disponibilità punti è {response.punti_disponibili}", "Continua", AlertKind.Generic);
                            }
                            else if (!string.IsNullOrWhiteSpace(response.punti_disponibili))
                            {
                                Prometheus.DisplayAlert("Attenzione", $"La tua attuale disponibilità punti è {response.punti_disponibili}", "Continua", AlertKind.Generic);
                            }
                        }
                    }
                    else {
                        Prometheus.DisplayAlert("Attenzione", "La tua attuale disponibilità punti è 0", "Continua", AlertKind.Generic);
                    }

                    Refresh();
                }
                else {
                    fromSwitch.ToggledStateFromCode = false;
                    Prometheus.DisplayAlert("Errore", "Si è verificato un errore nel cambio di stato di questa prenotazione.", "Chiudi", AlertKind.Error);
                }

            };
            httpHelper.OnError += (sender, e) => {
                fromSwitch.ToggledStateFromCode = false;
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayAlert("Errore", "Si è verificato un errore nel cambio di stato di questa prenotazione.", "Chiudi", AlertKind.Error);
            };
        }

        /// <summary>
        /// Asks for confirmation, then deletes the order. On success it waits for the user to close
        /// the confirmation alert, removes this reservation from the calling list if that list
        /// contains it, and navigates back. Nothing is sent if the user cancels.
        /// </summary>
        async void DeleteCurrentOrder()
        {

            var result = await Prometheus.DisplayAlert("Cancellazione Ordine", "Sei sicuro di voler eliminare questo ordine? Una volta eliminato non sarà più possibile recuperarlo.", "Eliminalo", "Annulla", AlertKind.Generic);
            if (result)
            {
                IsLoading = true;
                Dictionary<string, string> args = new Dictionary<string, string>
                {
                    { "res_id",  CurrentPrenotazione.id},
                    { "selected_activity_id", CurrentPrenotazione.id_attivita }
                };
                HttpHelper httpHelper = new HttpHelper();
                httpHelper.Get<HttpResponse>("_api_delete_reservation.php", args);
                httpHelper.OnResult += async (sender, e) => {
                    HttpHelperEventArgs<HttpResponse> eventArgs = (HttpHelperEventArgs<HttpResponse>)e;
                    var response = eventArgs.response;
                    IsLoading = false;
                    if (response.Success == 1)
                    {
                        await Prometheus.DisplayAlert("Ordine Cancellato", "L'ordine desiderato è stato correttamente cancellato", "Chiudi", AlertKind.Success);
                        // Removal relies on the list's Contains and Remove, so it applies only
                        // when the list holds an entry equal to CurrentPrenotazione.
                        if (this._fromPage != null && this._fromPage.Reservations != null && this._fromPage.Reservations.Contains(CurrentPrenotazione))
                        {
                            this._fromPage.Reservations.Remove(CurrentPrenotazione);
                        }
                        ControllerPage.PopBack(true);
                    }
                    else {
                        await Prometheus.DisplayError(response.Error);
                    }
                    
                };
                httpHelper.OnError += (sender, e) => {
                    IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }

        }


        /// <summary>
        /// Fills the state picker with a blank first entry followed by each state's text, then
        /// selects the blank entry. For example, two states give three items with "" selected. It
        /// needs stati_prenotazione to be non-null.
        /// </summary>
        void SetPickerItemSource()
        {
            List<string> source = new List<string>();
            source.Add("");
            foreach (var s in CurrentPrenotazione.stati_prenotazione)
            {
                source.Add(s.stato);
            }

            StatoPicker.ItemsSource = source;
            StatoPicker.SelectedItem = StatoPicker.Items[0];
        }
    }
}
