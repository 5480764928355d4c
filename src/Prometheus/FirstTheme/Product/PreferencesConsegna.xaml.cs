/*
 * Lets the user pick a delivery destination through cascading province, municipality and postcode
 * select fields, then saves the choice. On its first appearance the page asks
 * api_preferences_consegna.php for "get_data" and stores the returned options. It then builds the
 * select fields and the confirm/cancel buttons. Changing the province or the municipality clears
 * the ids that depend on it and posts "get_destinazioni", and the fields are rebuilt from the new
 * options. Entered values are carried across rebuilds in DestinazioneTextfieldValues. Confirming
 * posts "save_consegna" with the chosen postcode id, closes the modal page and runs the optional
 * completion callback.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Valsaria;
using Valsaria.UI.Pages;



using Lorvara.Core.Models.Interfaces;
using System.Collections.Generic;
using Prometheus.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using Valsaria.UI.Forms;

using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using System.Net.Http;
using System.Threading.Tasks;
using Prometheus.Core.HttpResponses;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.Resources;
using Lorvara;
using Prometheus.Navigation;

namespace Prometheus.FirstTheme.Product
{ 
    public partial class PreferencesConsegna : XFFormPage, IRefreshablePage
    {
        /// <summary>
        /// Set on the first DidAppear so the server data is fetched only once; later appearances
        /// leave the page as it is.
        /// </summary>
        private bool _loaded;      
        private bool FixData;
        /// <summary>
        /// Position of the province field in OpzioniDestinazione, counted over every option (not
        /// only select fields) while the fields are built.
        /// </summary>
        private int indice_province;
        private int indice_comuni;
        private int indice_cap;

        /// <summary>
        /// Runs after a successful save, once the modal page has finished closing.
        /// </summary>
        private Action CompletionCallBack {
            get;
            set;
        }

        OpzioneConsegna OpzioniConsegna {
            get;
            set;
        }

        public List<Opzioni> OpzioniDestinazione { get;  set; } 
        public List<Comune> Comuni { get; set;}
        public List<Cap> Cap { get; set;}

        /// <summary>
        /// Built from id_fascia followed by "#" and then orario, e.g. id_fascia "3" and orario
        /// "10:00" give "3#10:00"; with only orario set, the null string plus orario is just
        /// "10:00".
        /// </summary>
        private string IdFascia { get; set; }

        public CalendarPopup CalendarStart { get; set; }

        private List<string> HourList { get; set; }
        private string SelectedHour { get; set; }
        private Dictionary<string, string> HourIdAssociation { get; set; }
        private Dictionary<string, string> CapIdAssociation { get; set; }
        private XFTaggedPicker _hourPicker { get; set; }

        public Dictionary<string,string> GetParams { get; set; }
        public Dictionary<string,string> PostParams { get; set; }
        public Dictionary<string,string> PostOpzioniParams { get; set; }

        /// <summary>
        /// When true, the cancel button refuses to close the page and shows a warning instead; it
        /// is also passed to the buttons view.
        /// </summary>
        private bool DataRequired = true;

        public string IdComune { get; set; } = "";

        public string IdCap { get; set; } = "";

        /// <summary>
        /// Maps an option label joined to its field id onto the option id, e.g. key "X" +
        /// "id_comune_consegna", so the same label in two fields stays distinct.
        /// </summary>
        Dictionary<string,string> ValuesOrderIdsDestAssociation = new Dictionary<string,string>();

        /// <summary>
        /// Per field tag, the last label handled by the selection callback; each build resets it to
        /// "" for every field that has options.
        /// </summary>
        public Dictionary<string,string> CampiLastValSelectedIdsAssociation { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets an entry of 0.0 for a tag the first time a selection on that field is handled.
        /// </summary>
        public Dictionary<string, double> CampiLastValIdsAssociation { get; set; } = new Dictionary<string, double>();

        /// <summary>
        /// Keyed by label alone across all fields; the selection callback only acts on labels found
        /// here.
        /// </summary>
        public Dictionary<string, string> CampiOriginalValuesAssociation { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Field values by tag, captured from the list view before a refresh so that rebuilt fields
        /// keep what was entered.
        /// </summary>
        public Dictionary<string, string> DestinazioneTextfieldValues = new Dictionary<string,string>();

        /// <summary>
        /// Both flags default to false, so by default the page can be cancelled freely.
        /// </summary>
        public PreferencesConsegna(bool dataRequired = false, bool fix_data_consegna = false, Action completionCallBack = null)
        {
            DataRequired = dataRequired;
            CompletionCallBack = completionCallBack;
            this.FixData = fix_data_consegna;

            InitializeComponent();
            Title = "Preferenze di consegna";
            DidAppear += (sender, e) =>
            {
                if (!_loaded)
                {
                    _loaded = true;
                    Refresh();
                }
            };
        }

        /// <summary>
        /// Entry point for IRefreshablePage callers and for the "need_refresh" retry; it refetches
        /// everything through LoadView.
        /// </summary>
        public void Refresh()
        {
            LoadView();
        }

        /// <summary>
        /// Requests the initial data with action "get_data" and fills the page state from the
        /// response.
        /// </summary>
        public void LoadView()
        {
            Dictionary<string,string> paramsDict = new Dictionary<string,string>();
            paramsDict["action"] = "get_data";
            HttpHelper c = new HttpHelper();
            c.Get<GetPreferencesConsegnaHttpResponse>("api_preferences_consegna.php", paramsDict,
                                                      null, true);
            c.OnResult += (sender, args) =>
            {
                var eventArgs = (HttpHelperEventArgs<GetPreferencesConsegnaHttpResponse>)args;
                GetPreferencesConsegnaHttpResponse response = eventArgs.response;
                // A Success value of 1 marks a usable response; any other value only shows the
                // server's error text.
                if (response.Success == 1) {
                    OpzioniConsegna = response.opzioni_consegna;
                    OpzioniDestinazione = response.opzioni_destinazione;
                    Cap = response.cap;
                    if (!String.IsNullOrWhiteSpace(response.id_fascia)) {
                        IdFascia = response.id_fascia+"#";
                    }
                    if (!String.IsNullOrWhiteSpace(response.orario)) {
                        IdFascia += response.orario;
                    }
                    if (!String.IsNullOrWhiteSpace(response.id_cap)) {
                        IdCap = response.id_cap;
                    }
                    // The ids and options must be stored before LoadData, because building the
                    // fields reads them.
                    LoadData(response.data_consegna);
                } else {
                    Prometheus.DisplayError(response.Error);
                }
            };
            c.OnError += async (sender, args) => {
                await Prometheus.DisplayUnknownError(args);
            };
        }

        /// <summary>
        /// Builds the destination fields first and then appends the bottom buttons below them in
        /// FormFieldsView.
        /// </summary>
        void LoadData(string data_consegna) {
            AddDestinazioneFields(true);
            ConfirmDeleteButtonsView bottomButtons = new ConfirmDeleteButtonsView(Strings.Get("continua_navigazione"), null, DataRequired);
            bottomButtons.Confirm += (sender, e) =>
            {
                SendConsegna();
            };
            bottomButtons.Delete += (sender, e) =>
            {
                // With a required preference, cancel only warns and keeps the page open; either
                // way the pending popups are checked afterwards.
                if (DataRequired) {
                    Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), global::Prometheus.Resources.Strings.Get("imposta_preferences"), Valsaria.Resources.Strings.Get("Close"),
                                                                                                        AlertKind.Generic);
                } else {
                    ControllerPage.CloseModalPage();
                }
                ControllerPage._checkForPopupsToShow();
            };
            FormFieldsView.Children.Add(bottomButtons);
        }

        public string id_provincia_consegna { get; set; }
        public string id_comune_consegna { get; set; }
        public string id_cap_consegna { get; set; }

        public string id_provincia_consegna_prec { get; set; }
        public string id_comune_consegna_prec { get; set; }
        public string id_cap_consegna_prec { get; set; }

        public List<ITaggedField> fileFields{ get; set; }

        /// <summary>
        /// Rebuilds the destination list from OpzioniDestinazione. A call with show false only
        /// hides it, which RefreshDestinazione uses just before rebuilding. With no options the
        /// method returns early and leaves the previous visibility.
        /// </summary>
        void AddDestinazioneFields(bool show) {
            if (!show) {
                OpzioniDestinazioneStack.IsVisible = false;
                DestinazioneListView.IsVisible = false;
                return;
            }

            if (OpzioniDestinazione == null || OpzioniDestinazione.Count == 0) {
                return;
            }

            OpzioniDestinazioneStack.IsVisible = true;
            DestinazioneListView.IsVisible = true;

            DestinazioneListView.DefaultNecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired");
            // Clears the existing items so that a rebuild does not duplicate the fields.
            DestinazioneListView.ClearAll();

            fileFields = new List<ITaggedField>();
            
            DestinazioneListView.AddSection(global::Prometheus.Resources.Strings.Get("IndirizzodiConsegna"));

            var indice = 0;
            foreach (var missingField in OpzioniDestinazione) {
                // E.g. the option id "id_comune_consegna" gives the tag
                // "opzione_id_comune_consegna".
                var tag = string.Format("opzione_{0}", missingField.id);
                bool required = missingField.obbligatorio == "1";
                String campo = missingField.opzione;
                // Each build overwrites the current and previous ids with valore_id, so after a
                // refresh they follow the options the server returned.
                if (missingField.id == "id_provincia_consegna") {
                    indice_province = indice;
                    id_provincia_consegna = missingField.valore_id;
                    id_provincia_consegna_prec = missingField.valore_id;
                }
                if (missingField.id == "id_comune_consegna") {
                    indice_comuni = indice;
                    id_comune_consegna = missingField.valore_id;
                    id_comune_consegna_prec = missingField.valore_id;
                }
                if (missingField.id == "id_cap_consegna") {
                    indice_cap = indice;
                    id_cap_consegna = missingField.valore_id;
                    id_cap_consegna_prec = missingField.valore_id;
                }
                String selected = "";
                if (DestinazioneTextfieldValues == null) {
                    DestinazioneTextfieldValues = new Dictionary<string, string>();
                }
                // A value already entered for this tag wins; a missing or blank one falls back to
                // the server's valore.
                if (!DestinazioneTextfieldValues.ContainsKey(tag) || String.IsNullOrWhiteSpace(DestinazioneTextfieldValues[tag])) {
                    DestinazioneTextfieldValues[tag] = missingField.valore;
                }
                selected = DestinazioneTextfieldValues[tag];
                // Only "select" options produce a field; other kinds add nothing but still advance
                // indice.
                switch (missingField.selezione) {
                    case "select":
                        List<KeyValuePair<string, bool>> options = new List<KeyValuePair<string, bool>>();
                        // Captured per field by the closure below, so the first call of that
                        // field's callback is ignored and later calls are handled.
                        bool skipRefreshDest = true;                               
                        if (missingField.valori != null) {
                            if (missingField.valori != null) {
                                foreach (OpzioniValori ordine in missingField.valori) {
                                    String optionVal = ordine.valore;
                                    // The lookup maps are filled before the cascade filter, so
                                    // options hidden now can still be resolved if selected after a
                                    // refresh.
                                    CampiLastValSelectedIdsAssociation[tag] = "";
                                    ValuesOrderIdsDestAssociation[optionVal+missingField.id] = ordine.id;
                                    CampiOriginalValuesAssociation[optionVal] = ordine.id;
                                    // Cascade filter: municipalities show only if their id_root
                                    // equals the current province id, and postcodes only if theirs
                                    // equals the current municipality id.
                                    if (missingField.id == "id_comune_consegna" && id_provincia_consegna != ordine.id_root) {
                                        continue;
                                    }
                                    if (missingField.id == "id_cap_consegna" && id_comune_consegna != ordine.id_root) {
                                        continue;
                                    }
                                    // Marks the option whose label matches the value kept for this
                                    // tag as preselected.
                                    bool isSelected = optionVal == selected;
                                    options.Add(new KeyValuePair<string, bool>(optionVal, isSelected));
                                }
                            }
                        }
                        // Turns a chosen label into its id and, for a province or municipality
                        // that really changed, clears the dependent ids and reloads the options.
                        Action<String> onChangedSelection = delegate(String newVal) {
                            if (CampiOriginalValuesAssociation.ContainsKey(newVal) && !skipRefreshDest) {
                                try {
                                    // Any exception inside this block, such as a missing key in
                                    // the lookup below, is swallowed and the selection is dropped.
                                    CampiLastValSelectedIdsAssociation[tag] = newVal;
                                    if (!CampiLastValIdsAssociation.ContainsKey(tag)) {
                                        CampiLastValIdsAssociation[tag] = 0.0;
                                    }
                                    String new_id = ValuesOrderIdsDestAssociation[newVal + missingField.id];
                                    // E.g. a province change from A to B clears the municipality
                                    // and postcode ids and their previous values, requests new
                                    // options, then records B as previous so choosing B again does
                                    // nothing.
                                    if (missingField.id == "id_provincia_consegna") {
                                        this.id_provincia_consegna = new_id;
                                        if (this.id_provincia_consegna != this.id_provincia_consegna_prec) {
                                            this.id_comune_consegna = null;
                                            this.id_comune_consegna_prec = null;
                                            this.id_cap_consegna = null;
                                            this.id_cap_consegna_prec = null;
                                            this.RefreshDestinazione();
                                            // RefreshDestinazione only starts the request, so the
                                            // previous id is updated before its response arrives.
                                            this.id_provincia_consegna_prec = this.id_provincia_consegna;
                                        }
                                    } else if (missingField.id == "id_comune_consegna") {
                                        this.id_comune_consegna = new_id;
                                        if (this.id_comune_consegna != this.id_comune_consegna_prec) {
                                            this.id_cap_consegna = null;
                                            this.id_cap_consegna_prec = null;
                                            this.RefreshDestinazione();
                                            this.id_comune_consegna_prec = this.id_comune_consegna;
                                        }
                                    } else if (missingField.id == "id_cap_consegna") {
                                        // The postcode triggers no refresh; its id is the one
                                        // SendConsegna posts.
                                        this.id_cap_consegna = new_id;
                                    }
                                }catch(Exception){}
                            }
                            // Any call after the first, even one ignored by the checks above, is
                            // handled in full from now on.
                            skipRefreshDest = false;
                        };
                        DestinazioneListView.AddSelectField(tag, campo, options, required, onChangedSelection);
                                
                        ILorvaraListViewItem item = DestinazioneListView.GetItemByTag(tag);
                        if (CampiLastValSelectedIdsAssociation.ContainsKey(tag)) {
                            skipRefreshDest = false;
                            // Replays the stored label, which a build has reset to "", so mainly
                            // this clears the skip flag for the field.
                            onChangedSelection(CampiLastValSelectedIdsAssociation[tag]);
                        }
                        break;
                }
                indice++;
            }
            DestinazioneListView.ReloadListView();
            // Fixes the list height at 300 after reload instead of sizing it to its items.
            DestinazioneListView.HeightRequest = 300;
        }

        /// <summary>
        /// Posts the current province, municipality and postcode ids (null when cleared) and
        /// rebuilds the fields from the returned options.
        /// </summary>
        public void RefreshDestinazione() {
            // Captured first so that the rebuilt fields keep the values shown before the refresh.
            DestinazioneTextfieldValues = DestinazioneListView.GetAllValues();
            Dictionary<string,string> paramsDict = new Dictionary<string,string>();
            paramsDict["action"] = "get_destinazioni";
            paramsDict["id_provincia_consegna"] = id_provincia_consegna;
            paramsDict["id_comune_consegna"] = id_comune_consegna;
            paramsDict["id_cap_consegna"] = id_cap_consegna;

            HttpHelper c = new HttpHelper();
            c.Post<DestinazioneHttpResponse>("api_preferences_consegna.php", paramsDict);
            c.OnResult += async (sender, args) =>
            {
                var eventArgs = (HttpHelperEventArgs<DestinazioneHttpResponse>)args;
                DestinazioneHttpResponse response = eventArgs.response;
                if (response.Success == 1) {
                    OpzioniDestinazione = response.opzioni_destinazione;
                    // The rebuild is marshalled to the main thread; it hides the list and then
                    // builds it again.
                    Device.BeginInvokeOnMainThread(() => {
                        AddDestinazioneFields(false);
                        AddDestinazioneFields(true);
                    });
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"),
                                                  response.Error,
                                                  Valsaria.Resources.Strings.Get("Close"),
                                                  AlertKind.Error);
                    // After the alert, "need_refresh" waits 200 ms and reloads the whole page
                    // through "get_data".
                    if (response.ErrorCode == "need_refresh") {
                        await Task.Delay(200);
                        Refresh();
                    }
                }
            };
            c.OnError += async (sender, args) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(args);
            };
        }

        /// <summary>
        /// Sends only when the list's field check passes, and the postcode id is the only value
        /// posted.
        /// </summary>
        void SendConsegna() {
            if (DestinazioneListView.CheckFields()) {
                Dictionary<string,string> postParams = new Dictionary<string,string>();
                postParams["id_cap"] = id_cap_consegna;
                GetParams = new Dictionary<string, string>();
                GetParams["action"] = "save_consegna";
                SendRequest(GetParams, postParams);
            }
        }

        /// <summary>
        /// IsLoading stays true until a result or an error arrives.
        /// </summary>
        private void SendRequest(Dictionary<string,string> getParams, Dictionary<string,string> postParams) {
            IsLoading = true;
            HttpHelper c = new HttpHelper();
            c.Post<GetPreferencesConsegnaHttpResponse>("api_preferences_consegna.php", getParams, postParams);
            c.OnResult += async (sender, args) =>
            {
                var eventArgs = (HttpHelperEventArgs<GetPreferencesConsegnaHttpResponse>)args;
                GetPreferencesConsegnaHttpResponse response = eventArgs.response;
                IsLoading = false;
                // On success a 5000 ms toast is shown, and closing the modal is awaited before the
                // callback runs and popups are checked.
                if (response.Success==1) {
                    Prometheus.DisplayToastMessage(Strings.Get("change_preferences"), 5000);
                    await ControllerPage.CloseModalPage();
                    CompletionCallBack?.Invoke();
                    ControllerPage._checkForPopupsToShow();
                } else {
                    await Prometheus.DisplayError(response.Error);
                }
            };
            c.OnError += async (sender, args) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(args);
            };
        }
    }    
}
