/*
 * Guest check-in form. On first appearance it fills one form section with personal and
 * identity-document fields, prefilled from an existing Ospite when one is given, plus a multi-file
 * picker for document photos. Confirming validates the required fields, then submitMissingField
 * runs a chain of requests: the field values are posted as JSON and the returned guest id is
 * stored, then files are uploaded one request at a time, with the method calling itself until no
 * pickers remain. The shared queryParams dictionary carries the action and ids between these
 * steps. At the end, if shown modally, the page closes and raises OnModalClosed or OnNewOne.
 */
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.Product
{   
    public partial class QuataRelCheckin : LoadingPage
    {
        #region Properties
        /// <summary>
        /// Sent as id_periodo on every request of the save chain.
        /// </summary>
        public string IdPeriodo { get; set; }
        /// <summary>
        /// Taken from id_ospite in a successful JSON save and sent as id_ospite with each file
        /// upload.
        /// </summary>
        public string IdOspite { get; set; }
        /// <summary>
        /// When non-null the form is prefilled, and the final step closes without offering to add
        /// another guest.
        /// </summary>
        public Ospite CurrentOspite { get; set; }
        #endregion

        #region Vars
        /// <summary>
        /// Guards LoadView so the form is built once, not on every appearance.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Shared by all steps of submitMissingField: action starts as nuovo_ospite and is switched
        /// to nuovo_ospite_file for uploads, and keys written by one step stay for the next.
        /// </summary>
        public Dictionary<string, string> queryParams;
        /// <summary>
        /// Hides the inherited isModal; the completion step reads this property, so callers must
        /// set it through this class type.
        /// </summary>
        new public bool isModal { get; set; }
        /// <summary>
        /// Invoked directly when the modal closes after an edit or after the success alert is
        /// declined, so it must be assigned whenever isModal is true.
        /// </summary>
        public EventHandler OnModalClosed { get; set; }
        /// <summary>
        /// Raised after the modal closes when the success alert is answered affirmatively for a new
        /// guest.
        /// </summary>
        public EventHandler OnNewOne { get; set; }
        /// <summary>
        /// The single form section; its DataSource is a List that LoadView casts and appends to.
        /// </summary>
        public ILorvaraListViewSection Section { get; set; }
        /// <summary>
        /// File pickers still to upload; submitMissingField removes a picker once it yields no
        /// file.
        /// </summary>
        public List<ITaggedField> fileFields { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves queryParams, Section and fileFields null; LoadView and submitMissingField need
        /// the two-argument constructor.
        /// </summary>
        public QuataRelCheckin()
        {
            InitializeComponent();
        }

        public QuataRelCheckin(string idPeriodo, Ospite ospite) : this()
        {
            IdPeriodo = idPeriodo;
            CurrentOspite = ospite;
            // action is the only initial key; id_periodo and id_ospite are added when submitting.
            queryParams = new Dictionary<string, string> { { "action", "nuovo_ospite" } };
            Section = new FormListViewSection { DataSource = new List<ILorvaraListViewItem>() };
            fileFields = new List<ITaggedField>();
        }
        #endregion

        /// <summary>
        /// Attaches the one Section to the list view and appends nine fields in display order,
        /// reloading after each; each field's Tag is the key GetFieldsDictionary uses for its
        /// value.
        /// </summary>
        private void LoadView()
        {
            // Only the view is reset here; Section keeps its DataSource list between calls.
            ListView.Sections = null;
            ListView.ClearAll();

            var sections = new List<ILorvaraListViewSection>();
            sections.Add(Section);
            ListView.Sections = sections;

            ILorvaraListViewItem field;
            List<ILorvaraListCheckChildren> options;

            #region Nome
            field = new LorvaraTextObject();
            field.Tag = "nome";
            field.Text = "Nome";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            // Without a guest the field starts empty.
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.nome;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Cognome
            field = new LorvaraTextObject();
            field.Tag = "cognome";
            field.Text = "Cognome";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.cognome;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Data di Nascita
            field = new LorvaraDateObject { PlaceHolder = "Seleziona una data..." };
            field.Tag = "dob";
            field.Text = "Data di nascita";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.dob;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Sesso
            //options
            options = new List<ILorvaraListCheckChildren>();
            // An option is preselected only when the guest's sesso equals its Text exactly, so a
            // value such as "maschio" leaves both options unselected.
            options.Add(new LorvaraListCheckChildrenObject { Text = "Maschio", CheckedImage = "checkBig.png", IsSelected = CurrentOspite != null && CurrentOspite.sesso == "Maschio" });
            options.Add(new LorvaraListCheckChildrenObject { Text = "Femmina", CheckedImage = "checkBig.png", IsSelected = CurrentOspite != null && CurrentOspite.sesso == "Femmina" });

            field = new LorvaraListCheckObject { cellType = FormListViewCellType.ListCheckCell, Options = options };
            field.Tag = "sesso";
            field.Text = "Sesso";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                // Value also receives the stored sesso, whether or not an option matched it.
                field.Value = CurrentOspite.sesso;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Nazionalità
            field = new LorvaraTextObject();
            field.Tag = "nazionalita";
            field.Text = "Nazionalità";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.nazionalita;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Tipo Documento
            //options
            options = new List<ILorvaraListCheckChildren>();
            // Same exact-text matching as for sesso: a tipo_documento outside these three labels
            // selects nothing.
            options.Add(new LorvaraListCheckChildrenObject { Text = "C.I.", CheckedImage = "checkBig.png", IsSelected = CurrentOspite != null && CurrentOspite.tipo_documento == "C.I." });
            options.Add(new LorvaraListCheckChildrenObject { Text = "Patente", CheckedImage = "checkBig.png", IsSelected = CurrentOspite != null && CurrentOspite.tipo_documento == "Patente" });
            options.Add(new LorvaraListCheckChildrenObject { Text = "Passaporto", CheckedImage = "checkBig.png", IsSelected = CurrentOspite != null && CurrentOspite.tipo_documento == "Passaporto" });

            field = new LorvaraListCheckObject { cellType = FormListViewCellType.ListCheckCell, Options = options };
            field.Tag = "tipo_documento";
            field.Text = "Tipo documento";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.tipo_documento;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Numero Documento            
            field = new LorvaraTextObject();
            field.Tag = "n_documento";
            field.Text = "N. Documento";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.n_documento;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Rilasciato da
            field = new LorvaraTextObject();
            field.Tag = "rilasciato_da";
            field.Text = "Rilasciato da";
            field.IsNecessary = true;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            if (CurrentOspite != null)
            {
                field.Value = CurrentOspite.rilasciato_da;
            }
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion

            #region Foto Documento fronte
            // An existing guest gets one file box per stored photo; a new guest gets a single
            // empty box to pick into.
            var filePicker = new TaggedFilePicker(FieldType.MultiFile, true);
            filePicker.Title = "Foto documento";
            filePicker.Tag = "foto";
            if(CurrentOspite != null)
            {
                // A photo that throws while being added is skipped so the remaining ones still
                // load.
                for(int f = 0; f < CurrentOspite.foto_documento.Count; f++)
                {
                    try
                    {
                        filePicker.AddNewFileBoxView(CurrentOspite.foto_documento[f].Name, CurrentOspite.foto_documento[f].AbsolutePath);
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                filePicker.AddNewFileBoxView();
            }
            field = new LorvaraCustomViewObject { CustomView = filePicker };
            // Redraws the wrapping list cell whenever the picker's content changes.
            filePicker.ContentChanged += (sender, e) =>
            {
                ((ILorvaraCustomViewItem)field).UpdateCell();
            };
            // Only pickers registered here are uploaded by submitMissingField.
            fileFields.Add(filePicker);

            field.Tag = "foto";
            field.Text = "Foto documento";
            // Photos are the only field not marked necessary, so they do not block CheckFields.
            field.IsNecessary = false;
            field.NecessaryLabel = Strings.Get("FieldRequired");
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            ListView.ReloadListView();
            #endregion
        }        

        /// <summary>
        /// One step of the save chain: true posts the form values, false uploads the next pending
        /// file or, when none remain, finishes. Each success handler calls the method again with
        /// false, so the steps run strictly one after another. Being async void, it cannot be
        /// awaited; outcomes surface only through alerts, navigation and the page's events.
        /// </summary>
        private async void submitMissingField(bool sendFields)
        {
            // Set at the start of every step; each finishing or error branch clears it.
            Prometheus.AppIsLoading = true;

            // Rewritten on every step so the period id goes out with whichever request is sent.
            queryParams["id_periodo"] = IdPeriodo;
            if(CurrentOspite != null)
            {
                // For an existing guest its id is sent; the upload step later overwrites this key
                // with IdOspite.
                queryParams["id_ospite"] = CurrentOspite.id;
            }
            if (sendFields)
            {                
                var parameters = FieldsToDictionary();         

                //Callback
                var helper = new HttpHelper();
                helper.JsonPost<SendFieldsHttpResponse>("api_quatarel.php", queryParams, parameters);
                helper.OnResult += async (sender, e) =>
                {
                    var result = ((HttpHelperEventArgs<SendFieldsHttpResponse>)e).response;
                    // Success equal to 1 stores the new guest id and moves on to file uploads; any
                    // other value ends the chain with the server's error text or a generic error.
                    switch (result.Success)
                    {
                        case 1:
                            IdOspite = result.id_ospite;
                            submitMissingField(false);
                            break;
                        default:
                            Prometheus.AppIsLoading = false;
                            if (string.IsNullOrWhiteSpace(result.Error))
                            {
                                await Prometheus.DisplayUnknownError();
                            }
                            else
                            {
                                await Prometheus.DisplayError(result.Error);
                            }
                            break;
                    }
                };

                // A transport failure ends the chain and clears the loading flag.
                helper.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            else if(fileFields != null && fileFields.Count > 0)
            {
                try
                {
                    //Callback
                    var helper = new HttpHelper();

                    // Only the first picker is handled per call, and the cast requires every
                    // fileFields entry to also be an ITaggedFileField.
                    var firstField = (ITaggedFileField)fileFields[0];                    
                    // The default pair has a null Value, so a getFirstFile that throws is handled
                    // the same as a picker with no file.
                    var file = new KeyValuePair<string, FileByteStream>();
                    try
                    {
                        file = firstField.getFirstFile();
                    }
                    catch (Exception) { }

                    if (file.Value == null)
                    {
                        // Dropping the empty picker lets the chain advance: with one picker left,
                        // the next call finds fileFields empty and finishes.
                        fileFields.Remove((ITaggedField)firstField);
                        submitMissingField(false);
                    }
                    else
                    {
                        // These keys overwrite the values of the JSON step in the shared
                        // dictionary; id_campo is the picker's Tag, here "foto".
                        queryParams["action"] = "nuovo_ospite_file";
                        queryParams["id_campo"] = firstField.Tag;
                        queryParams["id_ospite"] = IdOspite;

                        helper.MultipartPost<SendFieldsHttpResponse>("api_quatarel.php", queryParams, file);
                        helper.OnResult += async (sender, e) =>
                        {
                            var fieldResult = ((HttpHelperEventArgs<SendFieldsHttpResponse>)e).response;
                            // On success the picker is not removed; the next call asks it again
                            // for its first file, and it leaves the list only when that comes back
                            // empty.
                            switch (fieldResult.Success)
                            {
                                case 1:
                                    Prometheus.AppIsLoading = false;
                                    submitMissingField(false);
                                    break;
                                default:
                                    Prometheus.AppIsLoading = false;
                                    if (string.IsNullOrWhiteSpace(fieldResult.Error))
                                    {
                                        await Prometheus.DisplayUnknownError();
                                    }
                                    else
                                    {
                                        await Prometheus.DisplayError(fieldResult.Error);
                                    }
                                    break;
                            }
                        };

                        helper.OnError += (sender, e) =>
                        {
                            Prometheus.AppIsLoading = false;
                            // A cancelled request is reported to the user as a file that is too
                            // large.
                            if (e is System.Threading.Tasks.TaskCanceledException)
                            {
                                Prometheus.DisplayError("Il file che stai cercando di allegare è troppo grande, allegane uno più piccolo e riprova.", e);
                            }
                            else
                            {
                                Prometheus.DisplayUnknownError(e);
                            }
                        };
                    }
                }
                catch (Exception ex)
                {
                    Prometheus.AppIsLoading = false;
                    await Prometheus.DisplayUnknownError(ex);
                }
            }
            else
            {
                // Finishing step, reached when fileFields is empty; when the page is not modal
                // nothing but the loading flag changes.
                Prometheus.AppIsLoading = false;
                // Editing an existing guest closes directly, while a new guest gets a choice
                // between adding another and closing.
                if (CurrentOspite != null)
                {
                    if (isModal)
                    {
                        OnModalClosed(null, null);
                        global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                        await global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                    }
                }
                else
                {
                    // A true answer leads to OnNewOne and a false one to OnModalClosed, in both
                    // cases only when modal.
                    var answ = await Prometheus.DisplayAlert("Operazione completata", "Ospite inserito con successo", "Nuovo Ospite", Valsaria.Resources.Strings.Get("Close"));
                    if (answ)
                    {
                        if (isModal)
                        {
                            // Here the modal closes before OnNewOne fires, whereas the other
                            // branches raise OnModalClosed before closing.
                            global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                            await global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                            OnNewOne(null, null);
                        }
                    }
                    else
                    {
                        if (isModal)
                        {
                            OnModalClosed(null, null);
                            global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                            await global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Submit handler: posts only when CheckFields passes, otherwise shows the required-fields
        /// error and sends nothing.
        /// </summary>
        void ConfirmQuestionario(object sender, EventArgs e)
        {
            bool result = CheckFields();
            if (result)
            {
                submitMissingField(true);
            }
            else
            {
                Prometheus.DisplayAlert($"{Valsaria.Resources.Strings.Get("Error")}!", $"{Valsaria.Resources.Strings.Get("RequiredFieldsError")}.", "OK", Valsaria.Utils.AlertKind.Error);
            }
        }

        /// <summary>
        /// Builds a Tag-to-Value map over all sections, skipping untagged fields; a later field
        /// with the same Tag overwrites an earlier one, and a field that throws is left out. It
        /// returns null only when the outer walk fails, after showing an error.
        /// </summary>
        public Dictionary<string, string> GetFieldsDictionary()
        {
            try
            {
                var dictionary = new Dictionary<string, string>();
                if (ListView.Sections != null)
                {
                    foreach (var section in ListView.Sections)
                    {
                        if (section.DataSource != null)
                        {
                            foreach (var field in section.DataSource)
                            {
                                try
                                {
                                    if (!string.IsNullOrWhiteSpace(field.Tag))
                                        dictionary[field.Tag] = field.Value;
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                return dictionary;
            }
            catch (Exception ex)
            {
                Prometheus.DisplayUnknownError(ex);
                return null;
            }
        }

        /// <summary>
        /// These are the values the JSON step posts; collection is delegated entirely to the list
        /// view.
        /// </summary>
        public Dictionary<string, string> FieldsToDictionary()
        {
            return ListView.GetAllValues();
        }

        /// <summary>
        /// Validation is delegated to the list view, which decides from the fields' IsNecessary
        /// flags.
        /// </summary>
        public bool CheckFields()
        {
            return ListView.CheckFields();
        }

        /// <summary>
        /// Builds the form only on first appearance, so coming back to the page keeps what the user
        /// entered.
        /// </summary>
        void OnPageAppearing(object sender, EventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;
                LoadView();
            }
        }
    }
}
