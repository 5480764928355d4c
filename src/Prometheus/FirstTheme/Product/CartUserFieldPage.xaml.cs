/*
 * Builds a form from a list of missing fields, uploads any attached files, then sends the answers
 * to the server. LoadView runs on the first DidAppear and turns each field into a form row tagged
 * campo_ plus its id; file pickers and the signature pad go into fileFields. When a picker changes
 * a field that drives other fields in ValoriCondizionaliCampi, CheckCampoifReload detects it and
 * RicaricaCampi shows or hides the dependent rows. Confirming calls SendFiles, which uploads files
 * one by one and keeps the returned order id in _idOrder. SendFields and SendRequest then post all
 * values, and on success the cart page or the modal caller is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Core.HttpResponses;
using Prometheus.FirstTheme.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lorvara.Core.Models.Interfaces;
using Valsaria.UI.Forms;
using Lorvara.Core.Models;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.FirstTheme.User.Core;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.Product
{
	public partial class CartUserFieldPage : LoadingPage
	{
		/// <summary>
		/// Makes LoadView run only on the first DidAppear, not each time the page comes back into
		/// view.
		/// </summary>
		bool _loaded = false;

        /// <summary>
        /// Fields to show, as given to the constructor; RicaricaCampi reads it again to toggle rows
        /// whose Hide is true.
        /// </summary>
        private List<MissingField> RequiredFields { get; set; }

        /// <summary>
        /// Rules that link a field value (campo, valore) to the ids of fields to reveal (campi);
        /// null or empty turns conditional display off.
        /// </summary>
        private IList<ValoreCondizionaleCampo> ValoriCondizionaliCampi { get; set; }

        private List<MissingField> MoreRequiredFields { get; set; }

        /// <summary>
        /// Widgets whose content must be uploaded before the answers are saved; SendFiles removes
        /// entries from it as it goes.
        /// </summary>
        public List<ITaggedField> fileFields { get; set; }

        /// <summary>
        /// Holds the last value seen per field id for select fields that drive no rules, so the
        /// list is reloaded only when that value really changes.
        /// </summary>
        Dictionary<string, string> Vettore;

        /// <summary>
        /// Order id returned by the final save and handed to FromCartPage.
        /// </summary>
        public string IdOrder { get; set; }

        /// <summary>
        /// Query parameters for the final save; SendFields writes action, portata and id_order into
        /// it, replacing any keys of the same name.
        /// </summary>
        public Dictionary<string, string> GetParams { get; set; }

        /// <summary>
        /// Extra values merged over the form values in SendFields, so a key here wins over a form
        /// row with the same tag; LoadView also reads opzione_domicilio from it.
        /// </summary>
        public Dictionary<string, string> PostParams { get; set; }

        /// <summary>
        /// Passed unchanged to FromCartPage.CompleteOrder after a successful save.
        /// </summary>
        public Dictionary<string, string> PostOpzioniParams { get; set; }


        public PaymentMethod SelectedPaymentMethod { get; set; }

        /// <summary>
        /// When set, its CurrentOrder.portata is sent with each request, and it receives the order
        /// id and completes the order; when null, isModal decides what follows success.
        /// </summary>
        public NewCartPage FromCartPage { get; set; }

        public bool isModal { get; set; }

        /// <summary>
        /// Invoked after a successful save only when FromCartPage is null and isModal is true,
        /// before the modal page is closed.
        /// </summary>
        public EventHandler OnModalClosed { get; set; }

        public CartUserFieldPage (List<MissingField> requiredFields, IList<ValoreCondizionaleCampo> valoriCondizionaliCampi = null)
		{
			InitializeComponent();

            RequiredFields = requiredFields;
            ValoriCondizionaliCampi = valoriCondizionaliCampi;

            Title = "Compila i campi";

            FormListView.DefaultNecessaryLabel = Strings.Get("FieldRequired");

            // Building here rather than in the constructor means properties set after
            // construction, such as PostParams, are in place when LoadView reads them.
            DidAppear += delegate
            {
                if (!_loaded)
                {
                    _loaded = true;
                    LoadView();
                }
            };

        }

		void LoadView()
		{

            // Resets per-build state; together with ClearAll this rebuilds the form from scratch.
            Vettore = new Dictionary<string, string>();
            fileFields = new List<ITaggedField>();
            FormListView.ClearAll();

            // With no fields the form stays empty and gets no confirm or back buttons, so nothing
            // can be sent from this page.
            if (RequiredFields == null || RequiredFields.Count == 0)
                return;

            FormListView.AddSection("", null);

            foreach (MissingField missingField in RequiredFields)
            {

                // A Domicilio field is forced visible when PostParams has opzione_domicilio equal
                // to "domicilio-0". Clearing Hide also keeps RicaricaCampi from hiding it later,
                // because that method only touches fields whose Hide is true.
                if ((missingField.Domicilio == true) && (PostParams.ContainsKey("opzione_domicilio")) && (!string.IsNullOrEmpty(PostParams["opzione_domicilio"])) && (PostParams["opzione_domicilio"] == "domicilio-0"))
                {
                    missingField.Hide = false;
                }

                // A null Hide counts as shown.
                bool hidedField = missingField.Hide == true;

                // The tag links each row to its key in GetAllValues and to the rules in
                // RicaricaCampi; for example, id 12 gives campo_12.
                string fieldTag = $"campo_{missingField.Id}";
                // IsRequired is a string; only "1" marks the field required and appends " *" to
                // its title, so "Email" becomes "Email *".
                bool isRequired = missingField.IsRequired == "1";


                string fieldTitle = missingField.Name;

                if (missingField.IsRequired == "1")
                {
                    fieldTitle += " *";
                }

                // Field types not listed here get no row.
                switch (missingField.Type)
                {
                    case "text":

                        // Text fields whose LogicFieldType is indirizzo get a custom address view;
                        // all other text fields get a plain text row.
                        if (!string.IsNullOrWhiteSpace(missingField.LogicFieldType) && missingField.LogicFieldType == "indirizzo")
                        {

                            var field = new LorvaraCustomViewObject { Value = missingField.Answer, Tag = fieldTag, Text = fieldTitle, IsNecessary = isRequired, NecessaryLabel = Strings.Get("FieldRequired") };

                            field.CustomView = new LorvaraIndirizzoView(field);

                            FormListView.AddToForm(field);

                        }
                        else
                        {
                            FormListView.AddTextRow(fieldTag, fieldTitle, missingField.Answer, isRequired, true, false, null);
                        }
                        break;

                    case "textarea":
                        FormListView.AddTextArea(fieldTag, fieldTitle, missingField.Answer, isRequired, true, false);
                        break;

                    case "select":
                        {

                            // Each option is paired with whether it equals the saved Answer, so
                            // the saved choice shows as selected; when Values is null the picker
                            // has no options.
                            var pickerValues = new List<KeyValuePair<string, bool>>();
                            if (missingField.Values != null)
                            {
                                foreach (string value in missingField.Values)
                                {
                                    bool isSelected = value == missingField.Answer;
                                    pickerValues.Add(new KeyValuePair<string, bool>(value, isSelected));
                                }
                            }

                            // A field that drives rules re-runs visibility. Any other select
                            // queues a reload only on a real change, tracked in Vettore: picking
                            // "A" first stores it and reloads, picking "A" again does nothing, and
                            // then picking "B" reloads and stores "B".
                            Action<string> onSelectPickerItemChanged = newVal =>
                            {
                                if (CheckCampoifReload(missingField.Id) == true)
                                {
                                    RicaricaCampi();
                                }
                                else
                                {
                                    if (newVal != null)
                                    {
                                        if (Vettore.ContainsKey(missingField.Id))
                                        {
                                            //Vettore contiene il "id del campo" e il "valore"
                                            if (newVal != Vettore[missingField.Id])
                                            {
                                                // The reload is posted to the main thread, where
                                                // list views must be updated.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    FormListView.ReloadListView();
                                                });

                                                Vettore[missingField.Id] = newVal;
                                            }                                            
                                        }
                                        else
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                FormListView.ReloadListView();
                                            });

                                            Vettore.Add(missingField.Id, newVal);
                                        }
                                    }

                                }
                            };



                            FormListView.AddSelectField(fieldTag, fieldTitle, pickerValues, isRequired, onSelectPickerItemChanged, hidedField);
                            break;
                        }

                    case "checkbox":
                    case "multiselect":
                        {
                            // An option is selected when it equals any entry of Answers; for
                            // example, Values [a, b, c] with Answers [c] selects only c.
                            var pickerValues = new List<KeyValuePair<string, bool>>();
                            if (missingField.Values != null)
                            {
                                foreach (string value in missingField.Values)
                                {
                                    bool isSelected = false;
                                    if (missingField.Answers != null)
                                    {
                                        foreach (string answerValue in missingField.Answers)
                                        {
                                            isSelected |= value == answerValue;
                                        }
                                    }
                                    pickerValues.Add(new KeyValuePair<string, bool>(value, isSelected));
                                }
                            }

                            // Multi-select changes matter only for fields that drive rules; unlike
                            // single selects, there is no Vettore tracking here.
                            Action<string> onSelectPickerItemChanged = newVal =>
                            {
                                if (CheckCampoifReload(missingField.Id))
                                {
                                    RicaricaCampi();
                                }
                            };

                            FormListView.AddMultiSelectField(fieldTag, fieldTitle, pickerValues, isRequired, onSelectPickerItemChanged, hidedField);
                            break;
                        }

                    case "range":
                        {

                            // Empty or whitespace bounds are passed as null, so that end of the
                            // range starts blank.
                            string from = null;
                            string to = null;

                            if (!string.IsNullOrWhiteSpace(missingField.AnswerStartingValue))
                            {
                                from = missingField.AnswerStartingValue;
                            }

                            if (!string.IsNullOrWhiteSpace(missingField.AnswerEndingValue))
                            {
                                to = missingField.AnswerEndingValue;
                            }

                            FormListView.AddRangeField(fieldTag, fieldTitle, "Da:", from, "A:", to, isRequired);
                            break;
                        }


                    case "data":
                    case "native-data":
                        {
                            // An empty or unparsable Answer leaves the date unset instead of
                            // stopping the build; parsing follows the device's current culture.
                            DateTime? selectedDate = null;
                            try
                            {
                                selectedDate = DateTime.Parse(missingField.Answer);
                            }
                            catch (Exception) { }

                            FormListView.AddDateField(fieldTag, fieldTitle, selectedDate, isRequired);
                            break;
                        }

                    case "file":
                        {
                            // The picker is queued in fileFields so SendFiles uploads its file
                            // before the answers are saved.
                            var filePicker = new TaggedFilePicker(FieldType.File, true);
                            filePicker.Title = fieldTitle;
                            filePicker.Tag = fieldTag;

                            // A saved answer is shown as an existing file box; otherwise one empty
                            // box is added so a file can be picked.
                            if (!String.IsNullOrWhiteSpace(missingField.Answer))
                            {
                                filePicker.AddNewFileBoxView(missingField.Answer, missingField.Filename, null);
                            }
                            else
                            {
                                filePicker.AddNewFileBoxView(null, null, null);
                            }

                            //cella tabella custom aggiungo una view
                            var field = new LorvaraCustomViewObject { CustomView = filePicker, IsNecessary = isRequired, NecessaryLabel = Strings.Get("FieldRequired") };
                            // Redraws the custom row whenever the picker's content changes.
                            filePicker.ContentChanged += (sender, e) =>
                            {
                                field.UpdateCell();
                            };

                            fileFields.Add(filePicker);

                            FormListView.AddToForm(field);

                            break;
                        }
                    case "multifile":
                        {
                            var filePicker = new TaggedFilePicker(FieldType.MultiFile, true);
                            filePicker.Title = fieldTitle;
                            filePicker.Tag = fieldTag;

                            // Saved files are paired with Filenames by index; an index missing
                            // from Filenames throws, and that file is skipped.
                            if (missingField.Answers != null && missingField.Filenames != null)
                            {
                                for (int i = 0; i < missingField.Answers.Count; i++)
                                {
                                    try
                                    {
                                        filePicker.AddNewFileBoxView(missingField.Answers[i], missingField.Filenames[i], null);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            // One empty box is always appended after the saved files so another
                            // file can be added.
                            filePicker.AddNewFileBoxView(null, null, null);

                            //cella tabella custom aggiungo una view
                            var field = new LorvaraCustomViewObject { CustomView = filePicker, IsNecessary = isRequired, NecessaryLabel = Strings.Get("FieldRequired") };
                            filePicker.ContentChanged += (sender, e) =>
                            {
                                field.UpdateCell();
                            };
                            fileFields.Add(filePicker);

                            FormListView.AddToForm(field);

                            break;
                        }

                    case "privacy":
                        {
                            var privacyView = GetPrivacyView();
                            // This view is shown as a custom row of the form.
                            var field = new LorvaraCustomViewObject { CustomView = privacyView };
                            FormListView.AddToForm(field);
                            break;
                        }
                    case "signature":
                        {
                            // The pad gets a fixed height of 150 and the campo_ tag, and is queued
                            // in fileFields like the file pickers, so SendFiles uploads it too.
                            var drowPad = new DrowPad();
                            drowPad.HeightRequest = 150;
                            drowPad.Title = missingField.Name;
                            drowPad.Value = "Signature";
                            drowPad.Tag = "campo_" + missingField.Id;
                            // The signature pad is queued for upload and added to the form.
                            var field = new LorvaraCustomViewObject { CustomView = drowPad };
                            fileFields.Add(drowPad);
                            FormListView.AddToForm(field);

                            break;
                        }

                }
            }

            // A trailing section holds the confirm and back buttons.
            FormListView.AddSection(null, null);
            var ConfirmDeleteButtonsView = new ConfirmDeleteButtonsView("Indietro", null, false);
            ConfirmDeleteButtonsView.Confirm += delegate {
                // Clearing checkPassed makes SendFiles validate the form again on each new
                // confirm.
                checkPassed = false;
                SendFiles();
            };
            ConfirmDeleteButtonsView.Delete += delegate {
                global::Prometheus.Navigation.ControllerPage.PopBack(true);
            };
            FormListView.AddCustomView(null, ConfirmDeleteButtonsView, false, false);

            FormListView.ReloadListView(false);
		}


        /// <summary>
        /// Returns true only when some rule has campo equal to this id and a non-empty campi list;
        /// a null or empty rule list always gives false.
        /// </summary>
        private bool CheckCampoifReload(string id_campo) {
            if (ValoriCondizionaliCampi == null || ValoriCondizionaliCampi.Count == 0)
                return false;

            foreach (ValoreCondizionaleCampo valore in ValoriCondizionaliCampi) {
                if (valore.campo == id_campo) {
                    if (valore.campi != null && valore.campi.Count > 0) {
                        return true;
                    }
                }
            }
            return false;
        }


        //METODO CHE SERVE A RIFIUTARE/FORZARE la visibilità dei campi prendendo in prendendo seleziona l'utente
        private void RicaricaCampi() 
        {
          
          
            // Collects the ids of every field that a current form value reveals through the rules.
            List<String> listidcampi = new List<string>();

            if (ValoriCondizionaliCampi == null || ValoriCondizionaliCampi.Count == 0)
                return;

            Dictionary<string, string> FormValues = FormListView.GetAllValues();
           
            foreach (var valueUtente in FormValues) {
                if (!string.IsNullOrEmpty(valueUtente.Value)) {
                    foreach (var itemvalori in ValoriCondizionaliCampi) {
                        if (valueUtente.Key == ("campo_" + itemvalori.campo)) {
                            // A value matches a rule when it equals valore, or, for comma-joined
                            // multi-select values, when valore appears followed by "," or preceded
                            // by ", "; for example, "a, b" matches rules for "a" and for "b".
                            if (valueUtente.Value == itemvalori.valore || valueUtente.Value.IndexOf(itemvalori.valore + ",") != -1 || valueUtente.Value.IndexOf(", " + itemvalori.valore) != -1) {
                                if (itemvalori.campi != null && itemvalori.campi.Count > 0) {
                                    foreach (var c in itemvalori.campi) {                                        
                                        listidcampi.Add(c);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            bool reload = false;
          
            // Only fields received with Hide true are toggled: they are shown and enabled when a
            // collected id names them, and hidden and disabled otherwise. Fields forced visible in
            // LoadView are left alone.
            foreach (var missingField in RequiredFields) {                
                if (missingField.Hide != null && missingField.Hide == true){                    
                    bool campoTrovato = false;
                    // A field whose row carries no such tag has no item here and is skipped.
                    var item = FormListView.GetItemByTag("campo_" + missingField.Id);
                    // A field with no row under its tag, such as a type with no row, is skipped.
                    if (item == null)
                        continue;

                    if (listidcampi != null && listidcampi.Count > 0)
                    {
                        foreach (var id_campo in listidcampi)
                        {
                            if (id_campo == missingField.Id)
                            {
                                campoTrovato = true;
                                if (!item.IsVisible)
                                {
                                    item.IsVisible = true;
                                    item.IsEnabled = true;
                                    reload = true;
                                }
                            }
                        }
                    }

                    if (campoTrovato == false && item.IsVisible == true)
                    {
                        item.IsVisible = false;
                        item.IsEnabled = false;
                        reload = true;
                    }
                }
            }                       

            // The list is redrawn only if some row changed visibility.
            if (reload){
                Device.BeginInvokeOnMainThread(() => {
                    FormListView.ReloadListView();
                });
            }
        }


        /// <summary>
        /// Order id returned by the file uploads; it is sent with later uploads and the final save
        /// so they all refer to the same order.
        /// </summary>
        string _idOrder { get; set; }

        bool checkPassed { get; set; }

        /// <summary>
        /// Uploads the queued files one at a time by calling itself again after each success, then
        /// sends the answers. checkPassed, cleared on each confirm, stops the form being validated
        /// again on the calls that follow, as uploading empties the file pickers.
        /// </summary>
        void SendFiles()
		{
			// The first pass must validate the form; later recursive passes skip the check because
			// checkPassed is already true.
			if ( checkPassed || FormListView.CheckFields() )
			{
                checkPassed = true;
				IsLoading = true;
                if (fileFields != null && fileFields.Count > 0) {
					var tempHttpHelper = new HttpHelper();
					// Each pass works on the first entry of fileFields.
					var tempFilePicker = (ITaggedFileField)fileFields.First();

					var tempFileToSend = tempFilePicker.getFirstFile();

					// When the first widget yields no file, it is dropped from the queue and the
					// next one is tried; once the queue is empty, SendFields runs.
					if ( tempFileToSend.Value != null ) {
						var tempPostParams = new Dictionary<string, string>();
						tempPostParams["action"] = "save_file";

						// The widget's campo_ tag tells the server which field the file belongs
						// to.
						tempPostParams["id_campo"] = tempFilePicker.Tag;
						if ( FromCartPage != null ) {
							tempPostParams["portata"] = FromCartPage.CurrentOrder.portata;
						}
						if ( !string.IsNullOrWhiteSpace(_idOrder) ) {
							tempPostParams["id_order"] = _idOrder;
						}

						tempHttpHelper.MultipartPost<UserSendFieldsHttpResponse>("api_carrello_v3.php", tempPostParams, tempFileToSend, null);
						tempHttpHelper.OnResult += async (sender, e) => {
							var tempArgs = e as HttpHelperEventArgs<UserSendFieldsHttpResponse>;
							var response = tempArgs.response;

							// On success the next file is handled by calling SendFiles again. Any
							// failure stops the chain and shows the server's message, or a generic
							// error when the message is empty.
							if ( response.Success == 1 ) {
								if ( !string.IsNullOrWhiteSpace(response.id_order) ) {
									this._idOrder = response.id_order;
								}

								SendFiles();
							} else if ( response.ErrorMessage == "" ) {
								IsLoading = false;
								await Prometheus.DisplayUnknownError();
							} else {
								IsLoading = false;
								await Prometheus.DisplayError(response.ErrorMessage);
							}
						};
						// A transport failure also stops the chain, with a generic error.
						tempHttpHelper.OnError += async (sender, e) => {
							IsLoading = false;
							await Prometheus.DisplayUnknownError(e);
						};
					} else {
						fileFields.Remove(tempFilePicker);

						SendFiles();
					}
				} else {
					SendFields();
				}
			}
			else
			{
                Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), $"{Valsaria.Resources.Strings.Get("RequiredFieldsError")}.", Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Generic);
			}
		}

		void SendFields()
		{
			// Form values are keyed by row tag, such as campo_12; PostParams entries are then
			// copied over them, so a matching key replaces the form value.
			var allValues = FormListView.GetAllValues();

            if ( PostParams != null ) {
				foreach ( var key in PostParams.Keys ) {
					allValues[key] = PostParams[key];
				}
			}

			if ( GetParams == null ) {
				GetParams = new Dictionary<string, string>();
			}

			// action is always set to save_fields, replacing any value the caller put there.
			GetParams["action"] = "save_fields";
			if ( FromCartPage != null ) {
				GetParams["portata"] = FromCartPage.CurrentOrder.portata;
			}
			if ( !string.IsNullOrWhiteSpace(_idOrder) ) {
				GetParams["id_order"] = _idOrder;
			}
			SendRequest(GetParams, allValues);
		}

		void SendRequest(Dictionary<string, string> getParams, Dictionary<string, string> postParams)
		{
			IsLoading = true;
			var tempHttpHelper = new HttpHelper();
			tempHttpHelper.Post<UserSendFieldsHttpResponse>("api_carrello_v3.php", getParams, postParams, null);
			tempHttpHelper.OnResult += async (sender, e) => {
				var tempArgs = e as HttpHelperEventArgs<UserSendFieldsHttpResponse>;
				var response = tempArgs.response;
				IsLoading = false;

				if (response.Success == 1) {
					IdOrder = response.id_order;

                    // With a cart page, the order id goes back to it and CompleteOrder runs with
                    // PostOpzioniParams. Otherwise, a modal caller is notified and the modal is
                    // closed. If neither applies, nothing more happens.
                    if (FromCartPage != null) {
                        FromCartPage.IdOrder = IdOrder;
                        FromCartPage.CompleteOrder(PostOpzioniParams);
                    } else if (isModal) {
                        OnModalClosed?.Invoke(sender, e);

                        global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                        global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                    }
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), Valsaria.Utils.AlertKind.Error);
                    // For need_refresh, the page is popped only after the alert is dismissed, and
                    // the cart page is then refreshed.
                    if (response.ErrorCode == "need_refresh") {
						global::Prometheus.Navigation.ControllerPage.PopBack(true);
                        if (FromCartPage != null) {
                            FromCartPage.Refresh();
                        }
					}
                }
			};
			tempHttpHelper.OnError += async (sender, e) => {
				IsLoading = false;
				await Prometheus.DisplayUnknownError(e);
			};
		}

        View GetPrivacyView()
        {
            return new PrivacyView();
        }
    }
}
