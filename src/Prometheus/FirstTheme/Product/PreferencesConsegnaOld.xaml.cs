/*
 * Lets the user choose a delivery town, a delivery date and a time slot, then saves them to the
 * server. Loading starts on first appearance: LoadView fetches the options, the town list and the
 * saved choices, and LoadData then builds the form from that state. A town change reloads the
 * allowed days, and a date change reloads the time slots. Each of those refreshes OpzioniConsegna,
 * rebuilds the calendar popup and regenerates the slot list in place. Slots are shown by their
 * time text and mapped back to their ids through HourIdAssociation when the form is saved.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Resources;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product
{
    public partial class PreferencesConsegnaOld : LoadingPage, IRefreshablePage
    {
        /// <summary>
        /// Set on the first DidAppear so that only the first appearance triggers a load; later
        /// appearances keep the form as it is.
        /// </summary>
        bool _loaded;
        /// <summary>
        /// Server-supplied delivery rules: holidays, allowed days, weekdays and time slots. Every
        /// calendar and slot builder reads it, so nothing form-related may run before LoadView or
        /// RicaricaGiorni has assigned it.
        /// </summary>
        OpzioneConsegna OpzioniConsegna { get; set; }
        public string IdOrder { get; set; }
        public string IdComune { get; set; } = "";
        public Dictionary<string, string> GetParams { get; set; }
        public Dictionary<string, string> PostParams { get; set; }
        public Dictionary<string, string> PostOpzioniParams { get; set; }

        public DateTime? SelectedStartingDate
        {
            get { return _selectedStartingDate; }
            // Before LoadData creates the picker, the setter only stores the value. After that, a
            // non-null date is shown as "dd MMMM yyyy", the calendar is rebuilt with it, and its
            // slots are requested. A null date clears the picker.
            set
            {
                _selectedStartingDate = value;
                if (StartingDate != null)
                {
                    if (_selectedStartingDate != null)
                    {
                        StartingDate.SelectedDate = _selectedStartingDate;
                        StartingDate.Value = _selectedStartingDate?.ToString("dd MMMM yyyy");

                        // ReloadCalendars may assign null back to this property if the date is not
                        // available. That re-entry only takes the null branch, so it does not
                        // recurse.
                        ReloadCalendars();
                        LoadHourListConsegnaData();
                    }
                    else
                    {
                        StartingDate.SelectedDate = null;
                        StartingDate.Value = null;
                    }
                }
            }
        }

        DateTime? _selectedStartingDate { get; set; }
        Action CompletionCallBack { get; set; }

        bool _fieldsHaveBeenCheked;
        bool DataRequired = true;
        public CalendarPopup CalendarStart { get; set; }

        /// <summary>
        /// Asks the server for the time slots of the selected date. With no date, only the action
        /// is sent. On success it replaces the slot list in OpzioniConsegna and refreshes the slot
        /// field in place. The global loading flag is cleared on success, on a server error and on
        /// a transport error.
        /// </summary>
        public void LoadHourListConsegnaData()
        {
            Prometheus.AppIsLoading = true;
            var deliveryParams = new Dictionary<string, string>
            {
                ["action"] = "get_fasce",
            };

            if (SelectedStartingDate != null)
                deliveryParams["data_consegna"] = SelectedStartingDate.Value.ToString("yyyy-MM-dd");

            var request = new HttpHelper();
            request.Get<AggiornaHourListConsegnaHttpResponse>("api_preferences_consegna.php", deliveryParams);

            request.OnResult += async (sender, e) =>
            {
                var ev = ((HttpHelperEventArgs<AggiornaHourListConsegnaHttpResponse>)e);
                var response = ev.response;

                if (response.Success == 1)
                {
                    OpzioniConsegna.fasce_orarie = response.fasce_orarie;
                    ricaricaHour();
                }
                else
                {
                    Prometheus.DisplayAlert("Errore", response.Error, "Chiudi", AlertKind.Error);
                }
                Prometheus.AppIsLoading = false;
            };

            request.OnError += async (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayAlert("Errore", "Errore sconosciuto", "Chiudi", AlertKind.Error);
            };
        }

        /// <summary>
        /// dataRequired makes the date and slot fields mandatory and blocks closing with Annulla.
        /// The callback runs after a successful save, once the modal page has closed.
        /// </summary>
        public PreferencesConsegnaOld(bool dataRequired = false, Action completionCallBack = null)
        {
            // This overwrites the field initializer, so the effective default comes from the
            // parameter.
            DataRequired = dataRequired;
            CompletionCallBack = completionCallBack;

            InitializeComponent();

            Title = "Preferenze di consegna";
            FormListView.DefaultNecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");

            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
            };

            Prometheus.TrackEvent(@"Page: ""Book Page"" visited (NewBookPage)");
        }

        /// <summary>
        /// A new popup is built on every call so that it reflects the current holidays, allowed
        /// days and weekdays, with today as the earliest date. Picking a date in the popup goes
        /// through the SelectedStartingDate setter, which reloads the slots.
        /// </summary>
        private void ReloadCalendars()
        {
            CalendarStart = new CalendarPopup(OpzioniConsegna.ParsedFestivita, OpzioniConsegna.ParsedGiorniAmmessi,
                OpzioniConsegna.ParsedGiorniSettimena, null, DateTime.Today, SelectedStartingDate);
            CalendarStart.OnResult += (s, a) =>
            {
                var resultDate = a.Result;
                SelectedStartingDate = resultDate;
            };
            // A date that was valid for the previous town or options is dropped if the new rules
            // exclude it.
            if (SelectedStartingDate != null && !CalendarStart.IsDayAvailabe(SelectedStartingDate.Value))
            {
                SelectedStartingDate = null;
            }
        }

        public void Refresh()
        {
            LoadView();
        }

        TaggedCalendarPicker StartingDate { get; set; }

        public List<Comune> Comuni { get; set; }

        /// <summary>
        /// Fetches the stored preferences and the options. It fills the fields that LoadData needs
        /// (options, towns, slot and town selection) before building the form, so their order
        /// matters.
        /// </summary>
        public void LoadView()
        {
            Dictionary<string, string> getParams = new Dictionary<string, string> { ["action"] = "get_data" };

            var request = new HttpHelper();
            request.Get<GetPreferencesConsegnaHttpResponse>("api_preferences_consegna.php", getParams);
            request.OnResult += (sender, e) =>
            {
                var ev = ((HttpHelperEventArgs<GetPreferencesConsegnaHttpResponse>)e);
                var response = ev.response;

                if (response.Success == 1)
                {
                    OpzioniConsegna = response.opzioni_consegna;
                    Comuni = response.comuni;
                    if (!string.IsNullOrWhiteSpace(response.id_fascia))
                    {
                        IdFascia = response.id_fascia;
                    }
                    if (!string.IsNullOrWhiteSpace(response.orario))
                    {
                        // A stored time is appended to the slot id. For example, id_fascia "3" and
                        // orario "10:00" give "3#10:00". GenerateHourList compares this whole
                        // string with each slot id. If only orario is present, the result is
                        // "#10:00", because a null string concatenates as empty.
                        IdFascia += "#" + response.orario;
                    }
                    if (!string.IsNullOrWhiteSpace(response.id_comune))
                    {
                        IdComune = response.id_comune;
                    }

                    LoadData(response.data_consegna);
                }
                else
                {
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"),AlertKind.Error);
                }
            };

            request.OnError += async (sender, e) =>
            {
                await Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Rebuilds the whole form from scratch: intro section, town picker, date row, slot picker,
        /// then the buttons. Resetting _fieldsHaveBeenCheked makes the new form count as not yet
        /// validated.
        /// </summary>
        private void LoadData(string data_consegna)
        {
            FormListView.ClearAll();

            _fieldsHaveBeenCheked = false;

            // The calendar is built from the fresh options before the date row exists, so a saved
            // date is checked against the new rules first.
            ReloadCalendars();
           
            FormListView.AddSection("Ti presenteremo solo una selezione di prodotti in base alle tue indicazioni");

            if (Comuni != null && Comuni.Count > 0)
            {
                var comuneValues = new List<KeyValuePair<string, bool>>();
                // This starts true so that the first onChange call after the field is added is
                // ignored. Only later changes to a different town trigger RicaricaGiorni.
                bool skipRefresh = true;
                foreach (var comune in Comuni)
                {
                    var key = comune.comune;
                    var value = comune.id;
                    // Each option is shown by its comune text, and that same text is compared with
                    // IdComune to preselect it.
                    var isSelected = key == IdComune;
                    comuneValues.Add(new KeyValuePair<string, bool>(key, isSelected));
                    skipRefresh = true;
                }
                Action<string> onChange = (string newVal) => {
                    if (!skipRefresh && newVal != IdComune)
                    {
                        RicaricaGiorni(newVal);
                    }
                    skipRefresh = false;
                };
                FormListView.AddSelectField("id_comune", "Comune di consegna", comuneValues, true, onChange, false);
            }
            StartingDate = new TaggedCalendarPicker();
            StartingDate.ShowCalendar += (object sender, EventArgs args) =>
            {
                ShowCalendarStart();
            };
            StartingDate.IsEnabled = true;
             var startingDateView = GetCalendarRow(StartingDate, Strings.Get("Date"));
            FormListView.AddCustomView(null, startingDateView, DataRequired);

            // The picker now exists, so this assignment goes through the full setter path: it
            // displays the date, rebuilds the calendar and requests the slots for that date.
            if(!string.IsNullOrWhiteSpace(data_consegna))
            {
                SelectedStartingDate = DateTime.Parse(data_consegna);
            }
            // Builds the initial slot options from the slots already in OpzioniConsegna. The
            // request started by the date setter later replaces them through ricaricaHour.
            GenerateHourList();
            
            FormListView.AddSelectField("id_fascia", Strings.Get("ChooseTimeSlot"), HourList, DataRequired,HourChanged);

            FormListView.AddSection();

            var viewButtons = new ConfirmDeleteButtonsView("Annulla");
            viewButtons.Confirm += (sender, e) =>
            {
                SendConsegna();
            };
            // Annulla closes the page only when a town is already set and the data is not
            // mandatory. Otherwise it warns about the date when the data is required, or about the
            // town when it is not.
            viewButtons.Delete += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(IdComune) && !DataRequired)
                {
                    global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                }
                else
                {
                    if (DataRequired)
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), "Imposta Data e Ora di Consegna", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                    else
                        Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), "Imposta il Comune di Consegna", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                }
                    
            };
            FormListView.AddCustomView(null, viewButtons);

            FormListView.ReloadListView();
        }

        /// <summary>
        /// A change of town clears the selected slot and date and loads the delivery days for the
        /// new town. The global loading flag is cleared whether the request succeeds or fails.
        /// </summary>
        void RicaricaGiorni(string comune) 
        {
            IdFascia = null;
            IdComune = comune;
            Prometheus.AppIsLoading = true;
            var getParams = new Dictionary<string, string> { ["action"] = "get_giorni" }; 
            getParams["id_comune"] = comune;

            var request = new HttpHelper();
            request.Get<GetPreferencesConsegnaHttpResponse>("api_preferences_consegna.php", getParams);
            request.OnResult += (sender, e) =>
            {
                var ev = ((HttpHelperEventArgs<GetPreferencesConsegnaHttpResponse>)e);
                var response = ev.response;

                if (response.Success == 1)
                {
                    OpzioniConsegna = response.opzioni_consegna;
                    SelectedStartingDate = null;
                    ReloadCalendars();
                    IdFascia = null;
                    ricaricaHour();
                    Prometheus.AppIsLoading = false;
                }
                else
                {
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                    Prometheus.AppIsLoading = false;
                }
            };

            request.OnError += async (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Validates the form before posting. The slot field holds display text, so it is
        /// translated back to the slot id. The date is taken from the property rather than the form
        /// values. The check flag is set after the first attempt whatever the outcome.
        /// </summary>
        void SendConsegna()
        {
            if (FormListView.CheckFields())
            {
                try
                {
                    Dictionary<string, string> postParams = FormListView.GetAllValues();

                    // Text with no entry in the map, such as an empty selection, is sent
                    // unchanged.
                    if(postParams.ContainsKey("id_fascia") && HourIdAssociation.ContainsKey(postParams["id_fascia"]))
                        postParams["id_fascia"] = HourIdAssociation[postParams["id_fascia"]];

                    if (SelectedStartingDate != null) {
                        postParams["data_consegna"] = ((DateTime)SelectedStartingDate).ToString("yyyy-MM-dd");
                    }

                    // GetParams may be supplied from outside; the action is forced to
                    // save_consegna either way.
                    if(GetParams == null)
                        GetParams = new Dictionary<string, string>();
                    
                    GetParams["action"] = "save_consegna";
                    SendRequest(GetParams, postParams);
                }
                catch (Exception e)
                {
                    Prometheus.DisplayUnknownError(e);
                }
            }
            else
            {
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), string.Format("{0}.", Valsaria.Resources.Strings.Get("RequiredFieldsError")), Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
            }
            _fieldsHaveBeenCheked = true;
        }

        /// <summary>
        /// Posts the preferences and blocks the page while the request runs. On success it shows a
        /// 5000 ms toast and awaits the modal close before running the completion callback.
        /// </summary>
        void SendRequest(Dictionary<string, string> getParams, Dictionary<string, string> postParams)
        {
            IsLoading = true;

            var request = new HttpHelper();
            request.Post<GetPreferencesConsegnaHttpResponse>("api_preferences_consegna.php", getParams, postParams);

            request.OnResult += async (sender, e) =>
            {
                var ev = ((HttpHelperEventArgs<GetPreferencesConsegnaHttpResponse>)e);
                var response = ev.response;

                IsLoading = false;

                if (response.Success == 1)
                {
                    Prometheus.DisplayToastMessage("Puoi cambiare le impostazioni in qualsiasi momento da Account -> Preferenze di Consegna", 5000);
                    await global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                    if (CompletionCallBack != null)
                    {
                        CompletionCallBack.Invoke();
                    }
                }
                else
                {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
                }
            };

            request.OnError += async (sender, e) =>
            {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        void ShowCalendarStart()
        {
            if (CalendarStart != null)
            {
                global::Prometheus.Navigation.ControllerPage.ShowPopup(CalendarStart);
            }
        }

        List<KeyValuePair<string, bool>> HourList { get; set; }
        Dictionary<string, string> HourIdAssociation { get; set; }
        string IdFascia { get; set; }
        /// <summary>
        /// Refreshes the existing slot field in place instead of rebuilding the form. It
        /// regenerates the options from OpzioniConsegna and carries over the preselected entry. The
        /// UI update is posted to the main thread because this runs from request callbacks.
        /// </summary>
        public void ricaricaHour()
        {
            var hourView = FormListView.GetItemByTag("id_fascia");
            GenerateHourList();
            var optionList = new List<ILorvaraListCheckChildren>();
            string currentSelection = null;
            if(hourView is LorvaraListCheckObject && HourList != null && HourList.Count > 0)
            {
                for(int i = 0; i < HourList.Count; i++)
                {
                    var option = new LorvaraListCheckChildrenObject()
                    {
                        Text = HourList[i].Key,
                        CheckedImage = Xamarin.Forms.ImageSource.FromFile(@"checkBig.png"),
                        IsSelected = HourList[i].Value
                    };
                    // If more than one entry is marked selected, the last one wins as the field's
                    // value.
                    if (HourList[i].Value)
                        currentSelection = HourList[i].Key;
                    optionList.Add(option);
                }
            }
            // The cast assumes the field exists and is a LorvaraListCheckObject. If it is not, the
            // list stays empty but the cast still runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((LorvaraListCheckObject)hourView).Value = currentSelection;
                ((LorvaraListCheckObject)hourView).Options = null;
                ((LorvaraListCheckObject)hourView).Options = optionList;
                ((LorvaraListCheckObject)hourView).Tag = "id_fascia";
            });
            
        }

        /// <summary>
        /// Rebuilds both the displayed slot list and the text-to-id map. Each slot is shown as
        /// "dalle - alle", or just "dalle" when alle is blank; for example, "9:00" and "12:00" give
        /// "9:00 - 12:00". With IdFascia null, nothing is preselected.
        /// </summary>
        void GenerateHourList()
        {
            HourList = new List<KeyValuePair<string, bool>>();
            HourIdAssociation = new Dictionary<string, string>();
            if (OpzioniConsegna.fasce_orarie != null && OpzioniConsegna.fasce_orarie.Count > 0)
            {
                for (int i = 0; i < OpzioniConsegna.fasce_orarie.Count; i++)
                {
                    var viewString = OpzioniConsegna.fasce_orarie[i].dalle;
                    if (!string.IsNullOrWhiteSpace(OpzioniConsegna.fasce_orarie[i].alle))
                    {
                        viewString = viewString + " - " + OpzioniConsegna.fasce_orarie[i].alle;
                    } 
                    bool isSelected = false;
                    if(IdFascia != null)
                    {
                        if (OpzioniConsegna.fasce_orarie[i].id == IdFascia)
                        {
                            isSelected = true;
                        }
                        else
                        {
                            isSelected = false;
                        }
                    }
                    KeyValuePair<string, bool> option = new KeyValuePair<string, bool>(viewString, isSelected);
                    HourList.Add(option);
                    // When two slots produce the same text, both are listed but the map keeps the
                    // first slot's id, so saving either one sends that id.
                    if (!HourIdAssociation.ContainsKey(viewString))
                    {
                        HourIdAssociation.Add(viewString, OpzioniConsegna.fasce_orarie[i].id);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps IdFascia in step with the picker so that a later slot reload reselects the user's
        /// choice. Unknown or blank text leaves it unchanged.
        /// </summary>
        void HourChanged(string newValue)
        {
            if(!string.IsNullOrWhiteSpace(newValue) && HourIdAssociation.ContainsKey(newValue))
            {
                var idValue = HourIdAssociation[newValue];
                if(idValue!=IdFascia)
                    IdFascia = idValue;
            }
            
        }

        View GetCalendarRow(TaggedCalendarPicker picker, string title)
        {
            return GetLorvaraView(picker, title);
        }

        View GetLorvaraView(View view, string title)
        {
            LorvaraWrapperView wrapper = new LorvaraWrapperView(title, view);
            return wrapper;
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page can only be left
        /// through its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }    
}
