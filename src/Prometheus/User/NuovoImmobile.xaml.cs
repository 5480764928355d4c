/*
 * Page for entering or editing a property through a form the server describes. On first appearance
 * it requests get_immobile, stores the option list and the disabled flag, and builds one text or
 * select row per option. The province, comune and CAP selects form a cascade. Choosing a new
 * province clears comune and CAP, and choosing a new comune clears CAP. RefreshDestinazione then
 * posts the current values and rebuilds the form from the options the server returns. Submit
 * checks the required fields, posts save, and then opens another new entry or leaves the page,
 * depending on the user's choice and isModal.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme;
using Prometheus.Navigation;
using Prometheus.UtilityPages;
using Lorvara;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.User
{
	public partial class NuovoImmobile : LoadingPage, IRefreshablePage
	{
		/// <summary>
		/// Set on the first DidAppear, so only the first appearance triggers a load.
		/// </summary>
		bool _loaded = false;
		
		public string IdImmobile { get; set; }

		public string ValoriOpzioni { get; set; }
		
		public List<Opzioni> OpzioniDestinazione { get; set; }
		public bool Disabled { get; set; }
		
		/// <summary>
		/// Positions of the province, comune and CAP options in the server's list, recorded while
		/// the rows are built.
		/// </summary>
		int indice_province;
		int indice_comuni;
		int indice_cap;

		/// <summary>
		/// A null id is sent unchanged as id_immobile in both the get_immobile and save requests.
		/// </summary>
		public NuovoImmobile(string id_immobile = null)
		{
			InitializeComponent();
			
			IdImmobile = id_immobile;
			
			DidAppear += (sender, e) =>
			{
				if (!_loaded)
				{
					_loaded = true;
					Refresh();
				}
			};
			
			SubmitButton.Text = "SALVA";
		}

		public void Refresh()
		{
			Refresh(true);
		}

		public void Refresh(bool ShowLoader)
		{
			// The submit button stays hidden until the callback has built the form, so no save can
			// start before the rows exist.
			SubmitButton.IsVisible = false;

			// Runs only on a successful response; it stores the options and builds the rows before
			// showing the button again.
			Action<ImmobileHttpResponse> callback = (ImmobileHttpResponse response) =>
			{
				OpzioniDestinazione = response.opzioni_destinazione;
				Disabled = response.disabled;
				
				LoadView();
				SubmitButton.IsVisible = true;
			};
			
			SubmitButton.IsVisible = false;
			LoadRequest(callback, ShowLoader);
		}

		private void LoadRequest(Action<ImmobileHttpResponse> completionCallBack = null, bool showLoader = true)
		{
			IsLoading = showLoader;
			
			var parameters = new Dictionary<string, string>();
			parameters["action"] = "get_immobile";
			
			parameters["id_immobile"] = IdImmobile;

			var http = new HttpHelper();
			http.Get<ImmobileHttpResponse>("api_immobile.php", parameters, null, true);

			http.OnResult += async (object sender, EventArgs e) =>
			{
				var response = ((HttpHelperEventArgs<ImmobileHttpResponse>)e).response;

				if (response.Success == 1)
				{
					if (completionCallBack != null)
					{
						completionCallBack(response);
					}

					// IsLoading is cleared after the callback; a server error clears it before
					// the alert.
					IsLoading = false;
				}
				else
				{
					IsLoading = false;
					await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
				}
			};

			http.OnError += async (object sender, Exception e) =>
			{
				IsLoading = false;
				await Prometheus.DisplayUnknownError(e);
			};
		}
		
		/// <summary>
		/// TextfieldValues maps each row tag ("opzione_" + option id) to its text and is kept
		/// across rebuilds, so typed values survive a refresh. AmmissibilefieldValues maps a choice
		/// label plus option id to whether that choice is allowed.
		/// </summary>
		public Dictionary<string,string> TextfieldValues = new Dictionary<string,string>();
		public Dictionary<string,bool> AmmissibilefieldValues = new Dictionary<string,bool>();
		
		private void LoadView()
		{
			AddDestinazioneFields(true);
		}

		/// <summary>
		/// Last label selected per tag, replayed into the select handler after each rebuild; the
		/// second map only ever receives 0 for tags it lacks; the third maps label plus field id to
		/// the choice id.
		/// </summary>
		public Dictionary<string, string> CampiLastValSelectedIdsAssociation { get; set; } = new Dictionary<string, string>();
		public Dictionary<string, double> CampiLastValIdsAssociation { get; set; } = new Dictionary<string, double>();
		public Dictionary<string, string> CampiOriginalValuesAssociation { get; set; } = new Dictionary<string, string>();

		/// <summary>
		/// Keys are the choice label joined to the field id; for example, label "Roma" in field
		/// id_provincia gives "Romaid_provincia", whose value is that choice's id.
		/// </summary>
		private Dictionary<String, String> ValuesOrderIdsDestAssociation = new Dictionary<String, String>();
		/// <summary>
		/// Current and previous cascade ids; the _prec copies let the select handler tell a real
		/// change from a repeated selection.
		/// </summary>
		public string id_provincia { get; set; }
		public string id_comune { get; set; }
		public string id_cap { get; set; }
		public string id_provincia_prec { get; set; }
		public string id_comune_prec { get; set; }
		public string id_cap_prec { get; set; }
		public string attivo { get; set; }
		public string id_link_1 { get; set; }
		public string id_link_2 { get; set; }

		/// <summary>
		/// With show false, the list is hidden and emptied. With show true, it is emptied and every
		/// row is rebuilt from OpzioniDestinazione. RefreshDestinazione calls both in turn.
		/// </summary>
		private void AddDestinazioneFields(bool show)
		{
			if (!show)
			{
				ListView.IsVisible = false;
				ListView.ClearAll();
				return;
			}
			
			ListView.IsVisible = true;
			ListView.DefaultNecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired");
			ListView.ClearAll();
			string sectionTitleProvider = "Inserisci Immobile";
			ListView.AddSection(sectionTitleProvider);
					
			var i = 0;
			var count_fields = 0;
			
			
			foreach (var missingField in OpzioniDestinazione)
			{
				bool skipRefreshDest = false;
				
				string tag = "opzione_" + missingField.id;
				
				var required = missingField.obbligatorio == "1";

				var displayText = missingField.opzione;

				// Cascade fields set both the current and the previous id from the server's
				// valore_id, so a fresh build starts with no pending change.
				if (missingField.id == "id_provincia")
				{
					indice_province = i;
					id_provincia = missingField.valore_id;
					id_provincia_prec = missingField.valore_id;
				}
				if (missingField.id == "id_comune")
				{
					indice_comuni = i;
					id_comune = missingField.valore_id;
					id_comune_prec = missingField.valore_id;
				}
				if (missingField.id == "id_cap")
				{
					indice_cap = i;
					id_cap = missingField.valore_id;
					id_cap_prec = missingField.valore_id;
				}
				if (missingField.id == "attivo")
				{
					// The coverage warning section is added only when the server flagged the zone
					// as disabled.
					if (Disabled)
					{
						ListView.AddSection("Attenzione. Zona non ancora coperta da servizio co-host");
					}
					attivo = missingField.valore_id;
				}
				
				if (missingField.id == "link_sito_1")
				{
					ListView.AddSection("Specifica almeno un link di Booking o di Airbnb");
				}
				

				if (missingField.id == "link_1")
				{
					id_link_1 = missingField.valore_id;
				}
				if (missingField.id == "link_2")
				{
					id_link_2 = missingField.valore_id;
				}
				
				string _textfieldValue = "";
				
				if (TextfieldValues == null) TextfieldValues = new Dictionary<string, string>();
				
				// A stored value is kept unless it is missing or blank, but attivo always takes
				// the server's value, so a refresh can override it.
				if (!TextfieldValues.ContainsKey(tag) || string.IsNullOrWhiteSpace(TextfieldValues[tag]) || missingField.id == "attivo")
				{
					TextfieldValues[tag] = missingField.valore;
				}
				
				_textfieldValue = TextfieldValues[tag];
				switch (missingField.selezione)
				{
					case "text":
						ListView.AddTextRow(tag, displayText, _textfieldValue, required);
						
						count_fields = count_fields + 1;
						
						break;
					case "select":
						
						var optionsVals = new List<KeyValuePair<string, bool>>();
						
						// The flag is true while the row is added, so a call to f during
						// AddSelectField only resets the flag and does nothing else.
						skipRefreshDest = true;
						
						if(missingField.valori != null) {
							foreach (var x in missingField.valori)
							{
								string textValue = x.valore;

								// When ValoriOpzioni is blank, each choice resets this tag's
								// remembered selection to an empty string.
								if(string.IsNullOrWhiteSpace(ValoriOpzioni))
								{
									CampiLastValSelectedIdsAssociation[tag] = "";
								}
								ValuesOrderIdsDestAssociation[textValue + missingField.id] = x.id;
								
								CampiOriginalValuesAssociation[textValue + missingField.id] = x.id;
								AmmissibilefieldValues[textValue + missingField.id] = x.ammissibile;

								// Comune choices are listed only if their id_root matches the
								// current province, and CAP choices only if it matches the current
								// comune. With id_provincia null, only comune choices whose
								// id_root is also null pass.
								if (!(missingField.id == "id_comune" && id_provincia != x.id_root) && !(missingField.id == "id_cap" && id_comune != x.id_root)) {
									// The choice whose label equals the stored text is marked as
									// selected.
									bool selected = textValue == _textfieldValue;
									optionsVals.Add(new KeyValuePair<string, bool>(textValue, selected));
								}
							}
						}
						
						// Receives the selected label, looks up its id and, when the province or
						// comune changes, clears the lower levels and requests a rebuild. Any
						// exception, such as a label missing from the lookup maps, is caught and
						// ignored.
						var f = new Action<string>((newVal) => {
							if (skipRefreshDest == false) {
								try {
									CampiLastValSelectedIdsAssociation[tag] = newVal;
									
									if(!CampiLastValIdsAssociation.ContainsKey(tag)) CampiLastValIdsAssociation[tag] = 0;
									
									// A choice marked not ammissibile shows a warning that is not
									// awaited, and the choice is still applied.
									if(!AmmissibilefieldValues[newVal + missingField.id]) {
										Prometheus.DisplayAlert("Attenzione", "zona non ancora coperta da servizio co-host", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
									}

									
									var sub_val = ValuesOrderIdsDestAssociation[newVal + missingField.id];

									if (missingField.id == "id_provincia") {
										id_provincia = sub_val;
										// The _prec value is updated only after
										// RefreshDestinazione has built its request, so that
										// request carries the new province with comune and CAP
										// cleared.
										if (id_provincia != id_provincia_prec) {
											id_comune = null;
											id_comune_prec = null;
											id_cap = null;
											id_cap_prec = null;
											RefreshDestinazione();
											id_provincia_prec = id_provincia;
										}
									} else if (missingField.id == "id_comune") {
										id_comune = sub_val;
										if (id_comune != id_comune_prec) {
											id_cap = null;
											id_cap_prec = null;
											RefreshDestinazione();
											id_comune_prec = id_comune;
										}
									} else if (missingField.id == "id_cap") {
										// CAP is the last level of the cascade, so changing it
										// triggers no refresh.
										id_cap = sub_val;
									} else if (missingField.id == "attivo") {
										attivo = sub_val;
									}
									
								} catch(Exception e) {}
							}
							
							// Runs on every call, including skipped ones, so only the first call
							// after the row is added is ignored.
							skipRefreshDest = false;
						});
						
						
						ListView.AddSelectField(tag, displayText, optionsVals, required, f);

						var currentItem = ListView.GetItemByTag(tag);
						
						// Replays the remembered selection with skipping off, so the cascade ids
						// and attivo are derived again after a rebuild. If the replayed label maps
						// to the id already in place (for example, province P with
						// id_provincia_prec also P), no further refresh starts.
						if (CampiLastValSelectedIdsAssociation.ContainsKey(tag))
						{
							skipRefreshDest = false;
							f(CampiLastValSelectedIdsAssociation[tag]);
						}

						// When the server reports the zone as disabled, the attivo select is shown
						// but cannot be changed.
						if (missingField.id == "attivo" && Disabled)
						{
							currentItem.IsEnabled = false;
						}

						break;
				}
				i = i + 1;
			}
			
			// Cleared after each build, so later builds apply the reset in the select loop unless
			// the property is set again.
			ValoriOpzioni = null;
			
			ListView.ReloadListView(false);
		}

		/// <summary>
		/// Reads all field values from the list and posts them with the cascade ids as action
		/// refresh. On success it rebuilds the form from the returned options. Every opzione_ key
		/// read below must be present in GetAllValues' result, or the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		public void RefreshDestinazione() {

			TextfieldValues = ListView.GetAllValues();
			
			var parameters = new Dictionary<string, string>();
			parameters["action"] = "refresh";
			parameters["indirizzo"] = TextfieldValues["opzione_indirizzo"];
			parameters["id_provincia"] = id_provincia;
			parameters["id_comune"] = id_comune;
			parameters["id_cap"] = id_cap;
			parameters["attivo"] = attivo;
			parameters["id_link_1"] = id_link_1;
			parameters["id_link_2"] = id_link_2;
			parameters["n_camere"] = TextfieldValues["opzione_n_camere"];
			parameters["n_bagni"] = TextfieldValues["opzione_n_bagni"];
			parameters["link_sito_1"] = TextfieldValues["opzione_link_sito_1"];
			parameters["link_1"] = TextfieldValues["opzione_link_1"];
			parameters["link_sito_2"] = TextfieldValues["opzione_link_sito_2"];
			parameters["link_2"] = TextfieldValues["opzione_link_2"];

			var http = new HttpHelper();
			http.Post<ImmobileHttpResponse>("api_immobile.php", parameters);

			http.OnResult += async (object sender, EventArgs e) =>
			{
				var response = ((HttpHelperEventArgs<ImmobileHttpResponse>)e).response;

				if (response.Success == 1)
				{
					OpzioniDestinazione = response.opzioni_destinazione;
					Disabled = response.disabled;
					
					// The rebuild changes the list view, so it runs on the UI thread; hiding first
					// empties the old rows before the new ones are added.
					Device.BeginInvokeOnMainThread(() =>
					{
						AddDestinazioneFields(false);
						AddDestinazioneFields(true);
					});
				}
				else
				{
					await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
				}
			};
			
			http.OnError += async (object sender, Exception e) =>
			{
				IsLoading = false;
				await Prometheus.DisplayUnknownError(e);
			};

		}

		/// <summary>
		/// Saves only when CheckFields passes, and otherwise warns about the required fields. It
		/// sends the same keys as the refresh request, plus id_immobile.
		/// </summary>
		void ConfirmImmobile(object sender, EventArgs e)
		{
			if(ListView.CheckFields()) {
				
				TextfieldValues = ListView.GetAllValues();
				
				var parameters = new Dictionary<string, string>();
				parameters["action"] = "save";
				parameters["indirizzo"] = TextfieldValues["opzione_indirizzo"];
				parameters["id_provincia"] = id_provincia;
				parameters["id_comune"] = id_comune;
				parameters["id_cap"] = id_cap;
				parameters["attivo"] = attivo;
				parameters["id_link_1"] = id_link_1;
				parameters["id_link_2"] = id_link_2;
				parameters["n_camere"] = TextfieldValues["opzione_n_camere"];
				parameters["n_bagni"] = TextfieldValues["opzione_n_bagni"];
				parameters["link_sito_1"] = TextfieldValues["opzione_link_sito_1"];
				parameters["link_1"] = TextfieldValues["opzione_link_1"];
				parameters["link_sito_2"] = TextfieldValues["opzione_link_sito_2"];
				parameters["link_2"] = TextfieldValues["opzione_link_2"];
				parameters["id_immobile"] = IdImmobile;

				var http = new HttpHelper();
				
				http.Post<GenericHttpResponse>("api_immobile.php", parameters);
				
				http.OnResult += async (object sender1, EventArgs e1) =>
				{
					var response = ((HttpHelperEventArgs<GenericHttpResponse>)e1).response;

					if (response.Success == 1)
					{
						// pushNote is true when the user picks the "Nuovo Immobile" button rather
						// than Close.
						var pushNote = await Prometheus.DisplayAlert("Operazione completata", "Immobile inserito con successo", "Nuovo Immobile", Valsaria.Resources.Strings.Get("Close"), AlertKind.Undefined);
						if(pushNote) {
							// A modal page closes itself and lets the OnNewOne handler open the
							// next entry. Otherwise the page pops back and pushes a fresh
							// NuovoImmobile with no id.
							if(isModal) {
								ControllerPage.ResetCustomControllerPage();
								await ControllerPage.CloseModalPage();
								OnNewOne(null, null);
							} else {
								ControllerPage.PopBack(true);
								var nuovoImmobile = new NuovoImmobile();
								await ControllerPage.PushNewPage(nuovoImmobile);
							}
						} else {
							// On Close, a non-modal page replaces the current page with a homepage
							// block page inside a themed navigation page. A modal page raises
							// OnModalClosed before closing.
							if(!isModal) {
								var item = new DynamicBlockPage(null, "homepage", "0", "", true, false).GetThemedPage();
								Prometheus.CurrentPage = new Valsaria.UI.Pages.NavigationPage(item) {BarBackgroundColor = Configs.MainColors[0], BarTextColor = Configs.TextColors[0]};
							} else {
								OnModalClosed(sender1, e1);
								ControllerPage.ResetCustomControllerPage();
								await ControllerPage.CloseModalPage();
							}
						}
					}
					else
					{
						await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, Valsaria.Resources.Strings.Get("Close"), AlertKind.Error);
					}
				};
				
				http.OnError += async (object sender1, Exception e1) =>
				{
					IsLoading = false;
					await Prometheus.DisplayUnknownError(e1);
				};
				
			} else {
				Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"), Valsaria.Resources.Strings.Get("RequiredFieldsError") + ".", Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
			}
		}

		/// <summary>
		/// These are read only after a successful save, where they decide how the page is left.
		/// </summary>
		public bool isModal { get; set; }
		public EventHandler OnModalClosed { get; set; }
		public EventHandler OnNewOne { get; set; }
	}
}
