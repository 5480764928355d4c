/*
 * Builds a form for adding a tracking update to a reservation and sends it to the server as a
 * chain of requests. The constructor lays out one form section plus a footer holding the save
 * button. _componiForm then fills the section with a text area, an operators-only choice for
 * non-agents, and a file picker. A click checks the fields, then _submitMissingField posts the
 * text fields and keeps the returned tracking id in queryParams. It then uploads the picker's
 * files one request at a time with that id, and at the end asks for the mail and calls the owner's
 * callback.
 */
using Prometheus;
using Prometheus.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;
using static Lorvara.Core.Models.Interfaces.ILorvaraListCheckChildren;
using static Lorvara.Core.Models.Interfaces.ILorvaraListViewSection;
using Strings = Valsaria.Resources.Strings;

using Prometheus.Core.HttpResponses;
using Prometheus.Core.Entities;
using Valsaria.UI.Forms;
namespace Prometheus.Admin.Reservation.Core {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotazioneTrackingEdit : ContentView
    {
        bool _loaded = false;
        public bool IsModal { get; set; }
        public string IdPrenotazione { get; set; }
        public int IsAgente { get; set; }
        public string api;
        /// <summary>
        /// Query string shared by every request of a submit. It carries the id_tracking returned by
        /// the first post and the action of the current file request, and it outlives a single
        /// submit.
        /// </summary>
        public Dictionary<string, string> queryParams = new Dictionary<string, string>();
        public TaggedFilePicker picker;
        /// <summary>
        /// Subscriptions go straight to the save button's Clicked, so outside handlers run
        /// alongside OnSubmitClicked, not instead of it.
        /// </summary>
        public event EventHandler SubmitButtonClicked {
            add { SubmitButton.Clicked += value;  } remove { SubmitButton.Clicked -= value; }
        }
        public Xamarin.Forms.Button SubmitButton { get; set; }
        public ILorvaraListViewSection Section { get; set; }
        public ILorvaraListViewSection FooterSection { get; set; }
        /// <summary>
        /// Holds the picker itself; the submit chain reads its files from this list and removes the
        /// picker from this same list once it reports no file.
        /// </summary>
        public List<ITaggedField> fileFields { get; set; }
        /// <summary>
        /// Invoked with a null string only after the whole chain has succeeded and the success
        /// alert has been closed.
        /// </summary>
        public EventHandler<string> FieldSavedSuccessfully { get; set; }

        /// <summary>
        /// Form for a new tracking entry of the reservation: text, the operators-only choice and
        /// an attachment, saved on api_tracking.php. fieldSavedSuccessfully runs once all is sent.
        /// </summary>
        public PrenotazioneTrackingEdit(string idPrenotazione, int isAgente, EventHandler<string> fieldSavedSuccessfully)
        {
            InitializeComponent();
            IdPrenotazione = idPrenotazione;
            IsAgente = isAgente;
            FieldSavedSuccessfully = fieldSavedSuccessfully;
            api = "api_tracking.php";
            picker = new TaggedFilePicker(FieldType.MultiFile, true);
            fileFields = new List<ITaggedField>();
            // DataSource is created as a List, which is what lets _componiForm cast it and append
            // items.
            Section = new FormListViewSection { DataSource = new List<ILorvaraListViewItem>(), SectionTitle = "Nuovo aggiornamento" };
            SubmitButton = new Xamarin.Forms.Button
            {
                Text = "Salva",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#079b65"),
                CornerRadius = 8
            };
            SubmitButton.Clicked += OnSubmitClicked;
            // The button is wrapped in a padded ContentView inside a custom view item, so it
            // scrolls as the last row of the list.
            FooterSection = new FormListViewSection { DataSource = new List<ILorvaraListViewItem> { new LorvaraCustomViewObject { CustomView = new ContentView { Padding = 10, Content = SubmitButton } } } };
            // The order sets the display: the input fields first, then the save button.
            FormListView.Sections = new List<ILorvaraListViewSection> { Section, FooterSection };
            // Runs last because it reads IsAgente and reloads FormListView, both set above.
            _componiForm();
        }

        private void _componiForm() {
            //Musica
            ILorvaraListViewItem field = new LorvaraTextAreaObject();
            // "testo" is the tag CheckFields looks the text up by.
            field.Tag = "testo";
            field.Text = "Testo";
            field.IsNecessary = false;
            field.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired", null);
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            FormListView.ReloadListView(false);
            // Only an IsAgente of 0 adds the operators-only choice; for any other value the field
            // is absent and nothing is sent for it.
            if(IsAgente == 0) {
                List<ILorvaraListCheckChildren> opts = new List<ILorvaraListCheckChildren>();
                ILorvaraListCheckChildren opt = new LorvaraListCheckChildrenObject
                {
                    Text = "SI",
                    CheckedImage = "checkBig.png"
                };

                opts.Add(opt);
                opt = new LorvaraListCheckChildrenObject
                {
                    Text = "NO",
                    CheckedImage = "checkBig.png"
                };
                opts.Add(opt);
                // Two options, SI and NO, shown as a ListCheckCell under tag solo_operatori.
                field = new LorvaraListCheckObject
                {
                    cellType = FormListViewCellType.ListCheckCell,
                    Options = opts
                };
                field.Tag = "solo_operatori";
                field.Text = "Solo per operatori";
                field.IsNecessary = false;
                field.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired", null);
                ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
                FormListView.ReloadListView(false);
            }

            picker.Title = "Allegato";
            picker.Tag = "allegati";
            // Starts the picker with one empty file box.
            picker.AddNewFileBoxView();
            field = new LorvaraCustomViewObject {
                CustomView = picker 
            };
            // The lambda captures the variable field, which keeps holding this custom view item
            // because nothing reassigns it later, so any change in the picker redraws this cell.
            picker.ContentChanged += (sender, e) => {
                ((ILorvaraCustomViewItem)field).UpdateCell();
            };
            fileFields.Add(picker);
            // The wrapping item gets tag Allegato, while the picker keeps tag allegati, which is
            // the id_campo sent with file deletions.
            field.Tag = "Allegato";
            field.Text = "allegati";
            field.IsNecessary = false;
            field.NecessaryLabel = global::Prometheus.FirstTheme.Resources.Strings.Get("FieldRequired", null);
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(field);
            FormListView.ReloadListView(false);
            FormListView.HeightRequest = 480;
        }

        
        /// <summary>
        /// Passes when the text has any characters, even just spaces, since only IsNullOrEmpty is
        /// checked; with no text the result is the picker's IsValueValid.
        /// </summary>
        public bool CheckFields() {
            ILorvaraListViewItem textArea = FormListView.GetItemByTag("testo");
            if (!string.IsNullOrEmpty(textArea.Value) ) {
                return true;
            }
            return picker.IsValueValid();
        }

        /// <summary>
        /// Items with a blank Tag are skipped, a later item with the same Tag overwrites an earlier
        /// one, and an item that throws is left out. Returns null only when an error escapes the
        /// loops, after showing it.
        /// </summary>
        public Dictionary<string, string> SafeFieldsToDictionary() {
            try {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                if (FormListView.Sections == null) {
                    return dict;
                }
                foreach (ILorvaraListViewSection section in FormListView.Sections) {
                    if (section.DataSource == null) {
                        continue;
                    }
                    foreach (ILorvaraListViewItem item in section.DataSource) {
                        try {
                            if (!string.IsNullOrWhiteSpace(item.Tag))
                                dict[item.Tag] = item.Value;
                        } catch (Exception e) { }
                    }
                }
                return dict;
            } catch (Exception e) {
                Prometheus.DisplayUnknownError(e);
                return null;
            }
        }
        
        /// <summary>
        /// This is the collection the submit sends, built by FormListView itself rather than by the
        /// walk above.
        /// </summary>
        public Dictionary<string, string> FieldsToDictionary() {
            return FormListView.GetAllValues();
        }
        
        /// <summary>
        /// One step of the submit chain, called again from each success handler. With sendFields
        /// true it posts the text fields; with false it handles the first entry of fileFields, or
        /// finishes once that list is null or empty. The parameter hides the member of the same
        /// name, but OnSubmitClicked passes that member, so removals here change it.
        /// </summary>
        private async void _submitMissingField(bool sendFields, IList<ITaggedField> fileFields) {
            Prometheus.AppIsLoading = true;
            // Loading and a disabled button keep a second click from starting another chain; each
            // failure path turns both back.
            SubmitButton.IsEnabled = false;
            if (sendFields) {
                #region besuti
                Dictionary<string, string> fields = FieldsToDictionary();
                // Added to the body to tie the entry to its reservation; it overwrites a field of
                // that key if the form has one.
                fields["id_prenotazione"] = IdPrenotazione;
                // A failed upload of an earlier submit leaves its file action behind.
                queryParams.Remove("action");
                HttpHelper helper = new HttpHelper();
                helper.JsonPost<SendFieldsHttpResponse>(api, queryParams, fields);
                helper.OnResult += async (sender, e) => {
                    HttpHelperEventArgs<SendFieldsHttpResponse> args = (HttpHelperEventArgs<SendFieldsHttpResponse>)e;
                    SendFieldsHttpResponse response = args.response;
                    if (response.Success == 1) {
                        // The new id goes into the shared queryParams, so each later upload and
                        // the final mail request carry it.
                        queryParams["id_tracking"] = response.id_tracking;
                        // The text is saved; the next pass moves on to the files.
                        _submitMissingField(false, fileFields);
                    } else {
                        Prometheus.AppIsLoading = false;
                        SubmitButton.IsEnabled = true;
                        if (string.IsNullOrWhiteSpace(response.Error))
                            await Prometheus.DisplayUnknownError();
                        else
                            await Prometheus.DisplayError(response.Error);
                    }
                };
                helper.OnError += (sender, e) => {
                    Prometheus.AppIsLoading = false;
                    SubmitButton.IsEnabled = true;
                    Prometheus.DisplayUnknownError(e);
                };
                #endregion
            } else if (fileFields != null && fileFields.Count > 0) {
                try {
                    #region allegati
                    HttpHelper helper = new HttpHelper();
                    // Only the first entry is handled per pass. The cast throws if it isn't an
                    // ITaggedFileField, and the catch below then reports the error and resets the
                    // UI.
                    ITaggedFileField field = (ITaggedFileField)fileFields[0];
                    string deletedFiles = field.GetDeletedFields();
                    // A non-null deletion list goes first, on its own helper, with only action
                    // modify_files in the query, so without id_tracking.
                    if (deletedFiles != null) {
                        new HttpHelper().JsonPost<SendFieldsHttpResponse>(api, new Dictionary<string, string>() { { "action", "modify_files" } }, new Dictionary<string, string>() {
                            { "filenames", deletedFiles },
                            { "id_campo", field.Tag }
                        });
                        // A short pause between the deletion post and the upload that follows on
                        // its own helper; nothing waits for the deletion result.
                        await Task.Delay(100);
                    } 
                    // The default pair has a null Value, so a throw from getFirstFile is treated
                    // the same as no file.
                    KeyValuePair<string, FileByteStream> filePickerSelectedFile = new KeyValuePair<string, FileByteStream>();
                    try {
                        filePickerSelectedFile = field.getFirstFile();
                    }catch(Exception e) { }
                    
                    if (filePickerSelectedFile.Value != null) {
                        // Sets the action on the shared queryParams, so it stays set for the
                        // later uploads until a new submit takes it off.
                        queryParams["action"] = "save_file";
                        helper.MultipartPost<SendFieldsHttpResponse>(api, queryParams, filePickerSelectedFile);
                        helper.OnResult += async (sender, e) => {
                            HttpHelperEventArgs<SendFieldsHttpResponse> args = (HttpHelperEventArgs<SendFieldsHttpResponse>)e;
                            SendFieldsHttpResponse response = args.response;
                            if (response.Success == 1) {
                                // Keeps the earlier id when a file response carries none.
                                if(!string.IsNullOrWhiteSpace(response.id_tracking)) {
                                    queryParams["id_tracking"] = response.id_tracking;
                                }
                                // The field stays in the list, so the next pass asks it again for
                                // its first file; the chain moves past it only when it reports
                                // none.
                                _submitMissingField(false, fileFields);
                            } else {
                                Prometheus.AppIsLoading = false;
                                SubmitButton.IsEnabled = true;
                                if (response.Error == "")
                                    await Prometheus.DisplayUnknownError();
                                else
                                    await Prometheus.DisplayError(response.Error);
                            }
                        };
                        helper.OnError += (sender, e) => {
                            Prometheus.AppIsLoading = false;
                            SubmitButton.IsEnabled = true;
                            // A cancelled request task is shown to the user as an over-large file;
                            // any other error gets the generic message.
                            if (e is TaskCanceledException) {
                                Prometheus.DisplayError("Il file che stai cercando di allegare è troppo grande, allegane uno più piccolo e riprova.", e);
                            } else {
                                Prometheus.DisplayUnknownError(e);
                            }
                        };
                    } else {
                        // With no file left, the picker is dropped and the chain goes on; with the
                        // single picker of this form, the next pass finishes.
                        fileFields.Remove(field);
                        _submitMissingField(false, fileFields);
                    }
                    #endregion
                } catch (Exception e) {
                    Prometheus.AppIsLoading = false;
                    SubmitButton.IsEnabled = true;
                    await Prometheus.DisplayUnknownError(e);
                    return;
                }
            } else {
                // The mail is requested only when a tracking id came back. The id then stays in
                // queryParams, so a later submit on this view starts with it in its query.
                if (queryParams.ContainsKey("id_tracking") && !string.IsNullOrWhiteSpace(queryParams["id_tracking"])) {
                    InviaMail(queryParams["id_tracking"]);
                }
                await Prometheus.DisplayAlert(Strings.Get("Great", null), global::Prometheus.Resources.Strings.Get("Success", null), Strings.Get("Close", null), AlertKind.Success);
                // Runs only after the success alert has been awaited.
                FieldSavedSuccessfully?.Invoke(this, null);
            }
        }
        /// <summary>
        /// Fires a GET with action send_mail for the saved entry. The local queryParams hides the
        /// member, so the submit's query is left untouched, and both the result and any exception
        /// are ignored.
        /// </summary>
        private void InviaMail(string id_tracking) {
            try {
                HttpHelper helper = new HttpHelper();
                Dictionary<string, string> queryParams = new Dictionary<string, string>();
                queryParams["action"] = "send_mail";
                queryParams["id_tracking"] = id_tracking;
                helper.Get<GenericHttpResponse>("api_tracking.php", queryParams, null, true);
                helper.OnResult += (sender, e) => {
                    HttpHelperEventArgs<GenericHttpResponse> args = (HttpHelperEventArgs<GenericHttpResponse>)e;
                    GenericHttpResponse response = args.response;

                };
            } catch (Exception e) {
                
            }
        }
        private async void HadleBack() {
            // Closes the modal page only when the user confirms.
            if (await Prometheus.DisplayAlert("Attenzione", $"Sei sicuro di voler chiudere la pagina senza salvare le modifiche?", "Chiudi", "Annulla")) {
                await global::Prometheus.Navigation.ControllerPage.CloseModalPage();
            }
        }
        private void OnSubmitClicked(object sender, EventArgs eventArgs) {
            // Starts the chain at its first step only when CheckFields passes; otherwise shows the
            // required-fields error without awaiting it.
            if (CheckFields()) {
                _submitMissingField(true, fileFields);
            } else {
                Prometheus.DisplayAlert($"{Strings.Get("Error", null)}!", $"{Strings.Get("RequiredFieldsError", null)}.", "OK", AlertKind.Error);
            }
        }
    }
}
