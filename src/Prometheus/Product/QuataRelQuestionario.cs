/*
 * A questionnaire page for one period that collects a required note and required photos and sends
 * them to api_quatarel.php in a chain of requests. hbb builds the form once, and
 * ConfirmQuestionario validates it before calling submitMissingField(true), which posts all field
 * values with action save_questionario. Each successful request calls submitMissingField(false)
 * again. Every such step takes the first picker in fileFields and uploads its first file as a
 * multipart post; a picker with no file is removed instead. The chain ends on an error, or when
 * fileFields is empty, which clears the loading flag and closes the page if it is modal.
 */
using System.Collections.Generic;
using Prometheus;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.FirstTheme.Resources;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Product
{	
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class QuataRelQuestionario : LoadingPage
    {	
        /// <summary>
        /// Ensures LoadView appends its fields only once, however often hbb fires.
        /// </summary>
        bool _loaded = false;
        /// <summary>
        /// The query string shared by every request in the chain. submitMissingField sets
        /// id_periodo on each step and switches action to save_questionario_file for uploads, and
        /// that change stays for later steps.
        /// </summary>
        public Dictionary<string, string> queryParams;
        
        public string IdPeriodo { get; set; }
        public bool isModal { get; set; }
        public System.EventHandler OnModalClosed { get; set; }
        public ILorvaraListViewSection Section { get; set; }
        /// <summary>
        /// Pickers whose files still have to go out. The upload step always reads index 0 and
        /// removes a picker only when it yields no file.
        /// </summary>
        public List<ITaggedField> fileFields { get; set; }

        public QuataRelQuestionario(string idPeriodo)
        {
            InitializeComponent();
            IdPeriodo = idPeriodo;
            queryParams = new Dictionary<string, string> { { "action", "save_questionario" } };
            // Starts with an empty List<ILorvaraListViewItem>, which the casts in LoadView depend
            // on.
            Section = new FormListViewSection { DataSource = new List<ILorvaraListViewItem>() };
            fileFields = new List<ITaggedField>();
        }

        /// <summary>
        /// Rebuilds the list with Section as its only section and appends a required note field and
        /// a required photo picker to it. Section must be set before this runs, and its DataSource
        /// must be a List&lt;ILorvaraListViewItem&gt;, or the casts below throw.
        /// </summary>
        void LoadView()
        {
            // The list is cleared and given Section again, so it shows exactly one section.
            ListView.Sections = null;
			ListView.ClearAll();
			List<ILorvaraListViewSection>sections = new List<ILorvaraListViewSection>();
			sections.Add(Section);
			ListView.Sections = sections;
			 
            var note_field = new LorvaraTextAreaObject();
            note_field.Tag = "note";
            note_field.Text = "Come hai trovato l'appartamento?";
            note_field.IsNecessary = true;
            note_field.NecessaryLabel = Strings.Get("FieldRequired");
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(note_field);
            // Reloaded after each append so the new row appears.
            ListView.ReloadListView(false);

            var field_picker = new TaggedFilePicker(Valsaria.UI.Forms.FieldType.MultiFile, true);
            field_picker.Title = "Carica una o più foto dell'appartamento";
            field_picker.Tag = "foto";
            field_picker.AddNewFileBoxView();
            var file_field = new LorvaraCustomViewObject()
            {
                CustomView = field_picker
            };

            // Refreshes the wrapping row's cell whenever the picker's content changes, so the row
            // follows the files picked.
            field_picker.ContentChanged += (sender, e) =>
            {
                file_field.UpdateCell();
            };
            // Registering the picker here is what makes the upload steps send its files.
            fileFields.Add(field_picker);
            file_field.Tag = "foto";
            file_field.Text = "Carica una o più foto dell'appartamento";
            file_field.IsNecessary = true;
            file_field.NecessaryLabel = Strings.Get("FieldRequired");
            ((List<ILorvaraListViewItem>)Section.DataSource).Add(file_field);
            ListView.ReloadListView(false);
        }

		/// <summary>
		/// Runs one step of the submission chain. With true, it posts all field values; with false,
		/// it handles the next picker or finishes when none is left. Each success calls the method
		/// again from a result handler, so the steps run one after another and never overlap. Any
		/// error clears the loading flag, shows a message and stops the chain.
		/// </summary>
		async void submitMissingField(bool sendFields)
        {
            // Set on every step and cleared only where the chain stops, either on an error or at
            // the end.
            Prometheus.AppIsLoading = true;
            // Written on every step because queryParams is shared and may already carry keys from
            // earlier steps.
            queryParams["id_periodo"] = IdPeriodo;
            if (sendFields)
            {
                Dictionary<string, string> postParams = FieldsToDictionary();
                var helper = new HttpHelper();
                helper.JsonPost<SendFieldsHttpResponse>("api_quatarel.php", queryParams, postParams);
                helper.OnResult += async (sender, e) =>
                {
                    var response = ((HttpHelperEventArgs<SendFieldsHttpResponse>)e).response;
                    // Any value other than 1 is a failure, and the server's Error text is shown
                    // when there is one.
                    if (response.Success == 1)
                    {
                        // Moves on to the uploads with the loading flag still set.
                        submitMissingField(false);
                    }
                    else
                    {
                        Prometheus.AppIsLoading = false;
                        // An Error that is null, empty or only whitespace gives the generic
                        // message.
                        if (string.IsNullOrWhiteSpace(response.Error))
                        {
                            await Prometheus.DisplayUnknownError();
                        }
                        else
                        {
                            await Prometheus.DisplayError(response.Error);
                        }
                    }
                };
                helper.OnError += (sender, e) =>
                {
                    Prometheus.AppIsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            else
            {
                // A null or empty list means no pickers are left to handle.
                if (fileFields != null && fileFields.Count > 0)
                {
                    try
                    {
                        var helper = new HttpHelper();
                        // The cast throws if a picker is not an ITaggedFileField. The outer catch
                        // then clears the flag and shows an error.
                        ITaggedFileField field = (ITaggedFileField)fileFields[0];
                        // A default pair has a null Value, so it stays null if getFirstFile
                        // throws.
                        KeyValuePair<string, FileByteStream> file_To_send_pair = new KeyValuePair<string, FileByteStream>() { };
                        // An exception from getFirstFile is swallowed, and the picker is treated
                        // as having no file.
                        try
                        {
                            file_To_send_pair = field.getFirstFile();
                        }
                        catch (System.Exception e)
                        {
                        }
                        // A file was found, so it is uploaded and the result handlers carry the
                        // chain forward.
                        if (file_To_send_pair.Value != null)
                        {
                            queryParams["action"] = "save_questionario_file";
                            // The picker's tag names the field on the server; for the picker
                            // LoadView adds, that tag is foto.
                            queryParams["id_campo"] = field.Tag;
                            helper.MultipartPost<SendFieldsHttpResponse>("api_quatarel.php", queryParams, file_To_send_pair);
                            helper.OnResult += async (sender, e) =>
                            {
                                var response = ((HttpHelperEventArgs<SendFieldsHttpResponse>)e).response;
                                if (response.Success == 1)
                                {
                                    Prometheus.AppIsLoading = false;
                                    submitMissingField(false);
                                }
                                else
                                {
                                    Prometheus.AppIsLoading = false;
                                    // Here only an exactly empty Error string gives the generic
                                    // message.
                                    if (response.Error == "")
                                    {
                                        await Prometheus.DisplayUnknownError();
                                    }
                                    else
                                    {
                                        await Prometheus.DisplayError(response.Error);
                                    }
                                }
                            };
                            helper.OnError += (sender, e) =>
                            {
                                Prometheus.AppIsLoading = false;
                                // A TaskCanceledException is reported with a message asking for a
                                // smaller file, and any other error gets the generic message.
                                if (e is System.Threading.Tasks.TaskCanceledException)
                                {
                                    Prometheus.DisplayError("Il file che stai cercando di allegare è troppo grande, allegane uno più piccolo e riprova.", e);
                                }
                                else
                                {
                                    Prometheus.DisplayUnknownError(e);
                                }
                            };
                            // Returns so the picker is not removed or passed over while its upload
                            // is in flight.
                            return;
                        }
                        // This picker has no file, so it is dropped and the next one is tried at
                        // once.
                        fileFields.Remove(field);
                        submitMissingField(false);
                    }
                    catch (System.Exception e)
                    {
                        Prometheus.AppIsLoading = false;
                        await Prometheus.DisplayUnknownError(e);
                    }
                }
                else
                {
                    // The chain ends here, so the loading flag is cleared before the page is
                    // closed, or left open when it is not modal.
                    Prometheus.AppIsLoading = false;
                    // Only a modal page closes itself. In that case OnModalClosed must be set,
                    // since it is invoked directly with null arguments.
                    if (isModal)
                    {
                        OnModalClosed(null, null);
                        ControllerPage.ResetCustomControllerPage();
                        await ControllerPage.CloseModalPage();
                    }
                }
            }

        }

		/// <summary>
		/// Starts the chain only when CheckFields passes; otherwise it shows the required-fields
		/// alert and sends nothing.
		/// </summary>
		void ConfirmQuestionario(object sender, System.EventArgs e)
        {
            bool checks_fields = CheckFields();
            if (checks_fields)
            {
                submitMissingField(true);
            }
            else
            {
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error") + "!", Valsaria.Resources.Strings.Get("RequiredFieldsError") + ".", "OK", AlertKind.Error);
            }
        }

		/// <summary>
		/// Maps each tagged item's Value by its Tag across all sections, so the form from LoadView
		/// gives the keys note and foto. Untagged items and items whose Tag or Value throws are
		/// skipped, and a later item with the same tag overwrites an earlier one. Any other
		/// exception shows an error and returns null.
		/// </summary>
		public Dictionary<string, string> GetFieldsDictionary()
        {
            try
            {
                Dictionary<string, string> result = new Dictionary<string, string>();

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
                                    {
                                        result[field.Tag] = field.Value;
                                    }
                                }
                                catch (System.Exception ex)
                                {

                                }
                            }
                        }
                    }
                }

                return result;
            }
            catch (System.Exception e)
            {
                Prometheus.DisplayUnknownError(e);
                return null;
            }
        }

		/// <summary>
		/// The first step posts this, reading values through ListView rather than through
		/// GetFieldsDictionary.
		/// </summary>
		public Dictionary<string, string> FieldsToDictionary()
        {
            return ListView.GetAllValues();
        }

		public bool CheckFields()
        {
            return (ListView.CheckFields());
        }

		/// <summary>
		/// Builds the form on its first call only; later calls do nothing.
		/// </summary>
		void hbb(object sender, System.EventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;
                LoadView();
            }
        }

	}
}
