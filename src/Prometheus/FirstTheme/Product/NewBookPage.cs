using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Prometheus.Admin;
using Prometheus.Admin.Customers;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.FirstTheme.User;
using Prometheus.FirstTheme.User.Core;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Core.Utils;
using Valsaria.UI.Forms;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.UI.Widgets;
using Prometheus.Admin.Reservation;
using Prometheus.Admin.Reservation.Core;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product
{
    public partial class NewBookPage : LoadingPage,IRefreshablePage
    {
        /// <summary>
        /// Static, so one customer choice is shared by every instance of this page. Refresh,
        /// LoadGiorniOut and SendRequest send its id_cliente as selected_customer_id, and
        /// ReloadCalendars drops the "today" lower bound while it is set. The customer picker
        /// writes it and then calls Refresh.
        /// </summary>
        public static Clienti SelectedCliente { get; set; }
        /// <summary>
        /// Static like SelectedCliente. When set, its id goes out as selected_figlio_id on the
        /// data, excluded-days and save requests and is handed on to the cart page.
        /// </summary>
        public static Clienti SelectedFiglio { get; set; }
        /// <summary>
        /// Chooses how the page closes: true resets the custom controller and closes the modal,
        /// false pops the page. It is also copied to the cart page opened after saving.
        /// </summary>
        public bool isModal { get; set; }
        public string IdProdotto {get;set;}
        public string IdVariante {get;set;}
        public string IdImmobile {get;set;}

        /// <summary>
        /// Sent on get_data, get_giorni_out and save_data, and assigned in those dictionaries even
        /// when null. A non-empty value puts the "Configura" prefix on the subtitle; it comes from
        /// the server when box products are added one after another.
        /// </summary>
        public string idPrenotazioniProdotti { get; set; }



        /// <summary>
        /// When true, the bottom row has only a "Continua" confirm button and no cancel. LoadView
        /// forces it to true for products that contain ProdottiBox.
        /// </summary>
        public bool BtnContinua{get;set;}

        /// <summary>
        /// Comes either from the constructor or from a successful code validation. A non-empty
        /// value makes SendOrder send IdFascia as it stands and add codice_prenotazione to the
        /// order.
        /// </summary>
        public string CodicePrenotazione { get; set; }
        /// <summary>
        /// Seat count from a valid code check; it is shown as "N. posti totali" in the
        /// invitato_prenotazione layout.
        /// </summary>
        public string QtaPrenotazione { get; set; }
        public string IdCodicePrenotazione { get; set; }

        /// <summary>
        /// Makes only the first DidAppear call Refresh; later appearances just reload the list so
        /// that existing rows redraw.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Set after SendOrder and cleared by every LoadView. While it is true, the date setters
        /// run CheckFields again so that required-field markers follow the new dates.
        /// </summary>
        private bool _fieldsHaveBeenCheked;


        /// <summary>
        /// Maps a custom field id to its last known select answer. AddCampiFields seeds it from
        /// stored answers, and the select action compares against it to decide whether the list
        /// must be reloaded.
        /// </summary>
        private System.Collections.Generic.Dictionary<String,String> Vettore;

        public string IdSede { get; set; }

        /// <summary>
        /// When set, its Id is posted as id_pagamento, and AddSpecialFields hands its Method and
        /// Effort to the price view. Effort is parsed with the invariant culture, so "1.50" reads
        /// as 1.5.
        /// </summary>
        public PaymentMethod Pagamento { get; set; }


        /// <summary>
        /// Comma-separated option value ids to preselect, e.g. "11,14". AddCustomFields reads it
        /// and then sets it to null, so only the first form build preselects from it.
        /// </summary>
        public string ValoriOpzioni { get; set; }


        /// <summary>
        /// Serialized with Json.NET into the periodiNot post field of save_data. A null list is
        /// serialized as the JSON literal null.
        /// </summary>
        public List<Periodi> PeriodiSos { get; set; }

        /// <summary>
        /// Filled from the get_data reply. LoadView returns right after clearing the form while
        /// this or CurrentVariante is null.
        /// </summary>
        private global::Prometheus.Core.Entities.Product Product { get; set; }
        private List<Immobile> Immobili { get; set; }
        public ProdottoVariante CurrentVariante { get; set; }
        private Negozio CurrentSede { get; set; }
        /// <summary>
        /// Operator list from get_data. Entries with is_selected are joined into the operatori
        /// parameter, unless SelectedOperator supplies an id.
        /// </summary>
        public List<ReservationUser> Operatori { get; set; }
        public List<ReservationOmbrellone> Ombrelloni { get; set; }

        /// <summary>
        /// A single chosen operator. When it has an id, it replaces the whole is_selected list in
        /// every operatori parameter built here.
        /// </summary>
        public ReservationUser SelectedOperator { get; set; }
        public ReservationOmbrellone SelectedOmbrellone { get; set; }
                   

        /// <summary>
        /// Passed on to the cart page or the next box-product page, so that the caller hears when
        /// the chain of modal pages closes.
        /// </summary>
        public EventHandler OnModalClosed { get; set; }

        /// <summary>
        /// A non-empty value switches the form to acting for a customer: a customer picker and a
        /// multi-operator picker appear, and the single-operator picker is left out. It is also
        /// sent as selected_activity_id and handed to the cart.
        /// </summary>
        public String SelectedActivityId { get; set; }


        private DateTime? _selectedStartingDate { get; set; }
        public DateTime? _selectedEndingDate { get; set; }
        /// <summary>
        /// The setter writes the date into the start picker and, if the end picker exists but has
        /// no date yet, copies it as the end date by writing the backing field. It then calls
        /// ReloadCalendars. ReloadCalendars can assign null back here when the day is unavailable;
        /// that re-entry takes the null branch, which does not call ReloadCalendars again, so the
        /// recursion stops after one level.
        /// </summary>
        public DateTime? SelectedStartingDate {
            get {
                return _selectedStartingDate;
            }
            set {
                _selectedStartingDate = value;
                if (_StartingDate != null && _selectedStartingDate != null) {
                    _StartingDate.SelectedDate = _selectedStartingDate;
                    // Formatted as the two-digit day, the full month name and the year in the
                    // current culture, so the month name follows the device language.
                    _StartingDate.Value = ((DateTime)_selectedStartingDate).ToString("dd MMMM yyyy");

                    if (_EndingDate != null && _EndingDate.SelectedDate == null) {
                        _selectedEndingDate = value;
                        _EndingDate.SelectedDate = _selectedStartingDate;
                        _EndingDate.Value = ((DateTime)_selectedStartingDate).ToString("dd MMMM yyyy");
                    }

                    ReloadCalendars();
                }
                else {
                    if (_StartingDate != null) {
                        _StartingDate.SelectedDate = null;
                        _StartingDate.Value = null;
                    }
                }

                // A start date shows the price view and sends it both dates before it reloads.
                // Until the first submit only the list is redrawn; after it, CheckFields runs
                // again so that errors stay current.
                if (_PriceView != null) {
                    _PriceView.IsVisible = true;
                    _PriceView.SelectedStartingDate = _selectedStartingDate;
                    _PriceView.SelectedEndingDate = _selectedEndingDate;
                    _PriceView.LoadData("");
                    if (_fieldsHaveBeenCheked) {
                        _FormListView.CheckFields();
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => {
                            _FormListView.ReloadListView(false);
                        });
                    }
                   
                }
                else {
                        // Without a price view nothing happens until the first submit. After it,
                        // CheckFields runs at once while the list reload is queued on the main
                        // thread, so the reload comes after it.
                        if (_fieldsHaveBeenCheked) {
                            Device.BeginInvokeOnMainThread(() => {
                                _FormListView.ReloadListView(false);
                            });
                        _FormListView.CheckFields();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the start setter, but it never touches the start date and does not make
        /// the price view visible. The end date alone cannot reveal the price.
        /// </summary>
        public DateTime? SelectedEndingDate {
            get {
                return _selectedEndingDate;
            }
            set {
                _selectedEndingDate = value;
                if (_EndingDate != null && _selectedEndingDate != null) {
                    _EndingDate.SelectedDate = _selectedEndingDate;
                    _EndingDate.Value = ((DateTime)_selectedEndingDate).ToString("dd MMMM yyyy");

                    ReloadCalendars();
                }
                else {
                    if (_EndingDate != null) {
                        _EndingDate.SelectedDate = null;
                        _EndingDate.Value = null;
                    }
                }

                if (_PriceView != null) {
                    _PriceView.SelectedEndingDate = _selectedEndingDate;
                    _PriceView.LoadData("");
                    if (_fieldsHaveBeenCheked) {
                        _FormListView.CheckFields();
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => {
                            _FormListView.ReloadListView(false);
                        });
                    }
                }
                else {
                        if (_fieldsHaveBeenCheked) {
                            Device.BeginInvokeOnMainThread(() => {
                                _FormListView.ReloadListView(false);
                            });
                        _FormListView.CheckFields();
                    }
                }
            }
        }

        /// <summary>
        /// A date to start from. When set, LoadView applies it as the starting date, but a product
        /// event date assigned right after it takes precedence.
        /// </summary>
        public DateTime? FromCalendarDate { get; set; }

        /// <summary>
        /// Rebuilt on every ReloadCalendars call, each time with fresh OnResult handlers. Null
        /// until the first excluded-days reply arrives, which is why ShowCalendarStart and
        /// ShowCalendarEnd check for it.
        /// </summary>
        public CalendarPopup CalendarStart { get; set; }
        public CalendarPopup CalendarEnd { get; set; }


        RadioButtonView PaymentRadioView { get; set; }
        Dictionary<string, PaymentMethod> PaymentDictionary { get; set; }

        /// <summary>
        /// Maps an option tag to the display label or labels now selected. Multiselect labels are
        /// joined with ", ". The option actions read it to find the previous choice before writing
        /// the new one.
        /// </summary>
        public Dictionary<string, string> CampiLastValSelectedIdsAssociation { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Maps an option tag to the price it last added to PrezzoAggiuntivo. The actions subtract
        /// it before adding the new price, so that changing a choice replaces its price instead of
        /// piling up: picking 5 and then 3 gives +5, then −5+3.
        /// </summary>
        public Dictionary<string, double> CampiLastValIdsAssociation { get; set; } = new Dictionary<string, double>();

        /// <summary>
        /// Same bookkeeping for multiselect prices whose calcolo is "complessivo"; those prices go
        /// to PrezzoAggiuntivoComplessivo instead.
        /// </summary>
        public Dictionary<string, double> CampiLastValIdsAssociationComplessivo { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// Key is option id, "_", then the display label, e.g. "7_Large"; the value is the option
        /// value id. SendRequest uses it to replace the labels the form returns with the ids the
        /// server expects.
        /// </summary>
        public Dictionary<string, string> CampiOriginalValuesAssociation { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Code returned by save_file. It is sent with later uploads and with the order so that
        /// uploaded files and the saved item stay linked.
        /// </summary>
        private string codeCampi { get; set; } = "";
        public bool PrimoGiro = true;
        /// <summary>
        /// Only stores arguments and sets up the title; no request runs here. Data loading waits
        /// for the first DidAppear.
        /// </summary>
        public NewBookPage(string idProdotto, string idVariante, string codPren = null, string Valori = null, string id_prenotazioni_prodotti = null, bool btn_continua = false)
        {
            InitializeComponent();


            // A configured cart wording turns the title into "AddItem2" plus that word; otherwise
            // the plain "AddItem" string is used.
            if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello)) {
                Title = global::Prometheus.Resources.Strings.Get("AddItem2") + " " + Configs.DicituraCarrello;
            }
            else {
                Title = global::Prometheus.Resources.Strings.Get("AddItem");
            }

            _FormListView.DefaultNecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired");

            IdProdotto = idProdotto;
            IdVariante = idVariante;
            CodicePrenotazione = codPren;
            ValoriOpzioni = Valori;
            idPrenotazioniProdotti = id_prenotazioni_prodotti;
            BtnContinua = btn_continua;

            // The first appearance loads the data. Later appearances, for example after returning
            // from a pushed page, only redraw the list and keep the user's entries.
            DidAppear += (sender, e) => {
                if (!_loaded) {
                    _loaded = true;
                    Refresh();
                }
                else {
                    Device.BeginInvokeOnMainThread(() => {
                        _FormListView.ReloadListView(true);
                    });
                }
            };

#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            // Tracking call that runs in the background; the warning about not awaiting it is
            // turned off around this call.
            Prometheus.TrackEvent("Page: \"Book Page\" visited (NewBookPage)");
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
        }

        /// <summary>
        /// Shows or hides the wrapper around the price view on the main thread. It does nothing
        /// before AddSpecialFields has created the price view.
        /// </summary>
        public void VisibilitaPrice(bool visibile) {
            if (_PriceView != null) {
                Device.BeginInvokeOnMainThread(() => {
                    _PriceViewWrapper.IsVisible = visibile;
                });
               
            }
        }

        /// <summary>
        /// Builds both calendar popups from the variant's holidays, allowed days and weekdays plus
        /// GiorniOut, then clears any selected date the new popups report as unavailable. The
        /// earliest selectable day is today, except while a customer is selected, when there is no
        /// lower bound. CurrentVariante must already be set, which Refresh guarantees before
        /// LoadView and LoadGiorniOut run.
        /// </summary>
        void ReloadCalendars() {
            DateTime? StartingDate = SelectedStartingDate;
            DateTime? EndingDate = SelectedEndingDate;

            DateTime? MinDay = DateTime.Today;
            if (SelectedCliente != null) MinDay = null;

            CalendarStart = new CalendarPopup(CurrentVariante.ParsedFestivita, CurrentVariante.ParsedGiorniAmmessi, CurrentVariante.ParsedGiorniSettimena, GiorniOut, MinDay, StartingDate);
            // A start date that equals a day in GiorniOut triggers the "pick another date" alert
            // once per matching entry. The comparison is exact DateTime equality, so a time part
            // on either side prevents a match.
            if (StartingDate != null && GiorniOut != null && GiorniOut.Count > 0) {
                foreach (DateTime dt in GiorniOut) {
                    if (dt == StartingDate) 
                        Prometheus.DisplayAlert("Attenzione", "Seleziona un'altra data", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                }
            }

            // The end calendar starts at the chosen start date when there is one, and otherwise at
            // the same lower bound as the start calendar.
            DateTime? MinDateEnd = MinDay;
            if (StartingDate != null) {
                MinDateEnd = (DateTime)StartingDate;
                // With Quatarel "1" the end date is limited to 30 days after the start. For
                // example, a start of the 1st allows ends up to the 31st.
                if (Product.Quatarel == "1") {
                    DateTime dt = (DateTime)StartingDate;
                    DateTime mx = dt.AddDays(30);
                    CalendarEnd = new CalendarPopup(CurrentVariante.ParsedFestivita, CurrentVariante.ParsedGiorniAmmessi, CurrentVariante.ParsedGiorniSettimena, GiorniOut, MinDateEnd, EndingDate, mx);

                }
                else { 
                    CalendarEnd = new CalendarPopup(CurrentVariante.ParsedFestivita, CurrentVariante.ParsedGiorniAmmessi, CurrentVariante.ParsedGiorniSettimena, GiorniOut, MinDateEnd, EndingDate);
                }
            } else {
                CalendarEnd = new CalendarPopup(CurrentVariante.ParsedFestivita, CurrentVariante.ParsedGiorniAmmessi, CurrentVariante.ParsedGiorniSettimena, GiorniOut, MinDateEnd, EndingDate);
            }

            if (EndingDate != null && GiorniOut != null && GiorniOut.Count > 0) {
                foreach (DateTime dt in GiorniOut) {
                    if (dt == EndingDate)
                        Prometheus.DisplayAlert("Attenzione", "Seleziona un'altra data", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                }
            }

            // Each selection in a popup goes through the property setters, so picking a date
            // updates the picker text, the price view and, in turn, these calendars.
            CalendarPopup cs1 = CalendarStart;
            cs1.OnResult += (s, a) => {  
                SelectedStartingDate = a.Result;
            };


            CalendarPopup cs2 = CalendarEnd;
            cs2.OnResult += (s, a) => {  
                SelectedEndingDate = a.Result;
            };


            // Assigning through the property clears both the backing field and the picker; see the
            // re-entry note on the setter.
            if (SelectedStartingDate != null) {
                if (!CalendarStart.IsDayAvailabe((DateTime)SelectedStartingDate)) SelectedStartingDate = null;
            }

            if (SelectedEndingDate != null) {
                if (!CalendarEnd.IsDayAvailabe((DateTime)SelectedEndingDate)) SelectedEndingDate = null;
            }
        }

        /// <summary>
        /// Loads the product data. The reply replaces product, variant, store, operators,
        /// umbrellas, variant id and store id, then LoadView rebuilds the form. IsLoading stays on
        /// until LoadView finishes or a failure branch turns it off.
        /// </summary>
        public void Refresh()
        {

            IsLoading = true;
            // Clears the time slot on every reload, so GenerateHourList falls back to preselecting
            // the first slot of the possibly new variant.
            IdFascia = null;

            #region Loading post params

            Dictionary<string, string> PostParams = new Dictionary<string, string>();
            PostParams["id_prodotto"] = IdProdotto;
            PostParams["id_var"] = IdVariante;
            if (!string.IsNullOrWhiteSpace(IdSede)) {
                PostParams["id_sede"] = IdSede;
            }

            if (!string.IsNullOrWhiteSpace(IdFascia)) {
                PostParams["id_fascia"] = IdFascia;
            }

            // Comma-terminated operator ids: selected operators 3 and 8 give "3,8,". A
            // SelectedOperator with an id replaces that with just its own id and a comma. The
            // parameter is only added when the operator list exists, and then it may be empty.
            // SendRequest, LoadGiorniOut and AddSpecialFields build it the same way.
            string operatori = "";
            if (Operatori != null) {
                foreach (ReservationUser op in Operatori) {
                    if (op.is_selected) {
                        operatori = operatori + op.id + ",";
                    }
                }
                if (SelectedOperator != null && !string.IsNullOrWhiteSpace(SelectedOperator.id)) {
                    operatori = SelectedOperator.id + ",";
                }
                PostParams["operatori"] = operatori;
            }
            
            // Only the single selected umbrella id is sent, or an empty string when an umbrella
            // list exists but nothing is chosen.
            string ombrelloni = "";
            if (Ombrelloni != null) {
                
                if (SelectedOmbrellone != null && !string.IsNullOrWhiteSpace(SelectedOmbrellone.id)) {
                    ombrelloni = SelectedOmbrellone.id;
                }
                PostParams["ombrelloni"] = ombrelloni;
            }

            PostParams["action"] = "get_data";

            if (!string.IsNullOrWhiteSpace(SelectedActivityId)) {
                PostParams["selected_activity_id"] = SelectedActivityId;
            }

            if (SelectedCliente != null) {
                PostParams["selected_customer_id"] = SelectedCliente.id_cliente;
            }
            if (SelectedFiglio != null) {
                PostParams["selected_figlio_id"] = SelectedFiglio.id;
            }

            PostParams["id_prenotazioni_prodotti"] = idPrenotazioniProdotti;

            #endregion


            // The request is issued before the handlers are attached; this order works only if
            // HttpHelper raises OnResult and OnError after this method returns.
            HttpHelper http = new HttpHelper();
            http.Get<AddItemHttpResponse>("api_add_item.php", PostParams);

            http.OnResult += async (s, e) => {
                HttpHelperEventArgs<AddItemHttpResponse> args = (HttpHelperEventArgs<AddItemHttpResponse>) e;
                AddItemHttpResponse response = args.response;

                if (response.Success == 1)
                {
                    // Will call load view
                    Immobili = response.immobili;
                    Product = response.prodotto;
                    CurrentVariante = response.prodotto_variante;
                    CurrentSede = response.sede;

                    Operatori = response.operatori;

                    Ombrelloni = response.ombrelloni;

                    // The server's variant and store ids replace the requested ones, so a request
                    // without a store or variant comes back with the ones the server picked.
                    IdVariante = response.id_var;

                    IdSede = response.id_sede;

                    // The form is built before the age question, so it is already on screen behind
                    // the alert.
                    LoadView();

                    // Age gate for variants flagged maggiore_eta "1". Confirming sets
                    // Configs.MaggioreEta, so this app does not ask again for other products;
                    // refusing closes the modal or pops the page.
                    if (CurrentVariante.maggiore_eta == "1" && !Configs.MaggioreEta)
                    {
                        bool confirm_age = await Prometheus.DisplayAlert("ATTENZIONE",
                        "Questo prodotto è riservato solo a persone maggiorenni",
                        "Confermo di avere 18 anni o più", "Ho meno di 18 anni",
                        AlertKind.Generic);

                        if (!confirm_age)
                        {
                            if (isModal)
                            {
                                Device.BeginInvokeOnMainThread(() => {
                                    ControllerPage.ResetCustomControllerPage();
                                    ControllerPage.CloseModalPage();
                                });
                            }
                            else
                                ControllerPage.PopBack();
                        }
                        else
                        {
                            Configs.MaggioreEta = true;

                        }
                    }

                }
                else
                {

                    // The failure branches differ: set_preferences opens a modal
                    // delivery-preferences page whose callback runs Refresh again, not_available
                    // shows the server message and leaves the page, and any other error only shows
                    // the message and keeps the page.
                    IsLoading = false;
                    if (response.set_preferences)
                    {
                        System.Action afterFix = () =>
                        {
                            Refresh();
                        };
                        Valsaria.UI.Pages.NavigationPage fnp = new Valsaria.UI.Pages.NavigationPage(new PreferencesConsegna(true, response.fix_data_consegna, afterFix))
                        {
                            BarBackgroundColor = Configs.MainColors[0],
                            BarTextColor = Configs.TextColors[0],
                        };
                        ControllerPage.OpenModalPage(fnp);
                    }
                    else if (response.not_available)
                    {
                        // The alert is not awaited, so the page is popped while the message is
                        // still on screen.
                        Prometheus.DisplayAlert("Attenzione", response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);

                        ControllerPage.PopBack();
                    }
                    else
                    {
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    }
                }
            };

            // A transport failure leaves the page after the error alert, because without data
            // there is no form to show.
            http.OnError += async (s, e) => {

                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
                ControllerPage.PopBack();
            };
        }

        /// <summary>
        /// Created in LoadView only when there is no activity id and the operator list is
        /// non-empty. AggiornaOperatoriView does nothing while it is null.
        /// </summary>
        FirstTheme.Product.Core.AssegnaOperatoreView opPickerOper { get; set; } = null;

		/// <summary>
		/// Created only when the variant has data_ora_inizio "1", and the end picker only when
		/// data_ora_fine is "1" too. The date setters check both for null.
		/// </summary>
		private Valsaria.UI.Forms.TaggedCalendarPicker _StartingDate { get; set; }

		private Valsaria.UI.Forms.TaggedCalendarPicker _EndingDate { get; set; }

        /// <summary>
        /// Id of the chosen time slot. HourChanged sets it from the picker; for fixed events it
        /// comes from Product.IdFasciaEvento. It feeds LoadGiorniOut and the price view, and
        /// SendOrder sends it directly when a booking code or a positive QtaPrenotazione is
        /// present.
        /// </summary>
        private string IdFascia { get; set; }


        /// <summary>
        /// Replaces the options of the existing id_fascia row with fresh labels from
        /// GenerateHourList, all unselected, and redraws the list. It does nothing unless that row
        /// is a LorvaraListCheckObject and the variant has at least one slot.
        /// </summary>
        public void ricaricaHour() {
            ILorvaraListViewItem _GTL = _FormListView.GetItemByTag("id_fascia");

            GenerateHourList();
            List<ILorvaraListCheckChildren> list = new List<ILorvaraListCheckChildren>();
            if (_GTL is LorvaraListCheckObject && HourList !=null && HourList.Count > 0) {
                bool preselected = false;
                for (int i =0;i< HourList.Count;i++) {
                    LorvaraListCheckChildrenObject op = new LorvaraListCheckChildrenObject()
                    {
                        Text = HourList[i].Key,
                        CheckedImage = "checkBig.png",
                        IsSelected = false
                    };
                    if (HourList[i].Value)
                        preselected = true;
                    list.Add(op);
                }

                ((LorvaraListCheckObject)_GTL).Options = list;
                ((LorvaraListCheckObject)_GTL).Tag = "id_fascia";
                Device.BeginInvokeOnMainThread(() => {
                    _FormListView.ReloadListView(true);
                });
            }
        }

        /// <summary>
        /// Pushes the current operator list and the selected operator id into the single-operator
        /// picker and redraws the list; it has no effect before LoadView has created the picker.
        /// </summary>
        public void AggiornaOperatoriView() {
            if (opPickerOper != null) {
                opPickerOper.Operatori = Operatori;
                if (SelectedOperator != null) {
                    opPickerOper.Id_operatore_selezionato = SelectedOperator.id;
                }
                opPickerOper.SetOperatorePickerItemSource();
                Device.BeginInvokeOnMainThread(() => {
                    _FormListView.ReloadListView(true);
                });
            }
        }

        FirstTheme.Product.Core.AssegnaOmbrelloneView opPickerOmb { get; set; } = null;
        /// <summary>
        /// Umbrella counterpart of AggiornaOperatoriView: refreshes the picker's items and
        /// selection from Ombrelloni and SelectedOmbrellone.
        /// </summary>
        public void AggiornaOmbrelloniView() {
            if (opPickerOmb != null) {
                opPickerOmb.Ombrelloni = Ombrelloni;

                if (SelectedOmbrellone != null) {
                    opPickerOmb.Id_ombrellone_selezionato = SelectedOmbrellone.id;
                }
                opPickerOmb.SetOmbrellonePickerItemSource();
                Device.BeginInvokeOnMainThread(() => {
                    _FormListView.ReloadListView();
                });
            }
        }
        /// <summary>
        /// Adds the umbrella section only when the server returned umbrellas. A new choice reloads
        /// the excluded days and sends the umbrella id to the price view, which recalculates
        /// through LoadData("ombrelloni").
        /// </summary>
        public void GenerateOmbrelloniView() { 

            if (Ombrelloni!=null && Ombrelloni.Count > 0) {
                _FormListView.AddSection(FirstTheme.Resources.Strings.Get("Scegli_ombrellone"));
                opPickerOmb = new FirstTheme.Product.Core.AssegnaOmbrelloneView(Ombrelloni);

                _FormListView.AddCustomView("ombrellone", opPickerOmb);
                opPickerOmb.SelectedOmbrelloneChanged += (sender, args) => {
                    SelectedOmbrellone = opPickerOmb.SelectedOmbrellone;                  
                    LoadGiorniOut();

                    string ombrelloni = "";

                    if (SelectedOmbrellone != null && !string.IsNullOrWhiteSpace(SelectedOmbrellone.id)) {
                        ombrelloni = SelectedOmbrellone.id;
                    }

                    if (_PriceView != null) {
                        _PriceView.Ombrelloni = ombrelloni;
                        _PriceView.LoadData("ombrelloni");
                    }

                };
            }
        }


        /// <summary>
        /// Handles the "continua" button of the booking-code step. A non-empty code is sent with
        /// every form value and valida_codice_prenotazione; a valid reply stores the seat count, id
        /// and code and rebuilds in invitato_prenotazione mode. An empty code rebuilds in
        /// nuova_prenotazione mode without a request. The codice_prenotazione key is read directly;
        /// it exists because this method is only wired to the button added with that text row.
        /// </summary>
        void ValidaCodPrenotazione() {
            IsLoading = true;
            Dictionary<string, string> dic = _FormListView.GetAllValues();
            dic["id_variante"] = IdVariante;
            dic["id_prodotto"] = IdProdotto;           

            if (!string.IsNullOrWhiteSpace(dic["codice_prenotazione"])) {
                dic["action"] = "valida_codice_prenotazione";


                HttpHelper http = new HttpHelper();
                http.Get<SendCodePrenotazioneHttpResponse>("api_add_item.php", dic);
                http.OnResult += async (s, e) => {
                    HttpHelperEventArgs<SendCodePrenotazioneHttpResponse> args
                    = (HttpHelperEventArgs<SendCodePrenotazioneHttpResponse>)e;
                    SendCodePrenotazioneHttpResponse response = args.response;
                    IsLoading = false;
                    // A reply with Success other than 1 leaves the page as it is; IsLoading has
                    // already been turned off above.
                    if (response.Success == 1) {
                        if (response.valid) {
                            IsLoading = false;
                            QtaPrenotazione = response.qta_prenotazione;
                            IdCodicePrenotazione = response.id;
                            CodicePrenotazione = dic["codice_prenotazione"];
                            await Prometheus.DisplayAlert("Codice: "+ dic["codice_prenotazione"], "La prenotazione ha un totale di " + response.qta_prenotazione + " posti a tavola", global::Prometheus.Resources.Strings.Get("ConfirmGeneric"), AlertKind.Success);
                            // Loading is switched back on for the rebuild; LoadView turns it off
                            // when the form is complete.
                            IsLoading = true;
                            LoadView("invitato_prenotazione");
                        }
                        else {
                           
                            IsLoading = false;
                            await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), "Codice Prenotazione non riconosciuto",
                            Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                        }
                    }
                };

                http.OnError += async (s, e) => {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                };
            }
            else {
                LoadView("nuova_prenotazione");
            }
        }

        /// <summary>
        /// Rebuilds the whole form from the current state, section by section. mode_load null is
        /// the normal entry, where a variant that needs a booking code stops after the code step.
        /// "invitato_prenotazione" adds the code and seat labels and continues, and
        /// "nuova_prenotazione" continues and asks AddSpecialFields for a price view with the
        /// booking quantity.
        /// </summary>
        public void LoadView(string mode_load = null) {

            _FormListView.ClearAll();

            // The rows are recreated, so earlier validation results no longer apply.
            _fieldsHaveBeenCheked = false;

            if (Product == null || CurrentVariante == null) return;

            _FormListView.AddSection();

 			string subtitle=Product.Name ;
			//Se il prodotto ha una sola variabile, allora mostra il nome della variabile.
			if(Product.Variables.Count==1 && Product.Variables [0].nome!=Product.Name)
			{
				subtitle= Product.Name + "\n"+Product.Variables [0].nome;
			}

            // Wraps the subtitle in quotes after "Configura" when this page configures part of an
            // existing booking.
            if (!string.IsNullOrWhiteSpace(idPrenotazioniProdotti)) {
                subtitle = "Configura \"" + subtitle + "\"";
            }

            _FormListView.AddCustomView("", new PLabel() { Text = subtitle, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, Margin = new Thickness(0, 0, 0, 10) });

            // Only the first image is shown. A non-null Images list is indexed at position zero,
            // so it is expected to hold at least one entry.
            if (Product.Images != null && !string.IsNullOrWhiteSpace(Product.Images[0].Preview))
            {
                _FormListView.AddCustomView("", new Xamarin.Forms.Image() { Source = Product.Images[0].Preview, HeightRequest = 120, Aspect = Aspect.AspectFill, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, 10) });
            }

            // For a product made of other products, each component is listed with its count, e.g.
            // Quanti 2 and name X give "n.2 X"; a single differently named variant replaces that
            // line with the name and the variant name. The confirm row then shows only "Continua".
            if (Product.ProdottiBox != null && Product.ProdottiBox.Count > 0)
            {

                BtnContinua = true;
                _FormListView.AddCustomView("", new PLabel() { Text = FirstTheme.Resources.Strings.Get("box_prodotto_title"), FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray, Margin = new Thickness(0, 0, 0, 10) });
                foreach (global::Prometheus.Core.Entities.Product prod in Product.ProdottiBox)
                {
                    subtitle = "n." + prod.Quanti + " " + prod.Name;
                    if (prod.Variables.Count == 1 && prod.Variables[0].nome != prod.Name)
                    {
                        subtitle = prod.Name + "\n" + prod.Variables[0].nome;
                    }

                    _FormListView.AddCustomView("", new PLabel() { Text = subtitle, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, Margin = new Thickness(0, 0, 0, 10) });

                    if (prod.Images != null && !string.IsNullOrWhiteSpace(prod.Images[0].Preview))
                    {
                        _FormListView.AddCustomView("", new Xamarin.Forms.Image() { Source = prod.Images[0].Preview, HeightRequest = 120, Aspect = Aspect.AspectFill, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, 10) });
                    }
                }
            }


            // Shown only when acting for an activity. Picking another customer clears the price
            // view so that a new one is built, then reloads everything, because prices and
            // availability are requested per customer.
            if (!string.IsNullOrWhiteSpace(SelectedActivityId)) {
                _FormListView.AddSection(FirstTheme.Resources.Strings.Get("Cliente"));
                TaggedCustomerPicker customClientPicker = new TaggedCustomerPicker() {
                    Tag = "cliente",
                    Title = "Cliente"
                };
                customClientPicker.selectedCliente = SelectedCliente;
                customClientPicker.selectedFiglio = SelectedFiglio;

                customClientPicker.CustomerChanged += (sender, args) => {
                    SelectedCliente = customClientPicker.selectedCliente;
                    SelectedFiglio = customClientPicker.selectedFiglio;
                    _PriceView = null;
                    Refresh();
                };


                _FormListView.AddCustomView(customClientPicker.Tag, customClientPicker, true);
            }

 


			_FormListView.AddSection();


            #region Add to Form: TITLE, CALENDAR

            // Always built, even when no picker is shown, because SendOrder looks up
            // VariablesIdAssociation to turn the selected label back into a variant id.
            GenerateVariablesList();
			if(Product.Variables!=null && Product.Variables.Count>1)
			{
                string msgPickerVariabili = global::Prometheus.Resources.Strings.Get("ChooseOffer");
                if (!string.IsNullOrWhiteSpace(Product.ScegliVariante)) {
                    msgPickerVariabili = Product.ScegliVariante;
                }
                
               
                // The variant picker appears only when there is a choice; its prompt can come from
                // the product's ScegliVariante text.
                _FormListView.AddSelectField("id_variante", msgPickerVariabili, VariablesList, true, VariableChanged);
			}

            //Potrebbe mancare se lo stesso client ha cancellato il suo immobile

            GenerateImmobiliList();
            // Builds the property list first so ImmobiliIdAssociation is ready for
            // ImmobiliChanged.
            if (Immobili!=null && Immobili.Count>0)
            {
                string msgPickerImmobili = "Scegli l'immobile";
                _FormListView.AddSelectField("id_immobile", msgPickerImmobili, ImmobiliList, true, ImmobiliChanged);
            }
            else {
                  // Quatarel "0" products can be booked without a property. The other values
                  // require one and leave the page.
                  if (Product.Quatarel != "0")
                  {
                      Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), "Devi prima inserire i tuoi Immobili dalla sezione Account",
                      Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);

                      ControllerPage.PopBack();
                  }
            }


            // A variant that requires a code, shown without a mode, stops after the code row and
            // its button. Dates, options and price are added only when ValidaCodPrenotazione calls
            // LoadView again with a mode.
            if (CurrentVariante.richiedi_codice == 1 && string.IsNullOrEmpty(mode_load))
            {
                _FormListView.AddSection();
                _FormListView.AddCustomView("", new PLabel() { Text = "Inserisci il codice di prenotazione, altrimenti verrà creato un nuovo codice con il quale potrai invitare altre persone all'evento", HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.White,TextColor = Color.Gray,Margin = new Thickness(0, 0, 0, 0), Padding=new Thickness(15,10,15,0), FontSize=13 });

                _FormListView.AddTextRow("codice_prenotazione", "codice di prenotazione", CodicePrenotazione, false);

                _FormListView.AddSection();
                _FormListView.AddCustomView(null, new ConfirmDeleteButtonsView(null, "continua", true) { 
                    Confirm = (sender, e) => {
                        ValidaCodPrenotazione();
                    }
                });
			
			    Device.BeginInvokeOnMainThread(() => {
                    _FormListView.ReloadListView();
                });

                IsLoading = false;

                // Leaves early, with loading off and no price view yet.
                return;
            }
            else if (!string.IsNullOrEmpty(mode_load) && mode_load == "invitato_prenotazione") {
                _FormListView.AddSection();
                _FormListView.AddCustomView("", new PLabel()
                {
                    Text = "Codice: " + CodicePrenotazione,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.White,TextColor = Color.Gray,Margin = new Thickness(0, 0, 0, 0), Padding=new Thickness(15,10,15,0), FontSize=14});

                _FormListView.AddCustomView("", new PLabel()
                {
                    Text =  "N. posti totali: " + QtaPrenotazione,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.White,TextColor = Color.Gray,Margin = new Thickness(0, 0, 0, 0), Padding=new Thickness(15,5,15,5), FontSize=14 });
            }


            // The store picker appears only with more than one store; GenerateSediList still runs
            // so that SedeChanged can resolve labels.
            _FormListView.AddSection();
            GenerateSediList();
			if(Product.Sedi!=null && Product.Sedi.Count>1)
			{
				_FormListView.AddSelectField("id_sede", "Scegli il Negozio", SediList, true,SedeChanged);
			}


            // Date pickers appear only for variants with a start date. Each picker opens the
            // current popup, which ReloadCalendars builds once the excluded days arrive.
            if (CurrentVariante.data_ora_inizio == "1")
            {
                _StartingDate = new Valsaria.UI.Forms.TaggedCalendarPicker();
                _StartingDate.ShowCalendar += (sender, args) =>
                {
                    ShowCalendarStart();
                };

                if (FromCalendarDate != null)
                {
                    // Applying the preset through the setter fills the picker and shows the price
                    // view.
                    SelectedStartingDate = FromCalendarDate;
                }


                // A real event date fixes the start date and locks the picker; the all-zero date
                // string is treated like an empty one. DateTime.Parse uses the current culture.
                if (!string.IsNullOrWhiteSpace(Product.DataEvento) && Product.DataEvento!= "0000-00-00 00:00:00")
                {
                    SelectedStartingDate = DateTime.Parse(Product.DataEvento);
                    _StartingDate.IsEnabled = false;
                }
                else {
                    _StartingDate.IsEnabled = true;
                }

                string calendarTitle = "";

                // With an end date the first picker is labelled "StartingDate", without one it is
                // labelled "Date".
                if (CurrentVariante.data_ora_fine == "1")
                {
                    calendarTitle = global::Prometheus.Resources.Strings.Get("StartingDate");
                }
                else {
                    calendarTitle = global::Prometheus.Resources.Strings.Get("Date");
                }

                View cView = GetCalendarRow(_StartingDate, calendarTitle);
                _FormListView.AddCustomView(null, cView, true);


                if (CurrentVariante.data_ora_fine == "1")
                {
                    _EndingDate = new Valsaria.UI.Forms.TaggedCalendarPicker();
                    _EndingDate.ShowCalendar += (sender, args) =>
                    {
                        ShowCalendarEnd();
                    };

                    _EndingDate.IsEnabled = true;
                    calendarTitle = "";
                    calendarTitle = global::Prometheus.Resources.Strings.Get("EndingDate");

                    cView = GetCalendarRow(_EndingDate, calendarTitle);
                    _FormListView.AddCustomView(null, cView, true);
                }
                

                // Requests the excluded days; the reply builds CalendarStart and CalendarEnd.
                LoadGiorniOut();
            }
            #endregion

            GenerateOmbrelloniView();

            // Always regenerated so that HourIdAssociation matches the current variant, even if no
            // slot row is added.
            GenerateHourList();
			if(CurrentVariante!=null && CurrentVariante.orario=="1")
			{
                // For events the first slot is not preselected, because the event's own slot is
                // applied at the end of LoadView.
                bool preSelezionaPrimo = true;
                if (!string.IsNullOrWhiteSpace(Product.DataEvento) && Product.DataEvento != "0000-00-00 00:00:00")
                {
                    preSelezionaPrimo = false;
                }

                _FormListView.AddSelectField("id_fascia", global::Prometheus.Resources.Strings.Get("ChooseTimeSlot"), HourList, preSelezionaPrimo, HourChanged);
			}

            // The single-operator picker appears only outside activity mode. A choice reloads the
            // excluded days and sends the price view that operator's id followed by a comma.
            if (string.IsNullOrWhiteSpace(SelectedActivityId) && Operatori != null && Operatori.Count>0) {
                _FormListView.AddSection(FirstTheme.Resources.Strings.Get("Scegli_operatore"));
                opPickerOper = new FirstTheme.Product.Core.AssegnaOperatoreView(Operatori);

                _FormListView.AddCustomView("operatore", opPickerOper);
                opPickerOper.SelectedOperatoreChanged += (sender, args) => {
                    SelectedOperator = opPickerOper.SelectedOperatore;
                    LoadGiorniOut();

                    string operatori = "";

                    if (SelectedOperator != null && !string.IsNullOrWhiteSpace(SelectedOperator.id)) {
                        operatori = SelectedOperator.id + ",";
                    }

                    if (_PriceView != null)
                    {
                        _PriceView.Operatori = operatori;
                        _PriceView.LoadData("operatori");
                    }

                };
            }

            #region  BUONO SPESA
            // The coupon text row is required whenever the variant accepts coupons.
            if (CurrentVariante != null && CurrentVariante.has_coupon == true)
            {
                _FormListView.AddTextRow("coupon", "Coupon", null, true);
            }

            #endregion 

            // Order matters: AddCustomFields resets fileFields and AddCampiFields then adds file
            // pickers to it, and both come before AddSpecialFields so that the price view follows
            // the options.
            AddCustomFields();





            AddCampiFields();




            if (!string.IsNullOrEmpty(mode_load) && mode_load == "nuova_prenotazione") {
                AddSpecialFields(true);
            }
            else {
                AddSpecialFields();
            }


            // Multi-operator picker for activity mode. After a change it rebuilds the
            // comma-terminated list from is_selected flags and reloads the price, but only while
            // the operator list is non-null.
            if (!string.IsNullOrWhiteSpace(SelectedActivityId) && Operatori != null) {
                _FormListView.AddSection(FirstTheme.Resources.Strings.Get("Operatori"));
                TaggedOperatorePicker customOperatoriPicker = new TaggedOperatorePicker()
                {
                    Tag = "operatori",
                    Title = "Operatori"
                };
                customOperatoriPicker.selectedOperatori = Operatori;

                customOperatoriPicker.OperatoreChanged += (sender, args) => {
                    Operatori = customOperatoriPicker.selectedOperatori;
                    LoadGiorniOut();

                    string operatori = "";
                    if (Operatori != null)
                    {

                        foreach (ReservationUser op in Operatori)
                        {
                            if (op.is_selected == true)
                            {
                                operatori = operatori + op.id + ",";
                            }
                        }
                        if (_PriceView != null)
                        {
                            _PriceView.Operatori = operatori;
                            _PriceView.LoadData("");
                        }
                    }


                };

                _FormListView.AddCustomView(customOperatoriPicker.Tag, customOperatoriPicker, true, false);
            }




            // Both button layouts confirm through SendFiles, which validates, uploads files and
            // then submits.
            _FormListView.AddSection();
            if (BtnContinua)
            {
                _FormListView.AddCustomView(null, new ConfirmDeleteButtonsView(null, "Continua", true)
                {
                    Confirm = (sender, e) =>
                    {
                        SendFiles();
                    }
                });
            }
            else
            {
                _FormListView.AddCustomView(null, new ConfirmDeleteButtonsView("Annulla", null)
                {
                    Confirm = (sender, e) =>
                    {
                        SendFiles();
                    },
                    Delete = (sender, e) =>
                    {
                        // Cancel goes back the same way the page was opened: pop for pushed pages,
                        // reset and close for modals.
                        if (!isModal)
                            ControllerPage.PopBack();
                        else
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                        }
                    }
                });
            }



            Device.BeginInvokeOnMainThread(() => {
                _FormListView.ReloadListView();
            });

            IsLoading = false;


            // Warns about preparation time; the minutes fill the placeholder of the
            // "ProductAwaitTime" format string.
            if (Product.PrepatationMinutes > 0)
            {
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"),
                    string.Format(global::Prometheus.Resources.Strings.Get("ProductAwaitTime"), Product.PrepatationMinutes.ToString()), Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
            }
        

            // For an event with time slots, the slot is fixed here: IdFascia takes the event slot,
            // the id_fascia row shows the event time and is disabled, and the excluded days and
            // price are reloaded for that slot. The row exists because orario "1" added it above.
            if (!string.IsNullOrWhiteSpace(Product.DataEvento) && Product.DataEvento!= "0000-00-00 00:00:00" && CurrentVariante != null &&   CurrentVariante.orario == "1"){
                IdFascia = Product.IdFasciaEvento;
                ILorvaraListViewItem _GTL = _FormListView.GetItemByTag("id_fascia");
                _GTL.Text = Product.OrarioEvento;
                _GTL.IsEnabled = false;
                LoadGiorniOut();

                if (_PriceView != null)
                {
                    _PriceView.IdFascia = IdFascia;
                    _PriceView.LoadData("fasce_orarie");
                }
            }
        }


        /// <summary>
        /// Set once validation passes, so the repeated SendFiles calls during uploads skip
        /// CheckFields; nothing shown here resets it.
        /// </summary>
        private bool checkPassed { get; set; }
        /// <summary>
        /// Position in fileFields of the next picker to look at; it moves forward past pickers that
        /// hold no file.
        /// </summary>
        private int indiceField { get; set; }

        /// <summary>
        /// Validates the form, then goes through fileFields from indiceField. A picker with a file
        /// sends its first file as a multipart save_file request; a picker without one is skipped.
        /// When no file fields are left, SendOrder runs. Every step re-enters this method, so
        /// uploads run one after another rather than in parallel.
        /// </summary>
        void SendFiles() {

            if (checkPassed || _FormListView.CheckFields()) {
                checkPassed = true;
                IsLoading = true;
                if (fileFields != null && fileFields.Count > 0 && indiceField < fileFields.Count) {
                    HttpHelper http = new HttpHelper();
                    TaggedFilePicker tfp = (TaggedFilePicker) fileFields[indiceField];
                    KeyValuePair<String, FileByteStream> kvfbs = tfp.getFirstFile();

                    // An empty picker is skipped by advancing the index and recursing, so optional
                    // file fields do not block the order.
                    if (kvfbs.Value != null) {
                        Dictionary<String, String> dic = new Dictionary<string, string>();
                        dic["action"] = "save_file";
                        dic["id_campo"] = tfp.Tag;
                        dic["code"] = codeCampi;
                        dic["id_prodotto"] = IdProdotto;
                        dic["id_var"] = IdVariante;
                        http.MultipartPost<UserSendFieldsHttpResponse>("api_add_item.php", dic, kvfbs);
                        http.OnResult += async (s, e) => {
                            HttpHelperEventArgs<UserSendFieldsHttpResponse> args
                            = (HttpHelperEventArgs<UserSendFieldsHttpResponse>)e;
                            UserSendFieldsHttpResponse response = args.response;

                            if (response.Success == 1)
                            {
                                // The server code is kept so that the next upload and the final
                                // order are sent under the same code.
                                codeCampi = response.code;
                                SendFiles();
                            }
                            else if (response.ErrorMessage == "")
                            {
                                IsLoading = false;
                                await Prometheus.DisplayUnknownError(null);
                            }
                            else
                            {
                                IsLoading = false;
                                await Prometheus.DisplayError(response.ErrorMessage);
                            }
                        };
                        http.OnError += async (s, e) => {
                            IsLoading = false;
                            await Prometheus.DisplayUnknownError(e);
                        };


                    } else {
                        indiceField = indiceField + 1;
                        SendFiles();
                    }
                }
                else{
                     SendOrder();
                }
               
            }
            else
            {
                // Failed validation only shows a warning; no upload or order starts.
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), string.Format("{0}.", Valsaria.Resources.Strings.Get("RequiredFieldsError")),
                    Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
            }
        }

        /// <summary>
        /// Turns the form values into the save_data payload. Select rows return display labels, so
        /// variant and slot labels are mapped back to ids; dates go out as yyyy-MM-dd, quantities
        /// come from the price view, and variant rules and codeCampi are added. Any exception is
        /// shown as an unknown error, and _fieldsHaveBeenCheked is set either way.
        /// </summary>
        void SendOrder()
        {
            try
            {
                Dictionary<String, String> dic = _FormListView.GetAllValues();
                // Without a variant picker, or with an unknown label, the current IdVariante is
                // used.
                if (dic.ContainsKey("id_variante") && VariablesIdAssociation.ContainsKey(dic["id_variante"]))
                {
                    dic["id_variante"] = VariablesIdAssociation[dic["id_variante"]];
                }
                else {
                    dic["id_variante"] = IdVariante;
                }


                // With a booking code, or with seats counted in the price view, the slot is sent
                // as IdFascia; otherwise the selected slot label is mapped to its id. When
                // CodicePrenotazione is empty, this check reads _PriceView, which AddSpecialFields
                // has set by the time a confirm button exists.
                if (!string.IsNullOrEmpty(CodicePrenotazione) || _PriceView.QtaPrenotazione > 0) {
                    dic["id_fascia"] = IdFascia;
                }
                else {
                    if (dic.ContainsKey("id_fascia") && HourIdAssociation.ContainsKey(dic["id_fascia"])) {
                        dic["id_fascia"] = HourIdAssociation[dic["id_fascia"]];
                    }
                }
                    


                if (SelectedStartingDate != null)
                {
                    dic["data_servizio"] = ((DateTime)SelectedStartingDate).ToString("yyyy-MM-dd");
                }

                if (SelectedEndingDate != null)
                {
                    dic["data_servizio_fine"] = ((DateTime)SelectedEndingDate).ToString("yyyy-MM-dd");
                }

                if (_PriceView != null)
                {
                    dic["qta"] = _PriceView.Quantita.ToString();

                    // The seat count is added only when the price view shows that field, as in
                    // nuova_prenotazione mode.
                    if (_PriceView.VisQtaPrenotazione)
                    {
                        dic["qta_prenotazione"] = _PriceView.QtaPrenotazione.ToString();
                    }

                }

                // Variant rules such as allowed days, holidays, weekdays and availability check go
                // with the order alongside the product expiry.
                dic["gg_ammessi"] = CurrentVariante.gg_ammessi;
                dic["scadenza"] = Product.Scadenza;


                dic["verifica_disponibilita"] = CurrentVariante.verifica_disponibilita;
                dic["festivita"] = CurrentVariante.festivita;
                dic["gg_settimana"] = CurrentVariante.gg_settimana;

                dic["id_prodotto"] = Product.Id;

    

                dic["code"] = codeCampi;


                if (!string.IsNullOrEmpty(CodicePrenotazione)) {
                    dic["codice_prenotazione"] = CodicePrenotazione;
                }

                SendRequest(dic);
            }
            catch (Exception ex)
            {
                Prometheus.DisplayUnknownError(ex);
            }
            _fieldsHaveBeenCheked = true;

        }

        /// <summary>
        /// Sends save_data with two parameter sets: lPostParams holds ids and selections kept on
        /// the page, and postParams holds the form values after option labels are mapped back to
        /// value ids. The reply decides what comes next: direct checkout when the server confirms
        /// the cart, the next product of a box, or a question about opening the cart.
        /// </summary>
        void SendRequest(Dictionary<string,string> postParams) {

            // A null dictionary is replaced, so the option mapping and the added keys below always
            // have something to write into.
            if(postParams==null) postParams = new Dictionary<string, string>();
            IsLoading = true;
            Dictionary<String, String> lPostParams = new Dictionary<string, string>();
            lPostParams["id_prodotto"] = IdProdotto;
            lPostParams["id_var"] = IdVariante;
            lPostParams["id_sede"] = IdSede;
            lPostParams["id_immobile"] = IdImmobile;
            // The payment id is sent only when a method was chosen.
            if(Pagamento!=null) lPostParams["id_pagamento"] = Pagamento.Id;
         
            lPostParams["action"] = "save_data";

            if (!string.IsNullOrWhiteSpace(SelectedActivityId)) {
                lPostParams["selected_activity_id"] = SelectedActivityId;
            }

            if (SelectedCliente != null) {
                lPostParams["selected_customer_id"] = SelectedCliente.id_cliente;
            }
            if (SelectedFiglio != null) {
                lPostParams["selected_figlio_id"] = SelectedFiglio.id;
            }

            string operatori = "";
            if (Operatori != null) {
                foreach (ReservationUser op in Operatori) {
                    if (op.is_selected) {
                        operatori = operatori + op.id + ",";
                    }
                }
                if (SelectedOperator != null && !string.IsNullOrWhiteSpace(SelectedOperator.id)) {
                    operatori = SelectedOperator.id + ",";
                }
                lPostParams["operatori"] = operatori;
             }

            
            if (SelectedOmbrellone != null) {
                lPostParams["ombrelloni"] = SelectedOmbrellone.id;
            }

            // The form returns option labels; each one is swapped for its value id through
            // CampiOriginalValuesAssociation. A multiselect value such as "Red, Blue" with keys
            // "5_Red" and "5_Blue" becomes their two ids joined by ", ". Labels that are not found
            // are kept unchanged.
            if (CurrentVariante != null && CurrentVariante.opzioni!=null && CurrentVariante.opzioni.Count>0) {
                foreach (Opzioni op in CurrentVariante.opzioni) {
                    var token = "opzione_" + op.id;

                    if (postParams.ContainsKey(token)) {
                        
                        if (op.selezione == "multiselect") {
                            List<string> selVals = new List<string>();

                            string[] vett = postParams[token].Split(", ", System.StringSplitOptions.None);
                            foreach (string selVal in vett) {
                                if (CampiOriginalValuesAssociation.ContainsKey(op.id + "_" + selVal)) {
                                    selVals.Add(CampiOriginalValuesAssociation[op.id + "_" + selVal]);
                                }
                                else {
                                    selVals.Add(selVal);
                                }
                            }
                            postParams[token] = string.Join(", ", selVals);
                        }
                        else {
                            if (CampiOriginalValuesAssociation.ContainsKey(op.id + "_" + postParams[token])) {
                                postParams[token] = CampiOriginalValuesAssociation[op.id + "_" + postParams[token]];
                            }
                        }
                    }
                }
            }

            postParams["id_prenotazioni_prodotti"] = idPrenotazioniProdotti;

            // Periods go as one JSON string field rather than as separate form fields.
            string periodiNot = JsonConvert.SerializeObject(PeriodiSos);
            postParams["periodiNot"] = periodiNot;

            HttpHelper http = new HttpHelper();
            http.Post<SendOrderHttpResponse>("api_add_item.php", lPostParams, postParams);

            http.OnResult += async (s, e) => {
                HttpHelperEventArgs<SendOrderHttpResponse> args
                = (HttpHelperEventArgs<SendOrderHttpResponse>)e;
                SendOrderHttpResponse response = args.response;

                IsLoading = false;
                // Every successful save also sends a product-customization event with the variant
                // name, product id and quantity to the Facebook tracking call.
                if (response.Success == 1)
                {
                    FBAppEventName eventName = FBAppEventName.CustomizeProduct;
                    Dictionary<String, Object> param = new Dictionary<string, object>()
                                {
                                    {"product", CurrentVariante.nome},
                                    {"product_id", IdProdotto},
                                    {"quantity", postParams["qta"]}
                                };
                    Prometheus.FacebookTrackEvent(eventName, param);

                    // Fare in questo modo per informare il server interrogano il totale nel DB
                    if (response.confirm_cart && response.prenotazione != null)
                    {
                        GenericHelpers.CheckLogin(async () => {

                            Dictionary<String, String> getParams = new Dictionary<string, string>();
                            getParams["confirm_cart"] = "true";

                            Dictionary<String, String> cPostParams = new Dictionary<string, string>
                                                    {
                                                        {"products", response.prenotazione.AllProdIds}
                                                    };

                            // Nothing to pay, so payment methods are dropped. For example, a net
                            // total of 0 leaves pMethod null and sends no payment fields.
                            if (response.prenotazione.totale_dapagare_netto <= 0)
                            {
                                response.prenotazione.metodi_pagamento = null;
                            }

                            PaymentMethod pMethod = null;

                            // With exactly one method it is preselected, and its id, gateway and
                            // PayPal flag are sent; with several, none is preselected.
                            if (response.prenotazione.metodi_pagamento != null && response.prenotazione.metodi_pagamento.Count == 1)
                            {
                                pMethod = response.prenotazione.metodi_pagamento[0];
                                cPostParams["id_pagamento"] = pMethod.Id;
                                cPostParams["gateway"] = pMethod.Gateway;
                                cPostParams["paypal"] = pMethod.IsPaypal == true ? "true" : "false";
                                
                                
                            }


                            response.prenotazione.app_skip_cart = true;
                            NewCartPage cart = new NewCartPage(response.prenotazione, pMethod, confirmOrder: true);

                            if (!string.IsNullOrWhiteSpace(SelectedActivityId))
                            {
                                cart.SelectedActivityId = SelectedActivityId;
                            }

                            if (SelectedCliente != null) {
                                cart.SelectedCustomerId = SelectedCliente.id_cliente;
                            }
                            if (SelectedFiglio != null) {
                                cart.SelectedFiglioId = SelectedFiglio.id;
                            }

                            cart.GetParams = getParams;
                            cart.PostParams = cPostParams;
                            if (isModal == true)
                            {
                                cart.isModal = isModal;
                                if (OnModalClosed != null)
                                {
                                    cart.OnModalClosed = OnModalClosed;
                                }
                                    

                                await ControllerPage.PushNewPage(cart);
                            }
                            else
                            {
                                ControllerPage.SetRootPage(cart);
                            }


                        });


                        

                        
                    }
                    // Caso di Prodotti in Box. Continuo ad aggiungere
                    else if (!string.IsNullOrWhiteSpace(response.id_prenotazioni_prodotti))
                    {
                        //Next Product
                        NewBookPage bp = new NewBookPage(response.next_prodotto, response.next_variante, null, null, response.id_prenotazioni_prodotti, response.btn_continua);
                        // Box products continue on a new instance of this page for the next
                        // product and variant, with the same booking id and the server's button
                        // choice; the modal-closed callback travels along the chain.
                        if (OnModalClosed != null)
                        {
                            bp.OnModalClosed = OnModalClosed;
                        }
                        await ControllerPage.PushNewPage(bp);

                    }
                    else {

                        // Message
                        string mesCarrello = string.Format("{0}! {1}", global::Prometheus.Resources.Strings.Get("ItemAdded"), global::Prometheus.Resources.Strings.Get("GoToCartQuestion"));
                        string yesCarrello = global::Prometheus.Resources.Strings.Get("GoToCart");

                        // A configured cart wording replaces the default message and button text
                        // with versions that name it.
                        if (!string.IsNullOrWhiteSpace(Configs.DicituraCarrello)) {
                            mesCarrello = string.Format("{0} {1}! {2} {3}", global::Prometheus.Resources.Strings.Get("ItemAdded2"), Configs.DicituraCarrello, global::Prometheus.Resources.Strings.Get("GoToCartQuestion2"), Configs.DicituraCarrello);
                            yesCarrello = string.Format("{0} {1}", global::Prometheus.Resources.Strings.Get("GoToCart2"), Configs.DicituraCarrello);
                        }

                        bool goToCart = await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), mesCarrello,
                        yesCarrello, global::Prometheus.Resources.Strings.Get("ContinueBrowsing"),
                        AlertKind.Success);


                        
                        // A pushed page is removed before any cart navigation, so the cart does
                        // not sit on top of a finished form; inside a modal the page stays until
                        // the cart is pushed or the modal is closed.
                        if (!isModal)
                            ControllerPage.PopBack();

                        

                        if (goToCart)
                        {
                            // Opens the cart without a specific booking; customer and activity
                            // context is carried over just as in the checkout branch.
                            NewCartPage cart = new NewCartPage(null, null, true);
                            if (!string.IsNullOrWhiteSpace(SelectedActivityId)) {
                                cart.SelectedActivityId = SelectedActivityId;
                            }
                            if (SelectedCliente != null) {
                                cart.SelectedCustomerId = SelectedCliente.id_cliente;
                            }
                            if (SelectedFiglio != null) {
                                cart.SelectedFiglioId = SelectedFiglio.id;
                            }
                            if (isModal == true)
                            {
                                cart.isModal = isModal;
                                if (OnModalClosed != null)
                                {
                                    cart.OnModalClosed = OnModalClosed;
                                }
                                await ControllerPage.PushNewPage(cart);
                            }
                            else
                            {
                                ControllerPage.SetRootPage(cart);
                            }

                        }
                        else {
                            if (isModal == true)
                            {
                                ControllerPage.ResetCustomControllerPage();
                                ControllerPage.CloseModalPage();
                            }
                        }

                    }

                    // The badge update runs after every successful save, whichever branch was
                    // taken.
                    NotificationManager.UpdateBadge(false, 0);
                }
                else {
                        // A failed save keeps the page and all entries, so the user can correct
                        // them and send again.
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error,
                        Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            http.OnError += async (s, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Shows the start popup only after ReloadCalendars has built it; earlier taps do nothing.
        /// </summary>
        void ShowCalendarStart() {
            if (CalendarStart != null) {
                ControllerPage.ShowPopup(CalendarStart);
            }
        }

        void ShowCalendarEnd() {
            if (CalendarEnd != null) {
                ControllerPage.ShowPopup(CalendarEnd);
            }
        }

        List<KeyValuePair<string, bool>> VariablesList { get; set; }
        Dictionary<string, string> VariablesIdAssociation { get; set; }
        /// <summary>
        /// One entry per variant, labelled with its name and selected where its id equals
        /// IdVariante. When two variants share a name, the label maps to the first id: variants
        /// "Standard" with ids 4 and 9 are both listed, but either choice resolves to 4.
        /// </summary>
        void GenerateVariablesList() {
            VariablesList = new List<KeyValuePair<string, bool>>();
            VariablesIdAssociation = new Dictionary<string, string>();

            if (Product==null || Product.Variables==null) return;
            for (int i = 0; i < Product.Variables.Count; i++) {
                int indice = i + 1;
                string item = Product.Variables[i].nome;
                bool selected;
                selected = IdVariante == Product.Variables[i].id ? true : false;
                KeyValuePair<string, bool> dr = new KeyValuePair<string, bool>(item, selected);
                VariablesList.Add(dr);
                if (!VariablesIdAssociation.ContainsKey(item)) {
                    VariablesIdAssociation.Add(item, Product.Variables[i].id);
                }
            }
        }

        List<KeyValuePair<string, bool>> ImmobiliList { get; set; }
        Dictionary<string, string> ImmobiliIdAssociation { get; set; }
        /// <summary>
        /// Each label is prefixed with its 1-based position, e.g. "1 - street, postcode town (XX) "
        /// with a trailing space. The numbering keeps labels of identical addresses distinct, so
        /// each one maps to its own id.
        /// </summary>
        void GenerateImmobiliList()
        {
            ImmobiliList = new List<KeyValuePair<string, bool>>();
            ImmobiliIdAssociation = new Dictionary<string, string>();

            if (Immobili == null) return;
            for (int i = 0; i < Immobili.Count; i++)
            {
                int indice = i + 1;
                string item = indice.ToString() + " - " + Immobili[i].indirizzo + ", " + Immobili[i].cap + " " + Immobili[i].comune + " (" + Immobili[i].sigla + ") ";
                bool selected;
                selected = IdImmobile == Immobili[i].id ? true : false;
                KeyValuePair<string, bool> dr = new KeyValuePair<string, bool>(item, selected);
                ImmobiliList.Add(dr);
                if (!ImmobiliIdAssociation.ContainsKey(item))
                {
                    ImmobiliIdAssociation.Add(item, Immobili[i].id);
                }
            }
        }

        List<KeyValuePair<string, bool>> SediList { get; set; }
        Dictionary<string, string> SediIdAssociation { get; set; }
        /// <summary>
        /// Labels are numbered like the property list, e.g. "2 - Centro", and the entry whose id
        /// equals IdSede is preselected.
        /// </summary>
        void GenerateSediList() {
            SediList = new List<KeyValuePair<string, bool>>();
            SediIdAssociation = new Dictionary<string, string>();

            if (Product == null || Product.Sedi == null) return;
            for (int i = 0; i < Product.Sedi.Count; i++) {
                int indice = i + 1;
                string item = indice.ToString() + " - " + Product.Sedi[i].sede;
                bool selected;
                selected = IdSede == Product.Sedi[i].id ? true : false;
                KeyValuePair<string, bool> dr = new KeyValuePair<string, bool>(item, selected);
                SediList.Add(dr);
                if (!SediIdAssociation.ContainsKey(item)) {
                    SediIdAssociation.Add(item, Product.Sedi[i].id);
                }
            }
        }

        List<KeyValuePair<string, bool>> HourList { get; set; }
        string SelectedHour { get; set; }
        Dictionary<string, string> HourIdAssociation { get; set; }
        /// <summary>
        /// One entry per slot, labelled "dalle - alle", or only "dalle" when there is no end time.
        /// With IdFascia null the first slot is selected; otherwise only the slot with that id is
        /// selected, and none if it does not match. SelectedHour keeps the last selected label.
        /// </summary>
        void GenerateHourList() {
            HourList = new List<KeyValuePair<string, bool>>();
            HourIdAssociation = new Dictionary<string, string>();

            if (CurrentVariante == null || CurrentVariante.fasce_orarie == null) return;
            for (int i = 0; i < CurrentVariante.fasce_orarie.Count; i++) {
                string orario = CurrentVariante.fasce_orarie[i].dalle;
                if (!string.IsNullOrWhiteSpace(CurrentVariante.fasce_orarie[i].alle)) {
                    orario = orario + " - " + CurrentVariante.fasce_orarie[i].alle;
                }
                bool selected = false;
                if (i == 0) selected = true;

                if (IdFascia != null) {
                    if (CurrentVariante.fasce_orarie[i].id == IdFascia) {
                        selected = true;
                    }
                    else {
                        selected = false;
                    }
                }

                KeyValuePair<string, bool> dr = new KeyValuePair<string, bool>(orario, selected);
                if (selected) SelectedHour = orario;
                HourList.Add(dr);
                if (!HourIdAssociation.ContainsKey(orario)) {
                    HourIdAssociation.Add(orario, CurrentVariante.fasce_orarie[i].id);
                }
            }
        }

        /// <summary>
        /// Resolves the label to a variant id; a real change drops the price view and reloads
        /// everything, since the variant decides the whole form.
        /// </summary>
        void VariableChanged(string newValue) {
            if (VariablesIdAssociation.ContainsKey(newValue)) {
                string idVariabile = VariablesIdAssociation[newValue];
                if (idVariabile != IdVariante) {
                    IdVariante = idVariabile;
                    _PriceView = null;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// A new property also clears the price view and reloads. The id reaches the server on
        /// save, and GenerateImmobiliList preselects it on rebuild.
        /// </summary>
        void ImmobiliChanged(string newValue)
        {
            if (ImmobiliIdAssociation.ContainsKey(newValue))
            {
                string idImmobile = ImmobiliIdAssociation[newValue];
                if (idImmobile != IdImmobile)
                {
                    IdImmobile = idImmobile;
                    _PriceView = null;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Unlike a variant change, the existing price view is kept and only gets the new store
        /// before the reload, so this path expects AddSpecialFields to have created it.
        /// </summary>
        void SedeChanged(string newValue) {
            if (SediIdAssociation.ContainsKey(newValue)){
                string idSede = SediIdAssociation[newValue];
                if (idSede != IdSede) {
                    IdSede = idSede;
                    _PriceView.IdSede = IdSede;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// A new slot does not rebuild the form; it only refreshes the excluded days and the price
        /// for that slot.
        /// </summary>
        void HourChanged(string newValue) {
            if (HourIdAssociation.ContainsKey(newValue)) {
                string idFascia = HourIdAssociation[newValue];
                if (idFascia != IdFascia) {
                    IdFascia = idFascia;
                    LoadGiorniOut();
                    if (_PriceView != null)
                    {
                        _PriceView.IdFascia = IdFascia;
                        _PriceView.LoadData("fasce_orarie");
                    }
                }
            }
        }

        /// <summary>
        /// Days the server reports as unavailable for the current selection; passed to both
        /// calendar popups.
        /// </summary>
        public List<DateTime> GiorniOut { get; set; }
        /// <summary>
        /// Asks the server for excluded days using the same selection parameters as get_data, plus
        /// the slot and the options that need availability checks. A success replaces GiorniOut and
        /// rebuilds the calendars, which may clear dates that are no longer available; a server
        /// error shows the page's own alert.
        /// </summary>
        void LoadGiorniOut()
        {

            Dictionary<string, string> PostParams = new Dictionary<string, string>();
            PostParams["id_prodotto"] = IdProdotto;
            PostParams["id_var"] = IdVariante;
            PostParams["id_fascia"] = IdFascia;
            PostParams["id_sede"] = IdSede;
            PostParams["action"] = "get_giorni_out";



            PostParams["id_prenotazioni_prodotti"] = idPrenotazioniProdotti;

            if (!string.IsNullOrWhiteSpace(SelectedActivityId)) {
                PostParams["selected_activity_id"] = SelectedActivityId;
            }

            string operatori = "";
            if (Operatori != null) {
                foreach (ReservationUser op in Operatori) {
                    if (op.is_selected) {
                        operatori = operatori + op.id + ",";
                    }
                }
                if (SelectedOperator != null && !string.IsNullOrWhiteSpace(SelectedOperator.id)) {
                    operatori = SelectedOperator.id + ",";
                }
                PostParams["operatori"] = operatori;
            }

            if(SelectedCliente!=null) {
                PostParams["selected_customer_id"] = SelectedCliente.id_cliente;
            }
            if(SelectedFiglio != null) {
                PostParams["selected_figlio_id"] = SelectedFiglio.id;
            }

           

            if (SelectedOmbrellone != null) {
                PostParams["ombrelloni"] = SelectedOmbrellone.id;
            }
            // Option ids go comma-terminated, e.g. ids 5 and 7 give "5,7,", and only when the
            // price view has some.
            if (_PriceView != null && _PriceView.SelectedOptions != null && _PriceView.SelectedOptions.Count > 0) {
                PostParams["opzioni"] =  String.Join(",", _PriceView.SelectedOptions) + ",";
            }

            HttpHelper http = new HttpHelper();
            http.Get<CheckGiorniOutHttpResponse>("api_add_item.php", PostParams);
            http.OnResult += (s, e) => {
                HttpHelperEventArgs<CheckGiorniOutHttpResponse> args
                = (HttpHelperEventArgs<CheckGiorniOutHttpResponse>)e;
                CheckGiorniOutHttpResponse response = args.response;
                if (response.Success == 1) {
                    GiorniOut = response.giorni_out;
                    ReloadCalendars();
                }
                else {
					DisplayAlert("Errore", response.Error, "Chiudi");
                }
            };
            http.OnError += async (s, e) => {
                await Prometheus.DisplayUnknownError(e);
            };
        }

        public List<ITaggedField> fileFields { get; set; }
        /// <summary>
        /// Adds one select or multiselect row per variant option and connects each row to the price
        /// view. Labels are the value, plus " - " and the formatted price when the price is
        /// positive; repeated labels get " (2)", " (3)" and so on, so "Small" twice becomes "Small"
        /// and "Small (2)". Preselection from ValoriOpzioni rebuilds the same labels to find the
        /// matching ones.
        /// </summary>
        void AddCustomFields() {
            fileFields = new List<ITaggedField>();
            if (CurrentVariante == null || CurrentVariante.opzioni==null || CurrentVariante.opzioni.Count==0) return;
            _FormListView.AddSection(FirstTheme.Resources.Strings.Get("Opzioni"));
            foreach (Opzioni opzione in CurrentVariante.opzioni) {
                string tag = "opzione_" + opzione.id;
                bool isNecessary = opzione.obbligatorio == "1" ? true : false;
                string title = opzione.opzione;
                if (opzione.obbligatorio == "1") title = title + " *";

                // Checkbox options are handled as multiselect, and any other unknown kind as
                // select, so every option ends in one of the two cases below.
                if (opzione.selezione == "checkbox") {
                    opzione.selezione = "multiselect";
			    }

			    if( (opzione.selezione!="select") && (opzione.selezione!="multiselect") ) {
                    opzione.selezione = "select";
			    }

                switch (opzione.selezione) {
                    case "select":
                        List<KeyValuePair<string, bool>> options = new List<KeyValuePair<string, bool>>();
                        Dictionary<string, string> metodo_calcolo = new Dictionary<string, string>();
                        Dictionary<string, string> ValuesOrderCalcoloAssociation = new Dictionary<string, string>();
                        Dictionary<string, string> ValuesOrderPriceAssociation = new Dictionary<string, string>();
                        Dictionary<string, string> ValuesOrderIdsAssociation = new Dictionary<string, string>();
                        Dictionary<string, int> contaValues = new Dictionary<string, int>();
                        bool skipRefresh = true;
                        if (opzione.valori != null && opzione.valori != null) {
                            if (!string.IsNullOrWhiteSpace(ValoriOpzioni)) {
                                string[] vettore = ValoriOpzioni.Split(",", System.StringSplitOptions.None);

                                // For each preselected id, the labels are rebuilt from scratch
                                // with a fresh counter, so the numbered suffixes match those built
                                // for the row below.
                                foreach (string scelta in vettore) {
                                        if (!string.IsNullOrWhiteSpace(scelta)) {
                                            foreach (OpzioniValori valoreOpzione in opzione.valori) {
                                                string valDefault = valoreOpzione.Prezzo > 0 ? valoreOpzione.valore + " - " + Prometheus.NumberFormat(valoreOpzione.prezzo, true) : valoreOpzione.valore;
                                                if (contaValues.ContainsKey(valDefault)) {
                                                    contaValues[valDefault] = contaValues[valDefault] + 1;
                                                    valDefault = valDefault + " (" + contaValues[valDefault].ToString() + ")";
                                                }
                                                else {
                                                    contaValues[valDefault] = 1;
                                                }

                                                if (valoreOpzione.id == scelta) {
                                                    CampiLastValSelectedIdsAssociation[tag] = valDefault;
                                                }
                                            }

                                            contaValues = new Dictionary<string, int>();
                                        }
                                }
                            }

                            foreach (OpzioniValori valoreOpzione in opzione.valori) {
                                string val = valoreOpzione.Prezzo > 0 ? valoreOpzione.valore + " - " + Prometheus.NumberFormat(valoreOpzione.prezzo, true) : valoreOpzione.valore;
                                if (contaValues.ContainsKey(val)) {
                                    contaValues[val] = contaValues[val] + 1;
                                    val = val + " (" + contaValues[val].ToString() + ")";
                                }
                                else {
                                    contaValues[val] = 1;
                                }
                                // Without preselection values the stored choice for this tag is
                                // cleared, so nothing is preselected.
                                if (string.IsNullOrWhiteSpace(ValoriOpzioni)) {
                                    CampiLastValSelectedIdsAssociation[tag] = "";
                                }

                                bool selectedValue = CampiLastValSelectedIdsAssociation.ContainsKey(tag) && val == CampiLastValSelectedIdsAssociation[tag];

                                options.Add(new KeyValuePair<string, bool>(val, selectedValue));
                                skipRefresh = true;

                                // Per-label lookups for price, calculation method and value id,
                                // used by the action when the selection changes.
                                ValuesOrderCalcoloAssociation[val] = valoreOpzione.calcolo;
                                ValuesOrderPriceAssociation[val] = valoreOpzione.prezzo;
                                ValuesOrderIdsAssociation[val] = valoreOpzione.id;

                                CampiOriginalValuesAssociation[opzione.id + "_" + val] = valoreOpzione.id;

                            }
                        }
                        // The first call after the row is built only clears skipRefresh; later
                        // calls update the price. The previous value's id is removed from
                        // SelectedOptions and the new one added when the option checks
                        // availability; then the stored old price is subtracted and the new one
                        // added to PrezzoAggiuntivoComplessivo for "complessivo" values, otherwise
                        // to PrezzoAggiuntivo. Any exception inside the update is caught and
                        // ignored.
                        Action<string> action = (string newVal) => {
                            if(!skipRefresh) {
                                try {
                                     if (opzione.verifica_disponibilita == "1") {
                                        if (_PriceView != null && _PriceView.SelectedOptions != null && !string.IsNullOrWhiteSpace(CampiLastValSelectedIdsAssociation[tag]) && ValuesOrderIdsAssociation.ContainsKey(CampiLastValSelectedIdsAssociation[tag])) {
                                            _PriceView.SelectedOptions.Remove(ValuesOrderIdsAssociation[CampiLastValSelectedIdsAssociation[tag]]);
                                        }
                                    }

                                    CampiLastValSelectedIdsAssociation[tag] = newVal;
                                    if (!CampiLastValIdsAssociation.ContainsKey(tag)) {
                                        CampiLastValIdsAssociation[tag] = 0;
                                    }
                                    double oldPrice = CampiLastValIdsAssociation[tag];
                                    string prezzo = "0";
                                    if (ValuesOrderPriceAssociation.ContainsKey(newVal)) {
                                        prezzo = ValuesOrderPriceAssociation[newVal];
                                        if(String.IsNullOrWhiteSpace(prezzo)) {
                                            prezzo = "0";
                                        }
                                    }
                                    // Decimal commas are accepted: "2,50" becomes "2.50" and
                                    // parses as 2.5; an empty price counts as "0".
                                    Double valSelezionato = Double.Parse(prezzo.Replace(",", ".").Trim(), CultureInfo.InvariantCulture);


                                    if (opzione.verifica_disponibilita == "1") {
                                        if (_PriceView != null && _PriceView.SelectedOptions != null && !string.IsNullOrWhiteSpace(CampiLastValSelectedIdsAssociation[tag]) && ValuesOrderIdsAssociation.ContainsKey(CampiLastValSelectedIdsAssociation[tag])) {
                                            _PriceView.SelectedOptions.Add(ValuesOrderIdsAssociation[CampiLastValSelectedIdsAssociation[tag]]);
                                        }
                                    }
                                       
                                    if (_PriceView != null) {

                                         if (ValuesOrderCalcoloAssociation.ContainsKey(newVal))
                                              metodo_calcolo[tag] = ValuesOrderCalcoloAssociation[newVal];


                                        if (metodo_calcolo[tag] == "complessivo") {
                                              _PriceView.PrezzoAggiuntivoComplessivo =  _PriceView.PrezzoAggiuntivoComplessivo - oldPrice;
                                              _PriceView.PrezzoAggiuntivoComplessivo =  _PriceView.PrezzoAggiuntivoComplessivo + valSelezionato;
                                                
                                        }
                                        else {
                                            _PriceView.PrezzoAggiuntivo =  _PriceView.PrezzoAggiuntivo - oldPrice;
                                            _PriceView.PrezzoAggiuntivo =  _PriceView.PrezzoAggiuntivo + valSelezionato;
                                                
                                        }
                                        _PriceView.LoadData("all");
                                        _PriceViewWrapper.IsVisible = _PriceView.IsVisible;
                                    }
                                    CampiLastValIdsAssociation[tag] = valSelezionato;
                                } catch (Exception ex) { }
                            }
                            skipRefresh = false;
                        };
                        _FormListView.AddSelectField(tag, title, options, isNecessary, action);

                        // Replays the preselected choice through the action; this call is the one
                        // that only clears skipRefresh.
                        if (!string.IsNullOrWhiteSpace(ValoriOpzioni) && CampiLastValSelectedIdsAssociation.ContainsKey(tag)) {
                            action(CampiLastValSelectedIdsAssociation[tag]);
                        }
                        break;
                    case "multiselect":
                        List<KeyValuePair<string, bool>> multioptions = new List<KeyValuePair<string, bool>>();
                        Dictionary<string, string> MultiValuesOrderCalcoloAssociation = new Dictionary<string, string>();
                        Dictionary<string, string> MultiValuesOrderPriceAssociation = new Dictionary<string, string>();
                        Dictionary<string, string> MultiValuesOrderIdsAssociation = new Dictionary<string, string>();
                        Dictionary<string, int> multicontaValues = new Dictionary<string, int>();
                        bool multiSkipRefresh = true;

                        // Multiselect preselection collects every label whose id appears in
                        // ValoriOpzioni and stores them joined with ", ", the same form the
                        // multiselect row returns.
                        if (opzione.valori != null && opzione.valori != null) {
                            if (!string.IsNullOrWhiteSpace(ValoriOpzioni)) {
                                List<String> toAdd = new List<string>();
                                string[] vettore = ValoriOpzioni.Split(",", System.StringSplitOptions.None);
                                foreach (string scelta in vettore) {
                                        if (!string.IsNullOrWhiteSpace(scelta)) {
                                            foreach (OpzioniValori valoreOpzione in opzione.valori) {
                                                string val = valoreOpzione.Prezzo > 0 ? valoreOpzione.valore + " - " + Prometheus.NumberFormat(valoreOpzione.prezzo, true) : valoreOpzione.valore;
                                                if (multicontaValues.ContainsKey(val)) {
                                                    multicontaValues[val] = multicontaValues[val] + 1;
                                                    val = val + " (" + multicontaValues[val].ToString() + ")";
                                                }
                                                else {
                                                    multicontaValues[val] = 1;
                                                }

                                                if (valoreOpzione.id == scelta) {
                                                    toAdd.Add(val);
                                                }
                                            }

                                            multicontaValues = new Dictionary<string, int>();
                                        }
                                }
                                CampiLastValSelectedIdsAssociation[tag] = String.Join(", ", toAdd);
                            }

                            foreach (OpzioniValori valoreOpzione in opzione.valori) {
                                string val = valoreOpzione.Prezzo > 0 ? valoreOpzione.valore + " - " + Prometheus.NumberFormat(valoreOpzione.prezzo, true) : valoreOpzione.valore;
                                if (multicontaValues.ContainsKey(val)) {
                                    multicontaValues[val] = multicontaValues[val] + 1;
                                    val = val + " (" + multicontaValues[val].ToString() + ")";
                                }
                                else {
                                    multicontaValues[val] = 1;
                                }
                                if (string.IsNullOrWhiteSpace(ValoriOpzioni)) {
                                    CampiLastValSelectedIdsAssociation[tag] = "";
                                }

                                // A value counts as selected when its label equals any of the
                                // stored labels.
                                string[] selectedOpts = CampiLastValSelectedIdsAssociation[tag].Split(", ", System.StringSplitOptions.None);
                                bool selectedValue = false;

                                foreach (String selectedOpt in selectedOpts) {
                                    selectedValue = selectedValue || val == selectedOpt;
                                }

                                multioptions.Add(new KeyValuePair<string, bool>(val, selectedValue));
                                multiSkipRefresh = true;

                                MultiValuesOrderPriceAssociation[val] = valoreOpzione.prezzo;
                                MultiValuesOrderIdsAssociation[val] = valoreOpzione.id;
                                MultiValuesOrderCalcoloAssociation[val] = valoreOpzione.calcolo;

                                CampiOriginalValuesAssociation[opzione.id + "_" + val] = valoreOpzione.id;                                  
                            }
                        }

                        // newVal holds all selected labels joined by ", ". Every selected price is
                        // summed into a per-item total and a "complessivo" total, and both price
                        // view totals are adjusted by the difference from the previous sums. For
                        // example, A at "1" per item plus B at "3" complessivo give 1 and 3. As in
                        // the select case, the first call only clears the skip flag and exceptions
                        // are ignored.
                        Action<string> multiaction = (string newVal) => {
                            if (!multiSkipRefresh) {
                                try {

                                    // Ids of the previous selection are removed first, so that
                                    // re-adding the current ones leaves no stale entries.
                                    if (_PriceView != null && _PriceView.SelectedOptions !=null && opzione.verifica_disponibilita == "1") {
                                        string valSel = CampiLastValSelectedIdsAssociation[tag];
                                        if (!string.IsNullOrWhiteSpace(valSel))
                                        {
                                            string[] vettoreOpzioni = valSel.Split(", ", System.StringSplitOptions.None);
                                            foreach (string scelta in vettoreOpzioni) {
                                                if (MultiValuesOrderIdsAssociation.ContainsKey(scelta)) {
                                                    _PriceView.SelectedOptions.Remove(MultiValuesOrderIdsAssociation[scelta]);
                                                }
                                            }
                                        }  
                                    }

                                    CampiLastValSelectedIdsAssociation[tag] = newVal;
                                    if (!CampiLastValIdsAssociation.ContainsKey(tag)) {
                                        CampiLastValIdsAssociation[tag] = 0;
                                    }
                                    double oldPrice = CampiLastValIdsAssociation[tag];

                                     if (!CampiLastValIdsAssociationComplessivo.ContainsKey(tag)) {
                                        CampiLastValIdsAssociationComplessivo[tag] = 0;
                                    }
                                        double oldPriceComplessivo = CampiLastValIdsAssociationComplessivo[tag];

                                    Double valSelezionato = 0;
                                     Double valSelezionatoComplessivo = 0;
                                    string[] vettopt = CampiLastValSelectedIdsAssociation[tag].Split(", ", System.StringSplitOptions.None);
                                    foreach (string scelta in vettopt) {
                                        if (MultiValuesOrderIdsAssociation.ContainsKey(scelta) && _PriceView.SelectedOptions != null && opzione.verifica_disponibilita == "1") {
                                            _PriceView.SelectedOptions.Add(MultiValuesOrderIdsAssociation[scelta]);
                                        }


                                        if (MultiValuesOrderPriceAssociation.ContainsKey(scelta)) {

                                            if(String.IsNullOrWhiteSpace(MultiValuesOrderPriceAssociation[scelta])){
                                                MultiValuesOrderPriceAssociation[scelta] = "0";
                                            }
                                            if(MultiValuesOrderCalcoloAssociation[scelta]=="complessivo"){
                                                valSelezionatoComplessivo = valSelezionatoComplessivo + Double.Parse(MultiValuesOrderPriceAssociation[scelta].Replace(",", ".").Trim(), CultureInfo.InvariantCulture);
                                            }else{
                                                valSelezionato = valSelezionato + Double.Parse(MultiValuesOrderPriceAssociation[scelta].Replace(",", ".").Trim(), CultureInfo.InvariantCulture);

                                            }
                                        }
                                    }

                                    if (_PriceView != null) {
                                       
                                            _PriceView.PrezzoAggiuntivoComplessivo =  _PriceView.PrezzoAggiuntivoComplessivo - oldPriceComplessivo;
                                            _PriceView.PrezzoAggiuntivoComplessivo =  _PriceView.PrezzoAggiuntivoComplessivo + valSelezionatoComplessivo;
                                                
                                        
                                            _PriceView.PrezzoAggiuntivo =  _PriceView.PrezzoAggiuntivo - oldPrice;
                                            _PriceView.PrezzoAggiuntivo =  _PriceView.PrezzoAggiuntivo + valSelezionato;
                                        
                                        _PriceView.LoadData("all");
                                        _PriceViewWrapper.IsVisible = _PriceView.IsVisible;
                                    }
                                    CampiLastValIdsAssociation[tag] = valSelezionato;
                                     CampiLastValIdsAssociationComplessivo[tag] = valSelezionatoComplessivo;
                                } catch(Exception ex) { }

                            }
                            multiSkipRefresh = false;
                        };

                        _FormListView.AddMultiSelectField(tag, title, multioptions, isNecessary, multiaction);

                        if (!string.IsNullOrWhiteSpace(ValoriOpzioni) && CampiLastValSelectedIdsAssociation.ContainsKey(tag)) {
                            multiaction(CampiLastValSelectedIdsAssociation[tag]);
                        }

                        // The stored selection is cleared after the row is built and any replay is
                        // done, so the next selection starts from empty.
                        CampiLastValSelectedIdsAssociation[tag] = "";
                        break;
                    default: continue;
                }
            }

            // Preselection values are used once; later rebuilds do not apply them again.
            ValoriOpzioni = null;
        }

        /// <summary>
        /// Adds the variant's custom fields, tagged "campo_" plus the field id, with a row type
        /// chosen from the field type. Stored answers become initial values. Fields flagged Hide
        /// start hidden and are shown only by RicaricaCampi. Select and multiselect fields that
        /// trigger conditional rules call RicaricaCampi on change, and file pickers are collected
        /// in fileFields for SendFiles.
        /// </summary>
        void AddCampiFields() {
            if (CurrentVariante == null || CurrentVariante.campi == null || CurrentVariante.campi.Count == 0) return;
            _FormListView.AddSection(FirstTheme.Resources.Strings.Get("Campi"));
            Vettore = new Dictionary<string, string>() { };

            foreach (MissingField missingField in CurrentVariante.campi) {
                bool _hide = missingField.Hide == true ? true : false;
                string tag = "campo_" + missingField.Id;
                bool isNecessary = missingField.IsRequired == "1" ? true : false;
                string title = missingField.Name;
                if (missingField.IsRequired == "1") title = title + " *";

                if (missingField.Answer != null) {
                    Vettore.Add(missingField.Id, missingField.Answer);
                }

                switch (missingField.Type) {
                    case "text":

                        // Text fields with the "indirizzo" logic type use a dedicated address view
                        // instead of a plain text row.
                        if (!string.IsNullOrWhiteSpace(missingField.LogicFieldType) && missingField.LogicFieldType== "indirizzo") {
                                LorvaraCustomViewObject field = new LorvaraCustomViewObject() { Value = missingField.Answer, Tag = tag, Text = title, IsNecessary = isNecessary, NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired") };

                                field.CustomView = new LorvaraIndirizzoView(field);

                                _FormListView.AddToForm(field);
                        }
                        else {

                            _FormListView.AddTextRow(tag, title, missingField.Answer, isNecessary, true, _hide);
                        }
                        break;
                    case "textarea":
                        _FormListView.AddTextArea(tag, title, missingField.Answer, isNecessary, true, _hide);
                        break;
                    case "select":
                        List<KeyValuePair<string, bool>> options = new List<KeyValuePair<string, bool>>();
                        if (missingField.Values != null && missingField.Values != null) {
                            foreach (string val in missingField.Values) {
                                bool selectedValue = val == missingField.Answer;
                                options.Add(new KeyValuePair<string, bool>(val, selectedValue));
                            }
                        }

                        // If this field drives conditional fields, visibility is recalculated and
                        // nothing else runs. Otherwise a value that differs from the recorded one,
                        // or is seen for the first time, is recorded and the list is redrawn.
                        Action<string> action = (string newVal) => {

                         if (CheckCampoifReload(missingField.Id))
                        {
                            RicaricaCampi(CurrentVariante.campi);
                            return;
                        }

						if(newVal!=null)
						{
							if(Vettore.ContainsKey(missingField.Id)){
								if(newVal!=Vettore[missingField.Id])
								{
									Device.BeginInvokeOnMainThread(() => {
									_FormListView.ReloadListView(true);
									});

									Vettore[missingField.Id] = newVal;
								}
							}
							else {
								Device.BeginInvokeOnMainThread(() => {
									_FormListView.ReloadListView(true);
								});

								Vettore.Add(missingField.Id, newVal);
							}
						}
                    };
                        _FormListView.AddSelectField(tag, title, options, isNecessary, action, _hide);
                        break;
                    case "checkbox":
                    case "multiselect":
                        List<KeyValuePair<string, bool>> multioptions = new List<KeyValuePair<string, bool>>();
                        if (missingField.Values != null && missingField.Values != null) {
                            foreach (string val in missingField.Values) {
                                bool selectedValue = false;
                                if (missingField.Answers != null) {
                                    foreach (string selectedVal in missingField.Answers) {
                                        selectedValue = selectedValue || val == selectedVal;
                                    }
                                }
                                multioptions.Add(new KeyValuePair<string, bool>(val, selectedValue));
                            }
                        }

                        // Multiselect fields only recalculate conditional visibility; they record
                        // no previous value.
                        Action<string> multiaction = (string newVal) => {

                        if (CheckCampoifReload(missingField.Id))
                        {
                            RicaricaCampi(CurrentVariante.campi);
                        }
					};
                        _FormListView.AddMultiSelectField(tag, title, multioptions, isNecessary, multiaction, _hide);
                        break;
                    // Range fields take optional stored start and end answers; blank answers
                    // become null.
                    case "range":
                        string answer1 = null;
                        string answer2 = null;
                        if (!string.IsNullOrWhiteSpace(missingField.AnswerStartingValue)) {
                            answer1 = missingField.AnswerStartingValue;
                        }
                        if (!string.IsNullOrWhiteSpace(missingField.AnswerEndingValue)) {
                            answer2 = missingField.AnswerEndingValue;
                        }
                        _FormListView.AddRangeField(tag, title, "Da:", answer1, "A:", answer2, isNecessary, _hide);
                        break;
                    // A missing or unparsable answer, including null, makes DateTime.Parse throw;
                    // the catch leaves the date empty.
                    case "data":
                    case "native-data":
                        DateTime? answer = null;
                        try {
                            answer = DateTime.Parse(missingField.Answer);
                        }
                        catch (Exception ex) {

                        }
                        _FormListView.AddDateField(tag, title, answer, isNecessary, _hide);
                        break;
                    // A single-file picker shows the stored file with its name when there is one,
                    // otherwise one empty slot. The cell updates when the content changes, so the
                    // required check sees a newly picked file.
                    case "file":
                        TaggedFilePicker tfpf = new TaggedFilePicker(FieldType.File);
                        tfpf.Title = title;

                        LorvaraCustomViewObject fieldf;

                        tfpf.Tag = tag;
                        if (!string.IsNullOrWhiteSpace(missingField.Answer)) {
                            tfpf.AddNewFileBoxView(missingField.Answer, missingField.Filename);
                        } else {
                            tfpf.AddNewFileBoxView(null);
                        }
                        
                        fieldf = new LorvaraCustomViewObject() { CustomView = tfpf, IsNecessary = isNecessary, NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired") };
                        tfpf.ContentChanged += (sender, e) => {
                            ((ILorvaraCustomViewItem)fieldf).UpdateCell();
                        };

                        fileFields.Add(tfpf);

                        fieldf.IsVisible = !_hide;
                        _FormListView.AddToForm(fieldf);
                        break;

                    // Stored files are paired with their names by index; entries without a
                    // matching name are skipped by the catch. An empty slot is always added at the
                    // end for a new file.
                    case "multifile":
                        TaggedFilePicker tfp = new TaggedFilePicker(FieldType.MultiFile);
                        tfp.Title = title;
                        LorvaraCustomViewObject field1;

                        tfp.Tag = tag;
                        if (missingField.Answers != null && missingField.Filenames != null) {
                            for (int aw = 0; aw < missingField.Answers.Count; aw++) {
                                try {
                                    tfp.AddNewFileBoxView(missingField.Answers[aw], missingField.Filenames[aw]);
                                } catch { }
                            }
                        }
                        tfp.AddNewFileBoxView(null);
                        field1 = new LorvaraCustomViewObject() { CustomView = tfp, IsNecessary = isNecessary, NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired") };
                        tfp.ContentChanged += (sender, e) => {
                            ((ILorvaraCustomViewItem)field1).UpdateCell();
                        };

                        fileFields.Add(tfp);

                        field1.IsVisible = !_hide;
                        _FormListView.AddToForm(field1);
                        break;
                    default: continue;
                }
            }
        }

        /// <summary>
        /// Kept across LoadView calls so that price state survives rebuilds; variant, property and
        /// customer changes set it to null to force a new one.
        /// </summary>
        PrezziView _PriceView { get; set; }
        View _PriceViewWrapper { get; set; }
        /// <summary>
        /// Adds the payment-method summary and the price view. The payment list appears only when a
        /// locally estimated total is above zero: the full total minus the absolute discount
        /// (totale − totale_sconto), minus the percentage discount of the full total, minus the
        /// voucher value. For instance, 100 with totale_sconto 90 and a voucher of 5 gives 85. The
        /// price view gets the current store, slot, umbrella, operators and payment.
        /// </summary>
        void AddSpecialFields(bool qtaPrenotazione = false) {
            _FormListView.AddSection();
            double? totale = CurrentVariante.prezzo_reale.totale;

            if (CurrentVariante.prezzo_reale.sconto > 0)
            {
                double? totaleBase = totale;
                var totaleOriginale = CurrentVariante.prezzo_reale.totale;
                var totaleScontato = CurrentVariante.prezzo_reale.totale_sconto;

                var double_totale = totaleOriginale - totaleScontato;
                totale = totaleBase - double_totale;
                

            }

            if (CurrentVariante.sconto > 0)
            {
                double? totaleBase = totale;
                var sconto = CurrentVariante.prezzo_reale.totale * (CurrentVariante.sconto / 100);
          

                totale = totaleBase - sconto;
            }

            if (CurrentVariante.valore_buono_spesa > 0)
            {
                double? totaleBase = totale;
                var valoreBuono = CurrentVariante.valore_buono_spesa;

                totale = totaleBase - valoreBuono;

            }

            if (Product.PayMethods!=null && Product.PayMethods.Count > 0 && totale > 0)
            {
                StackLayout sl = new StackLayout();
                foreach (PaymentMethod pm in Product.PayMethods)
                {
                    Label l = new Label() { Text = pm.Method, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End };
                    sl.Children.Add(l);
                    // E-commerce methods also show a preview of the cards their gateway accepts.
                    if (pm.Ecommerce == "1") {
                        Grid g = Prometheus.GetCardsPreview(pm.Gateway, true);
                        g.HorizontalOptions = LayoutOptions.End;
                        sl.Children.Add(g);
                    }
                }

                View v = GetLorvaraView(sl, FirstTheme.Resources.Strings.Get("PaymentMethods"));
                _FormListView.AddCustomView(null, v);
            }

            // A new view is built when none exists. An existing one is reused and reloaded only
            // when the variant checks availability.
            if (_PriceView == null)
            {
                _PriceView = new PrezziView(CurrentVariante, Product, this, qtaPrenotazione);
            }else if(CurrentVariante.verifica_disponibilita=="1") {
                _PriceView.LoadData("all");
            }

            if (Pagamento != null) {
                _PriceView.Metodo = Pagamento.Method;
                _PriceView.CostoMetodo = double.Parse(Pagamento.Effort, CultureInfo.InvariantCulture);
            }

            if (IdSede!=null) {
                _PriceView.IdSede = IdSede;
            }

            if (IdFascia != null) {
                _PriceView.IdFascia = IdFascia;
            }

            if (SelectedOmbrellone != null) {
                _PriceView.Ombrelloni = SelectedOmbrellone.id;
            }

            string operatori = "";
            if (Operatori != null) {
                foreach (ReservationUser op in Operatori) {
                    if (op.is_selected) {
                        operatori = operatori + op.id + ",";
                    }
                }
                if (SelectedOperator != null && !string.IsNullOrWhiteSpace(SelectedOperator.id)) {
                    operatori = SelectedOperator.id + ",";
                }
                _PriceView.Operatori = operatori;
            }
            
            _PriceView.ContentChanged += (sender, args) => {};

            _PriceViewWrapper = GetLorvaraView(_PriceView, null);


            // Variants with dates keep the price hidden until a start date is chosen; the start
            // setter then shows it.
            if (CurrentVariante.data_ora_inizio == "1")
            {
                _PriceView.IsVisible = false;
                _PriceViewWrapper.IsVisible = false;
            }

            // The wrapper follows the price view, so a price view that hides itself also hides its
            // row.
            _PriceView.ContentChanged += (sender, args) => {
                _PriceViewWrapper.IsVisible = _PriceView.IsVisible;
            };

            _FormListView.AddCustomView(null, _PriceViewWrapper);
        }


        /// <summary>
        /// Puts a calendar picker in the same titled wrapper as other custom rows.
        /// </summary>
        View GetCalendarRow(Valsaria.UI.Forms.TaggedCalendarPicker picker, string title) {
            View view = GetLorvaraView(picker, title);

            return view;
        }

        View GetLorvaraView(View view, string title) {
            LorvaraWrapperView vwv = new LorvaraWrapperView(title, view);

            return vwv;
        }



        /// <summary>
        /// Reports whether any conditional rule uses this field as its trigger and lists fields to
        /// show; only then do its changes need RicaricaCampi.
        /// </summary>
        bool CheckCampoifReload(string id_campo)
        {
            if (CurrentVariante.valori_condizionali_campi == null || CurrentVariante.valori_condizionali_campi.Count == 0) return false;
            foreach (ValoreCondizionaleCampo valCampo in CurrentVariante.valori_condizionali_campi)
            {
                if (valCampo.campo == id_campo && valCampo.campi != null && valCampo.campi.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recalculates which hidden fields to show. Each non-empty form value of a trigger field
        /// is matched against the rule's valore, either exactly or inside a ", " list: with value
        /// "A, B" and valore "B", the ", B" part matches. The rule's fields are shown and enabled;
        /// every other Hide field is hidden, disabled and cleared. The list is redrawn only when
        /// something changed.
        /// </summary>
        void RicaricaCampi(List<MissingField> MissingFields) {
            List<string> campiToShow = new List<string>();

            if (CurrentVariante.valori_condizionali_campi == null || CurrentVariante.valori_condizionali_campi.Count == 0) return;

            var inputValues = _FormListView.GetAllValues();
            foreach (KeyValuePair<string, string> kvp in inputValues)
            {
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    foreach (ValoreCondizionaleCampo valCampo in CurrentVariante.valori_condizionali_campi)
                    {
                        if (kvp.Key == "campo_"+valCampo.campo)
                        {
                            if (kvp.Value == valCampo.valore || kvp.Value.IndexOf(valCampo.valore + ",") != -1 || kvp.Value.IndexOf(", "+valCampo.valore) != -1)
                            {
                                if(valCampo.campi !=null && valCampo.campi.Count > 0)
                                {
                                    foreach(string campo in valCampo.campi)
                                    {
                                        campiToShow.Add(campo);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            bool haModificato = false;
            foreach (MissingField missingField in MissingFields)
            {
                // Only fields flagged Hide are managed here; fields visible from the start are
                // never hidden by these rules.
                if (missingField.Hide != null)
                {
                    if ((bool)missingField.Hide == true)
                    {
                        bool camposhow = false;
                        ILorvaraListViewItem viewitem = _FormListView.GetItemByTag("campo_" + missingField.Id);
                        if (viewitem == null) continue;

                        if(campiToShow != null && campiToShow.Count > 0)
                        {
                            foreach(string campo in campiToShow)
                            {
                                if(campo == missingField.Id)
                                {
                                    camposhow = true;
                                    if (!viewitem.IsVisible)
                                    {
                                        viewitem.IsVisible = true;
                                        viewitem.IsEnabled = true;
                                        haModificato = true;
                                    }
                                }
                            }
                        }
                       

                        // A field that no rule asks for is hidden and its value cleared, so stale
                        // answers are not sent with the order.
                        if (camposhow == false)
                        {
                            if (viewitem.IsVisible)
                            {
                                viewitem.IsVisible = false;
                                viewitem.IsEnabled = false;
                                viewitem.Value = null;
                                haModificato = true;
                            } 
                        }
                    }
                }
            }

            if (haModificato)
            {
                Device.BeginInvokeOnMainThread(() => {
                    _FormListView.ReloadListView(true);
                });
            }
            
        }
    }
}
