/*
 * Builds a delivery form from the OpzioneConsegna passed to the constructor, with a required
 * calendar date field, a required time-slot picker and confirm/cancel buttons. The first DidAppear
 * runs LoadView, which rebuilds the calendar popup from the option's holidays, allowed dates and
 * week days. A chosen date goes through the SelectedStartingDate setter, which updates the field,
 * rebuilds the calendar and asks the server for that date's time slots; the reply replaces
 * fasce_orarie and refills the picker. Confirming validates the fields, maps the chosen slot label
 * back to its id and posts everything with action save_consegna. The reply either opens a page for
 * more required fields or hands the order id back to the cart page.
 */
using System;
using System.Collections.Generic;
using Prometheus.Admin.Customers;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.FirstTheme.User;
using Prometheus.FirstTheme.User.Core;
using Prometheus.Resources;
using Prometheus.UI.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using static Prometheus.Navigation.ControllerPage;

namespace Prometheus.FirstTheme.Product
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsegnaPage : XFFormPage, IRefreshablePage
    {
        /// <summary>
        /// Guards the DidAppear handler so Refresh runs only on the first appearance, not every
        /// time the page is shown again.
        /// </summary>
        bool _loaded = false;
        bool _fieldsHaveBeenCheked;

        List<MissingField> MoreRequiredFields { get; set; }
        string _idOrder { get; set; }
        OpzioneConsegna OpzioniConsegna { get; set; }
        public string IdOrder { get; set; }

        /// <summary>
        /// Maps each slot label shown in the picker to its slot id; rebuilt by GenerateHourList,
        /// and when two slots give the same label only the first slot's id is kept.
        /// </summary>
        private Dictionary<string, string> HourIdAssociation { get; set; }
        private string IdFascia {get; set;}

        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        public Dictionary<string, string> PostOpzioniParams { get; set; }
        public NewCartPage FromCartPage { get; set; }
        public static Clienti SelectedCliente { get; set; }

            DateTime? _selectedStartingDate { get; set; }
            /// <summary>
            /// Setting this property drives the whole chain: the date field text, a rebuilt
            /// calendar and a new slot request. ReloadCalendars can set it back to null when the
            /// new calendar rejects the day, which re-enters this setter before the outer call
            /// finishes.
            /// </summary>
            public DateTime? SelectedStartingDate
            {
                get { return _selectedStartingDate; }
                set
                {
                    _selectedStartingDate = value;

                    if (StartingDate != null && _selectedStartingDate != null)
                    {
                        StartingDate.SelectedDate = _selectedStartingDate;
                        // The field shows the day with the culture's full month name, while every
                        // value sent to the server uses the yyyy-MM-dd form.
                        StartingDate.Value = _selectedStartingDate.Value.ToString("dd MMMM yyyy");
                        ReloadCalendars();
                    }
                    else
                    {
                        if (StartingDate != null)
                        {
                            StartingDate.SelectedDate = null;
                            StartingDate.Value = null;
                        }
                    }

                    // Runs whether the date was set or cleared, so the slots are requested again,
                    // without a date, after a reset.
                    LoadHourListConsegnaData();
                }
            }
            public CalendarPopup CalendarStart { get; set; }
            XFTaggedPicker _hourPicker { get; set; }
            List<string> HourList { get; set; }

            /// <summary>
            /// Sends a GET with action get_hourlist_consegna for this option, adding data_consegna
            /// only when a date is selected. On success the returned slots replace fasce_orarie and
            /// the picker is refilled; on a failure reply or an HTTP error an alert is shown.
            /// AppIsLoading is cleared on every outcome.
            /// </summary>
            public void LoadHourListConsegnaData()
            {
                Prometheus.AppIsLoading = true;
                Dictionary<string, string> getParams = new Dictionary<string, string>()
                {
                    { "action", "get_hourlist_consegna" },
                    { "id_opzione", OpzioniConsegna.id }
                };
                if (SelectedStartingDate != null)
                {
                    getParams["data_consegna"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");
                }

                HttpHelper helper = new HttpHelper();
                //chiamata al server
                helper.Get<AggiornaHourListConsegnaHttpResponse>("api_carrello_v3.php", getParams, null);

                helper.OnResult += async (object sender, EventArgs e) =>
                {
                    var he = (HttpHelperEventArgs<AggiornaHourListConsegnaHttpResponse>)e;
                    AggiornaHourListConsegnaHttpResponse response = he.response;
                    if (response.Success == 1)
                    {
                        OpzioniConsegna.fasce_orarie = response.fasce_orarie;
                        // ricaricaHour moves the picker update onto the main thread, because this
                        // handler runs when the HTTP reply arrives.
                        ricaricaHour();
                    }
                    else
                    {
                        Prometheus.DisplayAlert("Errore", response.Error, "Chiudi", AlertKind.Error);
                    }

                    Prometheus.AppIsLoading = false;
                };

                helper.OnError += async (object sender, Exception e) =>
                {
                    Prometheus.AppIsLoading = false;
                    await Prometheus.DisplayAlert("Errore", "Errore sconosciuto", "Chiudi", AlertKind.Error);
                };
            }

            /// <summary>
            /// Only stores the option and hooks DidAppear; the form itself is not built until the
            /// page first appears.
            /// </summary>
            public ConsegnaPage(OpzioneConsegna opzioni_consegna)
            {
                InitializeComponent();
                OpzioniConsegna = opzioni_consegna;
            Title = Strings.Get("Consegna");

            DidAppear += (sender, e) =>
                {
                    if (!_loaded)
                    {
                        _loaded = true;
                        Refresh();
                    }
                };

            Prometheus.TrackEvent("Page: \"Book Page\" visited (NewBookPage)");
            }

            /// <summary>
            /// Creates a new popup on every call, built from the option's holidays, allowed dates
            /// and week days together with today's date and the current selection, so that the
            /// popup always shows the latest selection.
            /// </summary>
            private void ReloadCalendars()
            {
                DateTime? freeDateA = this.SelectedStartingDate;

                List<Festivita> avvisi = OpzioniConsegna.ParsedFestivita;
                List<DateTime> giorniAmmessi = OpzioniConsegna.ParsedGiorniAmmessi;
                List<string> settimane = OpzioniConsegna.ParsedGiorniSettimena;
                CalendarStart = new CalendarPopup(avvisi, giorniAmmessi, settimane, null, DateTime.Today, freeDateA, null);
                // The picked date goes through the SelectedStartingDate setter, so choosing a day
                // also reloads the calendar and the slots.
                CalendarStart.OnResult += (object s, OnPopupResultEventArgs<DateTime> a) =>
                {
                    DateTime date = a.Result;

                    SelectedStartingDate = date;
                };

                // Drops a selection the rebuilt calendar reports as unavailable; the setter then
                // clears the field and requests slots without a date.
                if (SelectedStartingDate != null && !CalendarStart.IsDayAvailabe(SelectedStartingDate.Value))
                {
                    SelectedStartingDate = null;
                }
            }

            public void Refresh()
            {
                LoadView();
            }

            XFTaggedCalendarPicker StartingDate { get; set; }
            public void LoadView()
            {
                // Clearing first lets Refresh rebuild the form without adding a second copy of
                // each field.
                FormFieldsView.Children.Clear();
            // Runs before StartingDate exists, so the setter's field updates are skipped here and
            // CalendarStart is ready before the field can open it.
            ReloadCalendars();
            HeaderLabel.Text = OpzioniConsegna.message;
            StartingDate = new XFTaggedCalendarPicker()
            {
                Tag = "data_consegna",
                Title = Strings.Get("Date"),
                IsRequired = true
            };

            StartingDate.ShowCalendar += (object sender, EventArgs args) =>
            {
                ShowCalendarStart();
            };


            StartingDate.IsEnabled = true;
            FormFieldsView.Children.Add(StartingDate);

            // Must run before the picker is created, since the picker's Items is the HourList
            // built here.
            GenerateHourList();
            _hourPicker = new XFTaggedPicker()
            {
                Tag = "id_fascia",
                Title = Strings.Get("ChooseTimeSlot"),
                IsRequired = true,
                Items = HourList
            };
            _hourPicker.Placeholder = "";
            // Keeps IdFascia in step with the label chosen in the picker.
            _hourPicker.OnValueChanged += (object sender, Valsaria.UI.Forms.OnValueChangedEventArgs args) =>
            {
                if (args != null)
                {
                    HourChanged(args.NewValue);
                }
            };
            FormFieldsView.Children.Add(_hourPicker);

            ConfirmDeleteButtonsView loadOrder = new ConfirmDeleteButtonsView("Annulla");
            loadOrder.Confirm += (object sender, EventArgs e) =>
            {
                SendConsegna();
            };
            loadOrder.Delete += (object sender, EventArgs e) =>
            {
                // Cancel only leaves the page; nothing is sent.
                global::Prometheus.Navigation.ControllerPage.PopBack(true);
            };
            FormFieldsView.Children.Add(loadOrder);
            }

            /// <summary>
            /// Validates the form fields and, when they pass, builds the POST body and query and
            /// sends them; otherwise shows the required-fields warning and sends nothing.
            /// </summary>
            private void SendConsegna()
            {
                List<ITaggedField> fields = GetFields(FormFieldsView);
                var checkFieldsResult = CheckFields(fields);
 

                if (checkFieldsResult.IsValid)
                {
                    try
                    {
                        Dictionary<string, string> fieldsAndValue = FieldsToDictionary(fields);
                        fieldsAndValue["id_opzione"] = OpzioniConsegna.id;


                    // The picker yields the label, not the id. For example, a slot with dalle
                    // "09:00", alle "12:00" and id "3" is shown as "09:00 - 12:00", and that label
                    // is replaced here by "3".
                    if (fieldsAndValue.ContainsKey("id_fascia") && HourIdAssociation.ContainsKey(fieldsAndValue["id_fascia"]))
                    {
                        fieldsAndValue["id_fascia"] = HourIdAssociation[fieldsAndValue["id_fascia"]];
                    }
                   


                    // Overrides whatever text the date field produced with the server's yyyy-MM-dd
                    // form.
                    if (SelectedStartingDate != null)
                        fieldsAndValue["data_consegna"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");

                    // The same GetParams dictionary is later handed to CartUserFieldPage, so the
                    // action and order id written here travel with it.
                    if (GetParams == null)
                        GetParams = new Dictionary<string, string>();

                    GetParams["action"] = "save_consegna";

                    // The order id is added only when it is not blank.
                    if (!String.IsNullOrWhiteSpace(_idOrder))
                        GetParams["id_order"] = _idOrder;
    


                        SendRequest(GetParams, fieldsAndValue);
                    }
                    catch (Exception err)
                    {
                        Prometheus.DisplayUnknownError(err);
                    }
                }
                else
                {
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), $"{Valsaria.Resources.Strings.Get("RequiredFieldsError")}.", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                }

                _fieldsHaveBeenCheked = true;
            }

            /// <summary>
            /// Posts to api_carrello_v3.php and shows the page's own loading state until a reply or
            /// an error arrives.
            /// </summary>
            private void SendRequest(Dictionary<string, string> getParams, Dictionary<string, string> postParams)
            {
                IsLoading = true;

                HttpHelper helper = new HttpHelper();
                helper.Post<UserSendFieldsHttpResponse>("api_carrello_v3.php", getParams, postParams);


                helper.OnResult += async (object sender, EventArgs e) =>
                {
                    var he = (HttpHelperEventArgs<UserSendFieldsHttpResponse>)e;
                    UserSendFieldsHttpResponse response = he.response;
                    IsLoading = false;

                    if (response.Success == 1)
                    {
                        MoreRequiredFields = response.campi;
                        // A non-empty campi list means the server needs more data: a new page is
                        // opened with the same query, POST and option parameters and the cart
                        // page, so the order can be finished from there.
                        if (MoreRequiredFields != null && MoreRequiredFields.Count > 0)
                        {
                            CartUserFieldPage cartUserFieldPage = new CartUserFieldPage(MoreRequiredFields, response.valori_condizionali_campi);
                            cartUserFieldPage.GetParams = GetParams;
                            cartUserFieldPage.PostOpzioniParams = PostOpzioniParams;
                            cartUserFieldPage.PostParams = PostParams;
                            cartUserFieldPage.FromCartPage = FromCartPage;
                            await global::Prometheus.Navigation.ControllerPage.PushNewPage(cartUserFieldPage, null);
                        }
                        else
                        {
                            // With no further fields, the returned order id is stored here and
                            // passed to the cart page, which completes the order with
                            // PostOpzioniParams.
                            IdOrder = response.id_order;
                            if (FromCartPage != null)
                            {
                                FromCartPage.IdOrder = IdOrder;
                                FromCartPage.CompleteOrder(PostOpzioniParams);
                            }
                        }
                    }
                    else
                    {
                        await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);

                        // On this error code the page closes and the cart page, when present,
                        // reloads its state.
                        if (response.ErrorCode == "need_refresh")
                        {
                            global::Prometheus.Navigation.ControllerPage.PopBack(true);
                            if (FromCartPage != null)
                                FromCartPage.Refresh();
                        }
                    }
                };

                helper.OnError += async (object sender, Exception e) =>
                {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                };
            }

            void ShowCalendarStart()
            {
                // CalendarStart is set by ReloadCalendars, which LoadView calls before the date
                // field can raise ShowCalendar.
                if (CalendarStart != null)
                {
                    global::Prometheus.Navigation.ControllerPage.ShowPopup(CalendarStart);
                }
            }  
            
            /// <summary>
            /// Rebuilds the labels from the current fasce_orarie and assigns them to the picker on
            /// the main thread; before LoadView creates the picker, only the list is rebuilt.
            /// </summary>
            public void ricaricaHour()
            {
                GenerateHourList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_hourPicker != null)
                    {
                        _hourPicker.Items = HourList;
                        _hourPicker.Placeholder = "";
                    }
                });
            }

            /// <summary>
            /// Builds one label per slot, "dalle - alle", or just "dalle" when alle is blank; for
            /// example "09:00" with an empty alle gives "09:00". A null or empty slot list leaves
            /// both collections empty.
            /// </summary>
            private void GenerateHourList()
            {
                HourList = new List<string>();
                HourIdAssociation = new Dictionary<string, string>();
                if (OpzioniConsegna.fasce_orarie != null && OpzioniConsegna.fasce_orarie.Count > 0)
                {
                    for (int i = 0; i < OpzioniConsegna.fasce_orarie.Count; i++)
                    {
                        string str = OpzioniConsegna.fasce_orarie[i].dalle;
                        if (!String.IsNullOrWhiteSpace(OpzioniConsegna.fasce_orarie[i].alle))
                        {
                            str += " - " + OpzioniConsegna.fasce_orarie[i].alle;
                        }

                        HourList.Add(str);
                        if (!HourIdAssociation.ContainsKey(str))
                        {
                            HourIdAssociation.Add(str, OpzioniConsegna.fasce_orarie[i].id);
                        }
                    }
                }
            }

            /// <summary>
            /// Labels missing from the map are ignored, so IdFascia keeps its previous value.
            /// </summary>
            void HourChanged(string newValue)
            {
                if (HourIdAssociation.ContainsKey(newValue))
                {
                    string id = HourIdAssociation[newValue];
                    if (id != IdFascia)
                    {
                        IdFascia = id;
                    }
                }
            }

    }
}
