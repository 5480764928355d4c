/*
 * Routes a form to its fields page and keeps named drafts of its answers in user preferences.
 * GetThemedPage either returns the description page, or starts GoToForm itself and returns null.
 * GoToForm builds a MissingFieldsPage, wires its save, list and clear events to the draft helpers,
 * and pushes it, behind a login check when the form requires one. Drafts are tracked in a per-form
 * index with consecutive integer keys and in a global list of form ids, and their values are
 * restored into copies of the form's fields. RefreshData reloads the form from the server and
 * reopens it.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Activity;
using Prometheus.Navigation;
using Prometheus.Popups;
using Prometheus.User;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using System.Linq;
using Xamarin.Forms;
using Prometheus.Helpers;

namespace Prometheus {
	/// <summary>
	/// Opens a form: shows the description page when the form has text, otherwise goes straight to
	/// the fields page. Saved drafts are indexed per form id, and each draft's values are stored
	/// under the form id and its name.
	/// </summary>
	public class FormDetail : IThemedPage {
		/// <summary>
		/// The themed description page built by GetThemedPage; RefreshData toggles its IsLoading,
		/// so GetThemedPage must have run first.
		/// </summary>
		public LoadingPage page { get; set; }
		Form _form { get; set; }
		String _pageType { get; set; }
		String _pageIdElemento { get; set; }
		/// <summary>
		/// Remembers the privacy field appended to the current _form.campi list, which GoToForm
		/// looks for before appending another.
		/// </summary>
		MissingField _addedPrivacy { get; set; }
		/// <summary>
		/// Not set by the constructor; whatever the caller assigns before GoToForm runs is sent as
		/// the from_id_form_iscritto query parameter.
		/// </summary>
		public string from_id_form_iscritto { get; set; }
		public FormDetail(Form form, String? pageType = null, String? pageIdElemento = null) {
			_form = form;
			_pageType = pageType;
			_pageIdElemento = pageIdElemento;
		}

		public Page GetThemedPage(params object[] args) {
			var currentTheme = Core.Configs.CurrentTheme;
			// Send on the description page opens the fields page as a new form.
			page = new global::Prometheus.FirstTheme.Activity.FormDetail(_form, _pageType, _pageIdElemento);
			((global::Prometheus.FirstTheme.Activity.FormDetail)page).SendButtonClicked += (sender, e) => { GoToForm(); };
			// With no description text the fields page is pushed directly; GoToForm is async void,
			// so it runs up to its first await and the caller gets null instead of a page to show.
			if (String.IsNullOrWhiteSpace(_form.testo)) {
				GoToForm();
				return null;
			}
			else {
				return page;
			}
		}

		/// <summary>
		/// An empty loadform opens a new form; otherwise it is the draft name whose saved values
		/// are loaded into the fields.
		/// </summary>
		async void GoToForm(string loadform = "") {
			MissingField fieldPrivacy = new MissingField() {
				Type = "privacy",
				IsRequired = "1",

			};
			MissingFieldsPage genericPage = new MissingFieldsPage();
			genericPage.queryParams["id_form"] = _form.id;
			genericPage.queryParams["id_form_iscritto"] = _form.id_form_iscritto;
			genericPage.queryParams["from_id_form_iscritto"] = from_id_form_iscritto;
			genericPage.queryParams["page_type"] = _pageType;
			genericPage.queryParams["page_id_elemento"] = _pageIdElemento;
			genericPage.HowManyPop = 2;
			genericPage.alertTitle = "Grazie";
			genericPage.alertText = "La tua richiesta è stata inviata";
			genericPage.showAlert = true;
			genericPage.Title = _form.titolo;
			genericPage.DimensionamentoImpianto = _form.dimensionamento_impianto;

			// The handler captures loadform, so once the first save names the draft, later saves
			// and the clear handler in this same call use that name.
			genericPage.SaveCurrentFieldsState += async (se, evv) => {
				// First save of a new form: the name typed by the user gets its own index entry,
				// and a cancelled prompt or a blank name saves nothing.
				if(string.IsNullOrEmpty(loadform)) {
					var result = await ((Prometheus)Application.Current).DislayInputTextAlert2("Salva con nome","Specifica un nome per richiamare successivamente la form","Inserisci un nome");
					if (result.Ok && !string.IsNullOrWhiteSpace(result.Text)) {
						HandleSaveCurrentFieldsState(result.Text.Trim(),true,genericPage.GetFieldsDictionary());
						await Prometheus.DisplayAlert("Dati Salvati", "I dati sono stati salvati correttamente", "Chiudi",
							AlertKind.Success);
						loadform = result.Text.Trim();
					}
				}
				else {
					// The draft is already named, so its values are overwritten under the same
					// name without adding it to the index again.
					HandleSaveCurrentFieldsState(loadform,false,genericPage.GetFieldsDictionary());
					await Prometheus.DisplayAlert("Dati Salvati", "I dati sono stati salvati correttamente", "Chiudi",
							AlertKind.Success);
				}
				
			};

			// The save button appears only for more than 15 fields, e.g. 16 shows it and 15 does
			// not; on a first opening the count is taken before the privacy field is appended, and
			// on later openings of the same list it includes it.
			if(_form.campi.Count > 15) {
				genericPage.showSave = true;
			}
			
			//store privacy data
			if (string.IsNullOrEmpty(loadform) && (_addedPrivacy == null || !_form.campi.Contains(_addedPrivacy))) {
				// Added only for a new form. A reopened draft keeps the list it already has, and
				// skipping the add there avoids a second privacy field. Because the list belongs
				// to _form, it is added only once to each list.
				_form.campi.Add(fieldPrivacy);
				_addedPrivacy = fieldPrivacy;
                            
			}

			Page missingFieldsPage = null;

			if (!String.IsNullOrEmpty(loadform)) {
				// A named draft is shown through SetSavedForm's copy of the fields, leaving
				// _form.campi without its values.
				missingFieldsPage = genericPage.GetThemedPage(SetSavedForm(loadform, _form.campi), _form.valori_condizionali_campi);
			} else {
				missingFieldsPage = genericPage.GetThemedPage(_form.campi, _form.valori_condizionali_campi);
			}
			
			// Lists this form's drafts from the index stored under the form id, a dictionary of
			// consecutive integer keys to draft names.
			genericPage.ListCurrentFieldsState += (se, evv) => {
				
				String key = _form.id;
				var elenco_form = UserPreferences.JsonGet<Dictionary<int, string>>(key);
				if(elenco_form != null && elenco_form.Count > 0) {

					IPopup popUpToRegister = new FormsPopup(elenco_form).GetThemedPopup();
					popUpToRegister.isBlocking = false;
					// The fields page holds popups back, and this one the user asked for.
					popUpToRegister.SkipPopUpShowingRestrictions = true;
					((IPopupHelper)Application.Current).RegisterPopup(popUpToRegister);
					// The popup's UUID picks the action: a "form-" prefix reopens that draft in a
					// fresh fields page, and any other non-empty value is taken as an index key to
					// delete.
					popUpToRegister.OnDismiss += (s, a) => {
						//Scelgo una lista
						if (!String.IsNullOrWhiteSpace(popUpToRegister.UUID)) {
							//Ho aperto una form da riempire successivamente
							if (popUpToRegister.UUID.Contains("form-")) {
								ControllerPage.PopBack();
								// Replace removes every "form-" in the UUID, leaving the draft
								// name.
								GoToForm(popUpToRegister.UUID.Replace("form-", ""));

							} else {
								// Rebuilds the index without the chosen key and renumbers from
								// zero, e.g. {0:a, 1:b, 2:c} with UUID "1" becomes {0:a, 1:c} and
								// b's values are emptied; consecutive keys let
								// HandleSaveCurrentFieldsState use Count as the next key.
								Dictionary<int, string> aggiornata = new Dictionary<int, string>();
								int j = 0;
								foreach (var item in elenco_form) {
									if (item.Key.ToString() != popUpToRegister.UUID) {

										if (aggiornata != null) {
											aggiornata.Add(j, item.Value);
										} else {
											aggiornata = new Dictionary<int, string>();
											aggiornata.Add(0, item.Value);
										}
										j++;

									}
									else {
										HandleClearCurrentForm(item.Value);
									}
								}
								UserPreferences.JsonSave(_form.id,aggiornata);
							}
						}

					};

				}
				else {
					Prometheus.DisplayAlert("Nessun record", "Non ci sono elementi salvati", "Chiudi",
							AlertKind.Success);
				}
				
				
			};

			// Acts only when a draft name is known, either passed in or set by a save in this
			// call; it empties the draft's values and drops its name from the index.
			genericPage.ClearCurrentFieldsState += (t, e) => {
				
				if (!String.IsNullOrEmpty(loadform)) {
						HandleClearCurrentForm(loadform,true);
				}
				
				

			};
			
			// Forms with login_requested "0", or a logged-in user, are pushed at once; otherwise
			// the push goes to GenericHelpers.CheckLogin as a callback, together with one that
			// pops the current page.
			if (_form.login_requested == "0" ||
			    Core.Configs.IsUserLogged) {
				await ControllerPage.PushNewPage(missingFieldsPage);
			}
			else {
				GenericHelpers.CheckLogin(async () => {
					await ControllerPage.PushNewPage(missingFieldsPage);
				}, true, () => { ControllerPage.PopBack(); });
			}
		}

		/// <summary>
		/// Fetches the form again by id and reopens it as a new form on success; a missing,
		/// unsuccessful or empty response shows the generic error.
		/// </summary>
		void RefreshData() {
			try {
				page.IsLoading = true;
				HttpHelper httpHelper = new HttpHelper();
				Dictionary<String, String> Params = new Dictionary<string, string>();
				Params["action"] = "get";
				Params["id_form"] = _form.id;
				httpHelper.Get<FormsHttpResponse>("api_attivita_forms.php", Params, null, true);
				httpHelper.OnResult += (sender, e) => {
					page.IsLoading = false;
					FormsHttpResponse result = ((HttpHelperEventArgs<FormsHttpResponse>) e).response;
					if (result != null && result.Success == 1 && result.Forms != null && result.Forms.Count > 0) {
						// Replacing _form gives GoToForm a list without _addedPrivacy, so a
						// privacy field is appended to it as well.
						_form = result.Forms[0];
						GoToForm();
					} else {
						Prometheus.DisplayUnknownError();
					}
				};

			}
			catch (Exception e) {
				// Only exceptions thrown while starting the request land here; results reported
				// through OnResult go through the branches above.
				page.IsLoading = false;
				Prometheus.DisplayUnknownError(e);
			}
		}

		/// <summary>
		/// Restores values from the "form_fields_saved_" key into the given fields in place,
		/// matching each field to the entry "campo_" plus its Id; file, multifile and signature
		/// fields take no saved value.
		/// </summary>
		private List<MissingField> SetSavedValues(List<MissingField> fields) {
			
			string key = "form_fields_saved_" + _form.id;
			var saved_fields_res = UserPreferences.JsonGet<Dictionary<String, string>>(key);
			if (fields != null && fields.Count > 0 && saved_fields_res != null) {
				foreach (var field in fields) {
					if (saved_fields_res.ContainsKey(string.Format("campo_{0}", field.Id))) {
						var answer = saved_fields_res[string.Format("campo_{0}", field.Id)];
						if (answer != null) {
							if (field.Type == "multiselect") {
								// Multiselect answers are stored joined by ", ", e.g. "a, b" gives
								// the answers a and b.
								string[] splitted_answer = answer.Split(", ");
								field.Answers = new List<string>(splitted_answer);
							} else if (field.Type == "range") {
								// A range is stored as start-end, e.g. "10-20" sets 10 and 20;
								// with no dash the field is left unchanged, and any text past a
								// second dash is dropped.
								string[] range = answer.Split("-");
								if (range.Length > 1) {
									field.AnswerStartingValue = range[0];
									field.AnswerEndingValue = range[1];
								}
							} else {
								if (field.Type != "file" &&
								    field.Type != "multifile" &&
								    field.Type != "signature" &&
								    field.Type != "signature") {
									field.Answer = answer;
								}
							}
						}
					}

				}
			}
			
			return fields;
		}

		/// <summary>
		/// The preference key of a draft's values: the form id and the draft name.
		/// </summary>
		string ChiaveBozza(string nome) => "form_bozza_" + _form.id + "_" + nome;

		/// <summary>
		/// Parses values the same way as SetSavedValues, but reads the draft stored under
		/// ChiaveBozza(nome) and returns the filled copy.
		/// </summary>
		private List<MissingField> SetSavedForm(string nome, List<MissingField> fields) {

			// The draft's values go into copies of the fields, so the form's own fields stay
			// empty for a new form or another draft.
			fields = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MissingField>>(Newtonsoft.Json.JsonConvert.SerializeObject(fields));
			var saved_fields_res = UserPreferences.JsonGet<Dictionary<String, string>>(ChiaveBozza(nome));
			if (fields != null && fields.Count > 0 && saved_fields_res != null) {
				foreach (var field in fields) {
					if (saved_fields_res.ContainsKey(string.Format("campo_{0}", field.Id))) {
						var answer = saved_fields_res[string.Format("campo_{0}", field.Id)];
						if (answer != null) {
							if (field.Type == "multiselect") {
								string[] splitted_answer = answer.Split(", ");
								field.Answers = new List<string>(splitted_answer);
							} else if (field.Type == "range") {
								string[] range = answer.Split("-");
								if (range.Length > 1) {
									field.AnswerStartingValue = range[0];
									field.AnswerEndingValue = range[1];
								}
							} else {
								if (field.Type != "file" &&
								    field.Type != "multifile" &&
								    field.Type != "signature" &&
								    field.Type != "signature") {
									field.Answer = answer;
								}
							}
						}
					}

				}
			}

			return fields;
		}

		/// <summary>
		/// Records a saved draft: the form id goes into the global "form_elenco" list, the name
		/// goes into this form's index only when nuovo is true, and dic is stored under the draft
		/// key.
		/// </summary>
		void HandleSaveCurrentFieldsState (string nome, bool nuovo ,Dictionary<String, string> dic) {
			//Salvo in currentforms l'id della form
			
			var storedCoreKey = "form_elenco";
			var stored_core = UserPreferences.JsonGet<Dictionary<int, string>>(storedCoreKey);
			if(stored_core == null) {
				stored_core = new Dictionary<int, string>() {
					{ 0, _form.id }
				};
				UserPreferences.JsonSave(storedCoreKey, stored_core);
			}
			else {
				// The next key is the current Count, so appending to entries 0..2 uses key 3.
				var storedCoreCount = stored_core.Count;

				stored_core.Add(storedCoreCount, _form.id);
				UserPreferences.JsonSave(storedCoreKey, stored_core);
			}

			//Salvo il record del nome dentro di currentform id
			String key = _form.id;
			var stored = UserPreferences.JsonGet<Dictionary<int, string>>(key);
			// Overwrites of an already named draft pass nuovo false, so the name is listed once.
			if (nuovo) {
				
				if (stored == null) {
					stored = new Dictionary<int, string>() {
						{ 0, nome }
					};
					UserPreferences.JsonSave(_form.id, stored);
				} else {
					var storedCount = stored.Count;

					stored.Add(storedCount, nome);
					UserPreferences.JsonSave(_form.id, stored);
				}
			}

			// Field values are stored under the form id and the draft name, so two forms may use
			// the same draft name.
			UserPreferences.JsonSave(ChiaveBozza(nome), dic);
		}

		/// <summary>
		/// Empties the values under the "form_fields_saved_" key by storing an empty dictionary.
		/// </summary>
		void HandleClearCurrentFieldsState () {
			Dictionary<String, String> Params = new Dictionary<string, string>();
			string key = "form_fields_saved_" + _form.id;
			UserPreferences.JsonSave(key, Params);
		}
		
		/// <summary>
		/// Empties a draft's values; with cleanAll it also removes every index entry with that name
		/// and renumbers the rest from zero, e.g. {0:a, 1:b, 2:c} minus b gives {0:a, 1:c}.
		/// </summary>
		void HandleClearCurrentForm (string nome, bool cleanAll = false) {
			Dictionary<String, String> Params = new Dictionary<string, string>();
			
			UserPreferences.JsonSave(ChiaveBozza(nome), Params);
			if (cleanAll) {
				String key = _form.id;
				var stored = UserPreferences.JsonGet<Dictionary<int, string>>(key);
				
				Dictionary<int, string> aggiornata = new Dictionary<int, string>();
				int j = 0;
				foreach (var item in stored) {
					if (item.Value != nome) {


						if (aggiornata != null) {
							aggiornata.Add(j, item.Value);
						} else {
							aggiornata = new Dictionary<int, string>();
							aggiornata.Add(0, item.Value);
						}
						j++;

					}
				}
				UserPreferences.JsonSave(_form.id,aggiornata);
				
			}
		}
	}
}
