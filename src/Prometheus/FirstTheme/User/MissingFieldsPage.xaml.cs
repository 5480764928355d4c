/*
 * Builds an input form from a list of MissingField definitions, rendering each one as a tagged row
 * in a single list section, with a footer that holds the cancel and send buttons. The rows are
 * created once, on the first Appearing, when LoadFields calls _addField for each definition. Each
 * row is tagged "campo_" plus the field id, and later lookups, value collection and visibility
 * changes all go through that tag. Value changes in select, multiselect and numeric text rows are
 * checked against the Vettore map and then either reapply conditional visibility through
 * RicaricaCampi or raise total events, which callers answer through the Imposta methods. Callers
 * read the results through FieldsToDictionary, CheckFields and the fileFields pickers.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Valsaria.UI.Forms;
using Prometheus.FirstTheme.User.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Prometheus.Navigation;
using Prometheus.FirstTheme.Resources;
using Prometheus.FirstTheme.Product.Core;
using Valsaria.Utils;
using Image = Prometheus.Core.Entities.Image;

namespace Prometheus.FirstTheme.User
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class MissingFieldsPage : LoadingPage
	{
		/// <summary>
		/// Guards the one-time build in the Appearing handler. LoadFields appends to
		/// Section.DataSource without emptying it, so running it a second time would add every row
		/// again.
		/// </summary>
		private bool _loaded = false;

		/// <summary>
		/// Set only when the read-only total field 30650 is added under the whitelabel checked in
		/// _addField. Until then CalcolaTotale returns at once, so CalcolaTotaleEvent never fires
		/// on a form that lacks that field.
		/// </summary>
		private bool calcola_totale = false;

		/// <summary>
		/// Same gate as calcola_totale, but for field 30947 and CalcolaTotaleImpiantoEvent.
		/// </summary>
		private bool calcola_totale_impianto = false;

		/// <summary>
		/// Same gate for field 30948 and CalcolaTotaleBatteriaEvent.
		/// </summary>
		private bool calcola_totale_batteria = false;
		/// <summary>
		/// Last known value per MissingField.Id, seeded from each field's Answer. Change handlers
		/// compare a new value against it so that reloads and total events fire only on a real
		/// change. A first value for an id is added rather than compared.
		/// </summary>
		private Dictionary<string, string> Vettore = new Dictionary<string, string>();

		/// <summary>
		/// Read only on the first appearance, so it must be set before the page is shown to get the
		/// save and list toolbar items.
		/// </summary>
		public bool showSave = false; 

		/// <summary>
		/// When true, the hardware back button asks for confirmation and closes the modal instead
		/// of doing the default back navigation.
		/// </summary>
		public bool IsModal { get; set; }
		/// <summary>
		/// Set by the choices on fields 29939 and 29930. Together with Margine2 it decides whether
		/// RicaricaCampi may show field 30630.
		/// </summary>
		public bool Margine { get; set; }
		/// <summary>
		/// True only while field 29593 holds "ACQUISTO DIRETTO". LoadFields resets it to false just
		/// before that field is added.
		/// </summary>
		public bool Margine2 { get; set; }
		/// <summary>
		/// Tracks whether field 30629 is "FIRMA CTE". While it is true and Margine2 is false, any
		/// value picked on field 29930 is cleared and an alert is shown.
		/// </summary>
		public bool firmaCTE { get; set; }
		
		/// <summary>
		/// Optional heading text shown as the first row of the section. It is read once, when the
		/// fields are built.
		/// </summary>
		public string Intestazione { get; set; }

		/// <summary>
		/// Field definitions in display order. The two-argument constructor assigns them, and both
		/// LoadFields and RicaricaCampi read them.
		/// </summary>
		private IList<MissingField> MissingFields { get; set; }
		/// <summary>
		/// Visibility rules, each pairing a controlling field id (campo) and a value (valore) with
		/// the ids (campi) to show while that value is chosen. Null or empty turns off every
		/// conditional reload.
		/// </summary>
		private IList<ValoreCondizionaleCampo> ValoriCondizionaliCampi { get; set; }
		
		/// <summary>
		/// Created by the two-argument constructor. IsDismissable and the two button events
		/// dereference these, so a page made with the parameterless constructor alone has no
		/// buttons to use.
		/// </summary>
		public Xamarin.Forms.Button DismissButton { get; set; }
		public Xamarin.Forms.Button SubmitButton { get; set; }

	    /// <summary>
	    /// Section holds every form row and FooterSection holds only the button grid. LoadFields
	    /// hands both to the list view, in that order.
	    /// </summary>
	    public ILorvaraListViewSection Section { get; set; }
	    public ILorvaraListViewSection FooterSection { get; set; }

	    /// <summary>
	    /// Shows or hides the cancel button directly, so DismissButton must already exist.
	    /// </summary>
	    public bool IsDismissable
	    {
	        get { return DismissButton.IsVisible; }
	        set { DismissButton.IsVisible = value; }
	    }
        /// <summary>
        /// Forwards subscriptions straight to the button's Clicked event, so handlers receive the
        /// button itself as the sender.
        /// </summary>
        public event EventHandler SubmitButtonClicked
        {
            add { SubmitButton.Clicked += value; }
            remove { SubmitButton.Clicked -= value; }
        }

        public event EventHandler DismissButtonClicked
        {
	        add { DismissButton.Clicked += value; }
	        remove { DismissButton.Clicked -= value; }
        }

        /// <summary>
        /// Raised with null sender and args by the save toolbar item, which exists only if showSave
        /// was true on the first appearance.
        /// </summary>
        public EventHandler SaveClicked { get; set; }

        /// <summary>
        /// Raised with the field id as the sender after the user confirms redoing a stored
        /// signature, before the new drawing pad replaces the notice row.
        /// </summary>
        public EventHandler CleanSignatureClicked { get; set; }

        public EventHandler ListClicked { get; set; }
        
        /// <summary>
        /// Raised, with null arguments, only by CalcolaTotale. A handler can write the computed
        /// figure back through ImpostaTotale, and the two events below pair with the other Imposta
        /// methods in the same way.
        /// </summary>
        public EventHandler CalcolaTotaleEvent { get; set; }
        
        public EventHandler CalcolaTotaleImpiantoEvent { get; set; }
        
        public EventHandler CalcolaTotaleBatteriaEvent { get; set; }

        /// <summary>
        /// Every file picker and signature pad created for the form, in creation order, including
        /// pads made when a stored signature is redone. Callers collect uploads from this list.
        /// </summary>
        public List<ITaggedField> fileFields { get; set; } = new List<ITaggedField>();
        /// <summary>
        /// Stored signatures keyed by "campo_" plus the field id. It must be assigned before the
        /// page appears if any field has type "signatureSaved", because that case iterates it.
        /// </summary>
        public List<Dictionary<string, FileByteStream>> fileSavedFields { get; set; }
        
        /// <summary>
        /// Turns one definition into rows appended to Section: optional big and small headings,
        /// then one input row chosen by Type, then the shared tag, label, required marker and
        /// hidden state. Unknown types return early, so only their headings, if any, are added. The
        /// change handlers registered here capture missingField and this page's state, so they keep
        /// working after the method returns.
        /// </summary>
        void _addField(MissingField missingField)
        {
			// Assigned in every handled case of the switch before the shared tail configures it.
			// The signatureSaved tap handler later reassigns it to the replacement row.
			ILorvaraListViewItem CustomField = null;

			//AGGIUNTA INTESTAZIONI

            if (!string.IsNullOrWhiteSpace(missingField.IntestazioneBig))
            {
				// Big heading row, tagged "intestazione_big_" plus the id, so that RicaricaCampi
				// can show and hide it together with its field.
				StackLayout stackIntestazioneBig = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(10), Spacing = 15, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand};
				Label labelIntestazioneBig = new Label();
				// Font names differ per platform: iOS takes the family name and Android a file
				// path with a fragment. On any other platform null leaves the default font.
				labelIntestazioneBig.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" :
				Device.RuntimePlatform == Device.Android ?  "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null;
				labelIntestazioneBig.FontSize = 18;
				labelIntestazioneBig.TextColor = Color.FromHex("#303030");
				labelIntestazioneBig.Text = missingField.IntestazioneBig;
				stackIntestazioneBig.Children.Add(labelIntestazioneBig);

				var vintestazionebig = new LorvaraCustomViewObject() {CustomView = stackIntestazioneBig, Tag = "intestazione_big_" + missingField.Id};

			// Headings follow the field's Hide flag, and only an explicit true hides them. Null or
			// false leaves them visible.
			bool? tmp = missingField.Hide;

			if (tmp.HasValue)
				{
					tmp = missingField.Hide;

					if (tmp.Value)
					{
						vintestazionebig.IsVisible = false;
					}
				}

				((IList<ILorvaraListViewItem>)Section.DataSource).Add(vintestazionebig);	
            }

            // Smaller heading, tagged "intestazione_" plus the id, with the same hide rule as the
            // big one.
            if (!string.IsNullOrWhiteSpace(missingField.Intestazione))
            {
				StackLayout stackIntestazione = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(10), Spacing = 15, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand};
				Label labelIntestazione = new Label();
				labelIntestazione.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" :
				Device.RuntimePlatform == Device.Android ?  "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
				labelIntestazione.FontSize = 14;
				labelIntestazione.TextColor = Color.FromHex("#303030");
				labelIntestazione.Text = missingField.Intestazione;
				stackIntestazione.Children.Add(labelIntestazione);

				var vintestazione = new LorvaraCustomViewObject() {CustomView = stackIntestazione, Tag = "intestazione_" + missingField.Id};

			bool? tmp = missingField.Hide;

			if (tmp.HasValue)
				{
					tmp = missingField.Hide;

					if (tmp.Value)
					{
						vintestazione.IsVisible = false;
					}
				}

				((IList<ILorvaraListViewItem>)Section.DataSource).Add(vintestazione);	
            }

            // Seeds the last known value so that the first user change can be compared against the
            // loaded answer.
            if(missingField.Answer!=null){
				Vettore.Add(missingField.Id, missingField.Answer);
			}

            switch (missingField.Type)
            {
                case "text":
					// An "indirizzo" logic type gets a custom address view bound to its row
					// object. Every other text field becomes a plain text row.
					if (!string.IsNullOrWhiteSpace(missingField.LogicFieldType) && missingField.LogicFieldType == "indirizzo")
					{
						// The saved answer is stored on the row object itself, and the address
						// view is built around that object.
						var field1 = new LorvaraCustomViewObject
						{
							Value = missingField.Answer
						};
						field1.CustomView = new LorvaraIndirizzoView(field1);
						CustomField = field1;
					}
					else
					{
						// IsPassword holds an integer string: "1" or any other non-zero integer
						// gives a password field and "0" a normal one. A missing or non-numeric
						// value falls through the catch to false.
						var field1 = new LorvaraTextObject();
		                try
						{
							((ILorvaraTextFieldItem)field1).IsPassword = Convert.ToBoolean(int.Parse(missingField.IsPassword));
						}
						catch
						{
							((ILorvaraTextFieldItem)field1).IsPassword = false;
						}
		                if (!string.IsNullOrWhiteSpace(missingField.Answer))
		                {
		                    field1.Value = missingField.Answer;
		                }
					    
					    // Only "numerico" fields get range validation and total handling. Other
					    // text rows just hold their value.
					    if(!string.IsNullOrEmpty(missingField.LogicFieldType) && missingField.LogicFieldType == "numerico"){
						    field1.PropertyChanged += (sender1, e2) =>
						    {
							    if (e2.PropertyName == nameof(LorvaraTextObject.Value))
							    {						 
									field1.ShowNecessaryLabel = false;
									
									// Trace with range_da 0 and range_a 100: "-3" and "abc" become
									// "", "150" becomes "100", and "42" stays. Values below
									// range_da are left as typed. Because the branches are
									// else-if, the special cap is reached only by values that
									// already passed the range checks.
									if((field1.Value!=null)&&(field1.Value!="")){
										float valoreNumerico = 0;
										if (float.TryParse(field1.Value, out valoreNumerico)){
											if (valoreNumerico < 0)
											{
												field1.Value = "";
											} else if (valoreNumerico < missingField.range_da) {
											} else if (valoreNumerico > missingField.range_a) {
												field1.Value = missingField.range_a.ToString();
											} else if (missingField.Id == "30632" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO"){
												//30632 = Chilowatt depositati
												
												if(valoreNumerico > 10)
												{
													// For this field under the GARDARO whitelabel the
													// value is capped at 10, so 12.5 becomes "10".
													field1.Value = "10";
												}
											}
										} else {
											field1.Value = "";
										}
									} 

									{
										//All'inizio questo if non c'era e ho scoperto che se cliccavi su un campo di testo (anche diverso dal calcola totale)
										//il refresh scattava comunque e risaliva a tutti i campi figli che venivano riempiti
										//Poi ho aggiunto il check sulla changed (non so ancora perchè l'avessi tolto)
										if (Vettore.ContainsKey(missingField.Id)) {
											if (field1.Value != Vettore[missingField.Id]){
												Vettore[missingField.Id] = field1.Value;		
												CalcolaTotale();
											}
										} else {
											Vettore.Add(missingField.Id, field1.Value);								
											CalcolaTotale();
	     								}
										
										// Unlike CalcolaTotale above, the impianto and batteria
										// totals are not behind the change check. They are raised
										// on every Value notification of a field whose matching
										// flag is "1", and they still need the page-level flag
										// set.
										if (!string.IsNullOrEmpty(missingField.calcola_totale_impianto) && missingField.calcola_totale_impianto=="1"){
											CalcolaTotaleImpianto();											
										}
										if (!string.IsNullOrEmpty(missingField.calcola_totale_batteria) && missingField.calcola_totale_batteria == "1"){
											CalcolaTotaleBatteria();
										}
									}
							    }
						    };
					    }
						CustomField = field1;
					}
                    break;

                case "textarea":
	                // A multi-line text row keeps only the saved answer and has no change handler.
	                var field0 = new LorvaraTextAreaObject();
	                if (!string.IsNullOrWhiteSpace(missingField.Answer))
	                {
	                    field0.Value = missingField.Answer;
	                }
	                CustomField = field0;
	                break;

                case "select": //check a un campo testuale
                    // One option is created per entry in Values. Immagini is matched by index and
                    // may be shorter, which leaves the later options without an image.
                    var childrenList2 = new List<ILorvaraListCheckChildren>();
                    for (int i = 0; i < missingField.Values.Count; i++)	//per tutti i valori disponibili, crea un elemento della lista e se la risposta corrisponde a quel valore, metti la spunta sulla checkbox
					{
                        Image image2 = null;
                        if (missingField.Immagini != null)
                        {
                            if (missingField.Immagini.Count > i)
                            {
                                image2 = missingField.Immagini[i];
                            }
                        }

                        var child = new LorvaraListCheckChildrenObject
                        {
                            Immagine = image2, Text = missingField.Values[i], CheckedImage = "checkBig.png"
                        };
                        // An exact string match against Answer marks the single preselected
                        // option. A blank answer leaves every option unselected.
                        if (!string.IsNullOrWhiteSpace(missingField.Answer))
                        {
							child.IsSelected = missingField.Values[i] == missingField.Answer;
                        }
                        childrenList2.Add(child);
                    }
                    var field2 = new LorvaraListCheckObject
                    {
                        cellType=FormListViewCellType.ListCheckCell,
                        Options = childrenList2
                    };
	                // On each Value change the handler runs up to three steps. First come the
	                // whitelabel-specific flag updates for 29593 and 30629. Then, if this field
	                // controls visibility rules, its checks run and the fields are reloaded. Last
	                // come value tracking and totals, once Loaded is set.
	                field2.PropertyChanged += (sender1, e2) =>
	                {
	                    // Choosing "ACQUISTO DIRETTO" on 29593 sets Margine2, and any other value
	                    // clears it. The visibility rules are then reapplied at once, because
	                    // field 30630 depends on this flag.
	                    if (e2.PropertyName == nameof(LorvaraListCheckObject.Value) && missingField.Id == "29593" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO")
	                    {
	                        if (missingField.Id == "29593" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO" && field2.Value != null && field2.Value == "ACQUISTO DIRETTO") {
		                        Margine2 = true;
	                        } else if (missingField.Id == "29593" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO"){
		                        Margine2 = false;
	                        }
	                        RicaricaCampi();
	                    } else if (e2.PropertyName == nameof(LorvaraListCheckObject.Value) && missingField.Id == "30629" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO") {
		                    if (field2.Value != null && field2.Value == "FIRMA CTE") {
			                    firmaCTE = true;
		                    } else {
			                    firmaCTE = false;
		                    }
	                    }
	                    // This block runs only for fields named as the controller in some rule, so
	                    // the checks on 29930 and 29939 below apply only when those fields have
	                    // rules.
	                    if (e2.PropertyName == nameof(LorvaraListCheckObject.Value) && CheckCampoifReload(missingField.Id))
	                    {
		                    // While CTE signing is chosen without a direct purchase, any value
		                    // picked here is rejected: it is emptied and the user is told why.
		                    if (missingField.Id == "29930"  && global::Prometheus.Core.Configs.Whitelabel == "GARDARO" && field2.Value!=null && field2.Value != "" && firmaCTE && !Margine2) {
								field2.Value = "";
			                    Prometheus.DisplayAlert("ATTENZIONE", "La Firma della CTE può essere fatta solo con ACQUISTO DIRETTO", "Chiudi");
		                    }
		                    if (missingField.Id == "29939" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO" && field2.Value != null && (field2.Value == "SOLE PROMO - diretto" || field2.Value == "SOLE LUNA PROMO - diretto")) {
			                    Margine = true;
		                    } else if (missingField.Id == "29939" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO"){
			                    Margine = false;
		                    }
							// For 29930, "CORPORATE" without Margine2 leaves Margine as it was.
							// "CORPORATE" with Margine2, or "BUSINESS", sets it, and any other
							// value clears it.
							if (missingField.Id == "29930" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO" && field2.Value != null && field2.Value == "CORPORATE" && !Margine2) {
							} else if (missingField.Id == "29930" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO" && field2.Value != null && (field2.Value == "CORPORATE" || field2.Value == "BUSINESS")) {
			                    Margine = true;
		                    } else if (missingField.Id == "29930" && global::Prometheus.Core.Configs.Whitelabel == "GARDARO"){
			                    Margine = false;
		                    }
	                        RicaricaCampi();
	                    }	                    
						// While Loaded is false, a Value notification only sets Loaded (see the
						// last else-if), so it updates no tracking and raises no total. Later
						// notifications are compared with Vettore, queue a list reload and raise
						// the total when calcola_totale is "1".
						if (e2.PropertyName == nameof(LorvaraListCheckObject.Value) && ((LorvaraListCheckObject) sender1).Loaded)
	                    {
	                        if (((LorvaraListCheckObject)sender1).Value != null)
	                        {
	                            if (Vettore.ContainsKey(missingField.Id))
	                            {
	                                if (((LorvaraListCheckObject) sender1).Value != Vettore[missingField.Id])
	                                {
										// Queued to the UI thread, so the refresh runs after this
										// handler has finished.
										Device.BeginInvokeOnMainThread(() => {
											FormListView.ReloadListView(true);
										});

	                                    Vettore[missingField.Id] = ((LorvaraListCheckObject) sender1).Value;
		                                if (!string.IsNullOrEmpty(missingField.calcola_totale) && missingField.calcola_totale == "1")
		                                {
			                                CalcolaTotale();
		                                }
	                                }
	                            } else {
									Device.BeginInvokeOnMainThread(() => {
											FormListView.ReloadListView(true);
									});
	                                Vettore.Add(missingField.Id, ((LorvaraListCheckObject) sender1).Value);
		                            if (!string.IsNullOrEmpty(missingField.calcola_totale) && missingField.calcola_totale == "1")
		                            {
			                            CalcolaTotale();
		                            }
	                            }
	                        }
	                    }
	                    else if (e2.PropertyName == nameof(LorvaraListCheckObject.Value))
	                    {
	                        ((LorvaraListCheckObject) sender1).Loaded = true;
	                    }
	                };
                    CustomField = field2;
                    break;

                case "multiselect":
                case "checkbox":
                    // Options are built the same way as for select, but preselection checks every
                    // entry in Answers, so several options may start checked.
                    var childrenList = new List<ILorvaraListCheckChildren>();
	                for (int i = 0; i < missingField.Values.Count; i++)	//per tutti i valori disponibili, crea un elemento della lista e se la risposta corrisponde a quel valore, metti la spunta sulla checkbox
					{
		                Image image = null;
		                if (missingField.Immagini != null)
		                {
			                if (missingField.Immagini.Count > i)
			                {
				                image = missingField.Immagini[i];
			                }
		                }

	                    var child = new LorvaraListCheckChildrenObject
	                    {
		                    Immagine = image, Text = missingField.Values[i], CheckedImage = "checkBig.png"
	                    };
	                    if (missingField.Answers != null)
	                    {
		                    foreach (string s in missingField.Answers)
		                    {
			                    if (missingField.Values[i] == s)
			                    {
				                    child.IsSelected = true;
			                    }
		                    }
	                    }
	                    childrenList.Add(child);
	                }
                    var field3 = new LorvaraListCheckObject
	                {
		                cellType = FormListViewCellType.MultiListCheckCell, Options = childrenList
	                };
					// A controller field only reapplies the visibility rules. Because of the
					// else-if, its value is then never tracked in Vettore and never raises the
					// total. Other fields track their value and raise totals as in the select
					// case, after their first notification.
					field3.PropertyChanged += (sender1, e2) =>
	                {
	                    if (e2.PropertyName == nameof(LorvaraListCheckObject.Value) && CheckCampoifReload(missingField.Id))
	                    {
							RicaricaCampi();
	                    } else if (e2.PropertyName == nameof(LorvaraListCheckObject.Value) && ((LorvaraListCheckObject) sender1).Loaded)
	                    {
		                    if (((LorvaraListCheckObject) sender1).Value != null)
		                    {
			                    if (Vettore.ContainsKey(missingField.Id))
			                    {
				                    if (((LorvaraListCheckObject) sender1).Value != Vettore[missingField.Id])
				                    {
										Device.BeginInvokeOnMainThread(() => {
											FormListView.ReloadListView(true);
										});
					                    Vettore[missingField.Id] = ((LorvaraListCheckObject) sender1).Value;
					                    if (!string.IsNullOrEmpty(missingField.calcola_totale) && missingField.calcola_totale == "1")
					                    {
						                    CalcolaTotale();
					                    }
				                    }
								}
			                    else
			                    {
									Device.BeginInvokeOnMainThread(() => {
											FormListView.ReloadListView(true);
										});
									Vettore.Add(missingField.Id, ((LorvaraListCheckObject) sender1).Value);
				                    if (!string.IsNullOrEmpty(missingField.calcola_totale) && missingField.calcola_totale == "1")
				                    {
					                    CalcolaTotale();
				                    }
			                    }
	                        }
	                    }
	                    else if (e2.PropertyName == nameof(LorvaraListCheckObject.Value))
	                    {
		                    ((LorvaraListCheckObject) sender1).Loaded = true;
	                    }
	                };
                    // Set on the page when at least one multi-choice row is built.
                    CanShowPopup = true;
                    CustomField = field3;
                    break;

                case "range":
                    // Two numeric boxes. Each side keeps its saved start or end value only when
                    // that value is non-blank.
                    var field5 = new LorvaraRangeObject
                    {
                        FirstLabelText = "Da:",
                        SecondLabelText = "A:",
                        KeyboardType = Keyboard.Numeric
                    };
                    if (!string.IsNullOrWhiteSpace(missingField.AnswerStartingValue))
                    {
                        field5.FirstValue = missingField.AnswerStartingValue;
                    }
                    if (!string.IsNullOrWhiteSpace(missingField.AnswerEndingValue))
                    {
                        field5.SecondValue = missingField.AnswerEndingValue;
                    }
                    CustomField = field5;
                    break;

                case "data":
                    // A custom date picker hosted in a generic row. The value is stored on the
                    // inner picker and shown in a day, month-name, year format.
                    var customField1 = new LorvaraCustomViewObject();
	                CustomDateLorvaraObject customField11 = new CustomDateLorvaraObject(customField1)
	                {
		                PlaceHolder = "Seleziona una data...", TextFieldDateFormat = "dd MMMM yyyy"
	                };
	                customField1.CustomView = customField11;
                    if (!string.IsNullOrWhiteSpace(missingField.Answer))
                    {
	                    customField11.Value = missingField.Answer;
                    }
                    CustomField = customField1;
                    break;

                case "native-data":
	                // The platform date picker. A saved answer is applied only when it is
	                // non-blank.
	                var field6 = new LorvaraDateObject {PlaceHolder = "Seleziona una data..."};
	                if (!string.IsNullOrWhiteSpace(missingField.Answer))
	                {
	                    field6.Value = missingField.Answer;
	                }
	                CustomField = field6;
	                break;

                case "file":
                    // The picker is tagged like its row so its uploads can be matched to the
                    // field. A saved answer prefills one file box with the stored name; otherwise
                    // an empty box is shown.
                    var tfp1 = new TaggedFilePicker(FieldType.File, true);
                    tfp1.Title = missingField.Name;
                    tfp1.Tag = $"campo_{missingField.Id}";
                    if (!string.IsNullOrWhiteSpace(missingField.Answer))
                    {
                        tfp1.AddNewFileBoxView(missingField.Answer, missingField.Filename);
                    }
                    else
                    {
                        tfp1.AddNewFileBoxView();
                    }
                    var cvo1 = new LorvaraCustomViewObject
                    {
                        CustomView = tfp1
                    };
                    // Content changes ask the row to update, so the list redraws the picker.
                    tfp1.ContentChanged += (e, sender) =>
                    {
                        cvo1.UpdateCell();
                    };
                    fileFields.Add(tfp1);
                    CustomField = cvo1;
                    break;

                case "multifile":
                    var tfp2 = new TaggedFilePicker(FieldType.MultiFile, true);
                    tfp2.Title = missingField.Name;
                    tfp2.Tag = $"campo_{missingField.Id}";
                    // Saved files are added pair by pair. An index with no matching filename
                    // throws, and the empty catch skips that file. The empty box added afterwards
                    // lets the user attach one more.
                    if (missingField.Answers != null && missingField.Filenames != null)
                    {
                        for (int i = 0; i < missingField.Answers.Count; i++)
                        {
                            try
                            {
                                tfp2.AddNewFileBoxView(missingField.Answers[i], missingField.Filenames[i]);
                            }
                            catch
                            {
                                
                            }
                        }
                    }
                    tfp2.AddNewFileBoxView();
                    var cvo2 = new LorvaraCustomViewObject
                    {
                        CustomView = tfp2
                    };
                    // The row value lists saved files as server name, semicolon, original name,
                    // comma: answers ["a1"] and filenames ["f.pdf"] give "a1;f.pdf,". Starting
                    // from null, the first += yields just the appended text.
                    if (missingField.Answers != null && missingField.Filenames != null)
                    {
                        for (int i = 0; i < missingField.Answers.Count && i < missingField.Filenames.Count; i++)
                        {
                            cvo2.Value += missingField.Answers[i] + ";" + missingField.Filenames[i] + ",";
                        }
                    }
                    tfp2.ContentChanged += (e, sender) =>
                    {
                        cvo2.UpdateCell();
                    };
                    // Deleting a box removes its exact "server;original," segment from the row
                    // value. A box missing either name leaves the value unchanged.
                    tfp2.FileDelete = (e, sender) =>
                    {
	                    var box = (TaggedFilePicker) e;
	                    var fileBoxView = box.Item;
	                    if (fileBoxView != null)
	                    {
	                        if (!string.IsNullOrEmpty(fileBoxView.FileNameFromServer) && !string.IsNullOrEmpty(fileBoxView.OriginalFileName))
	                        {
	                            cvo2.Value = cvo2.Value.Replace(fileBoxView.FileNameFromServer + ";" + fileBoxView.OriginalFileName + ",", "");
	                        }
	                    }
                    };
                    fileFields.Add(tfp2);
                    CustomField = cvo2;
                    break;

                case "privacy":
                    // The privacy content is shown inside a custom row.
                    var privacyView = GetPrivacyView();
	                CustomField = new LorvaraCustomViewObject
	                {
		                CustomView = privacyView
	                };
	                break;

                case "signature":
                    // Drawing pad for a new signature, registered in fileFields under the same tag
                    // as its row.
                    var tfs1 = new PDrowPad()
                    {
                        HeightRequest = 150,
                        Title = missingField.Name,
                        Value = "Signature",
                        Tag = $"campo_{missingField.Id}"
                    };
                    var cvo3 = new LorvaraCustomViewObject
                    {
                        CustomView = tfs1
                    };
                    fileFields.Add(tfs1);
                    CustomField = cvo3;
                    break;

                case "signatureSaved":
					// Starts as an empty row. Each saved signature found under this field's tag
					// replaces it with a tappable notice, so if none is found the row has no view.
					CustomField = new LorvaraCustomViewObject
                    {
                        CustomView = null
                    };

                    foreach(Dictionary<string, FileByteStream> d in fileSavedFields){
						if (d.ContainsKey($"campo_{missingField.Id}")) {
							var cv = d[$"campo_{missingField.Id}"];
							if (cv != null) {
								
                                StackLayout stackSignature = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(10), Spacing = 15, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand};
                                Label labelSignature = new Label();
                                labelSignature.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" :
								Device.RuntimePlatform == Device.Android ?  "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
                                labelSignature.FontSize = 14;
                                labelSignature.TextColor = Color.FromHex("#303030");
                                labelSignature.Text = "Firma già memorizzata (" + cv.FileName + ") - Clicca se vuoi ripeterla";
                                stackSignature.Children.Add(labelSignature);
								
								
								var tapGestureRecognizer = new TapGestureRecognizer();
			        			// After confirmation the notice row is dropped and a new drawing
			        			// pad is appended at the end of Section, not at the notice's old
			        			// position. The shared tail already ran for the notice, so the
			        			// tag, label, required marker and necessary label are repeated
			        			// here for the new row.
			        			tapGestureRecognizer.Tapped += async (sender100, args100) => 
								{
									var result = await Prometheus.DisplayAlert("Confermi?", "Sei sicuro di voler cancellare la firma e rifarla?", global::Prometheus.Resources.Strings.Get("Confirm"), Valsaria.Resources.Strings.Get("Cancel"));
									if (result == true)
									{
										// Lets the owner discard the stored signature for this
										// field id before the new pad takes its place.
										CleanSignatureClicked?.Invoke((object) missingField.Id, null);
			                            ((IList<ILorvaraListViewItem>)Section.DataSource).Remove(CustomField);
			                            
			                            var nuovaFirma = new PDrowPad()
						                {
						                    HeightRequest = 150,
						                    Title = missingField.Name,
						                    Value = "Signature",
						                    Tag = $"campo_{missingField.Id}"
										};
						                
						                CustomField = new LorvaraCustomViewObject
						                {
						                    CustomView = nuovaFirma
						                };
			                            
			                            fileFields.Add(nuovaFirma);
                            
			                            CustomField.Tag = $"campo_{missingField.Id}";
			                            CustomField.Text = missingField.Name;
			                            if (missingField.IsRequired == "1")
			                            {
			                                CustomField.Text += " *";
			                            }
			                            CustomField.IsNecessary = missingField.IsRequired == "1";
			                            CustomField.NecessaryLabel = Strings.Get("FieldRequired");
			                            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(CustomField);
			                            FormListView.ReloadListView(false);	
		                        	}
		                        	
								};
								tapGestureRecognizer.NumberOfTapsRequired = 1;
				        		stackSignature.GestureRecognizers.Add(tapGestureRecognizer);
				        		
				        		CustomField = new LorvaraCustomViewObject
								{
									CustomView = stackSignature
								};
							}
						}
					}
						
                    break;

                default:
                    return;
            }

	        // Shared tail for every handled type. When IsRequired is "1" the label gets " *" and
	        // the row is marked necessary for the list view's required check.
	        CustomField.Tag = $"campo_{missingField.Id}";
	        CustomField.Text = missingField.Name;
	        if (missingField.IsRequired == "1")
	        {
	            CustomField.Text += " *";
	        }
	        CustomField.IsNecessary = missingField.IsRequired == "1";
	        CustomField.NecessaryLabel = Strings.Get("FieldRequired");
			
			// Only Hide == true hides the row, and such rows are the ones RicaricaCampi may show
			// later.
			bool? bbb = missingField.Hide;

			if (bbb.HasValue)
	        {
				bbb = missingField.Hide;

				if (bbb.Value)
				{
					CustomField.IsVisible = false;
				}
	        }

			// Under GARDARO the three total fields are read-only, and their presence turns on the
			// matching total event; without the field the event never fires.
			if (missingField.Id == "30650") {
				if(global::Prometheus.Core.Configs.Whitelabel == "GARDARO")
				{
					CustomField.IsEnabled = false;
					calcola_totale = true;
				}
			}
			
			if (missingField.Id == "30947") {
				if(global::Prometheus.Core.Configs.Whitelabel == "GARDARO")
				{
					CustomField.IsEnabled = false;
					calcola_totale_impianto = true;
				}
			}
			
			if (missingField.Id == "30948") {
				if(global::Prometheus.Core.Configs.Whitelabel == "GARDARO")
				{
					CustomField.IsEnabled = false;
					calcola_totale_batteria = true;
				} 
			} 

			((IList<ILorvaraListViewItem>)Section.DataSource).Add(CustomField);
			// The list is reloaded after each field is added, not once for the whole form.
			FormListView.ReloadListView(false);
        }
        
        /// <summary>
        /// Raises its event with null sender and args, but only when the matching read-only total
        /// field was added to this form. The two methods below follow the same pattern.
        /// </summary>
        void CalcolaTotale()
        {
			if (!calcola_totale)
				return;
				
			CalcolaTotaleEvent?.Invoke(null, null);
		}
		
		void CalcolaTotaleImpianto()
        {
			if (!calcola_totale_impianto)
				return;
				
			CalcolaTotaleImpiantoEvent?.Invoke(null, null);
		}
		
		void CalcolaTotaleBatteria()
        {
			if (!calcola_totale_batteria)
				return;
				
			CalcolaTotaleBatteriaEvent?.Invoke(null, null);
		}
        
        /// <summary>
        /// Writes a computed total into field 30650. That row must exist and be a text row, because
        /// the result of the tag lookup is cast directly.
        /// </summary>
        public void ImpostaTotale(string valore)
        {
			var val = FormListView.GetItemByTag("campo_30650");
	        ((LorvaraTextObject)val).Value = valore;
        }
        
        /// <summary>
        /// Same as ImpostaTotale, for field 30947.
        /// </summary>
        public void ImpostaTotaleImpianto(string valore)
        {
			var val = FormListView.GetItemByTag("campo_30947");
	        ((LorvaraTextObject)val).Value = valore;
        }
        
        /// <summary>
        /// Same as ImpostaTotale, for field 30948.
        /// </summary>
        public void ImpostaTotaleBatteria(string valore)
        {
			var val = FormListView.GetItemByTag("campo_30948");
	        ((LorvaraTextObject)val).Value = valore;
        } 

        /// <summary>
        /// Builds the whole list: it resets the list view, attaches both sections, fills the footer
        /// with cancel on the left and send on the right in equal columns, adds the optional page
        /// heading, then adds every field in order.
        /// </summary>
        private void LoadFields()
        {
            FormListView.Sections = null;
            FormListView.ClearAll();

            var sections = new List<ILorvaraListViewSection>();
            sections.Add(Section);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                ColumnSpacing = 10,
                Padding = new Thickness(10)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.Children.Add(DismissButton, 0, 0);
            grid.Children.Add(SubmitButton, 1, 0);

            var customViewObject = new LorvaraCustomViewObject();
	        customViewObject.CustomView = grid;
	        ((IList<ILorvaraListViewItem>)FooterSection.DataSource).Add(customViewObject);
            sections.Add(FooterSection);

            FormListView.Sections = sections;
            
            if(!String.IsNullOrEmpty(Intestazione)){
	            StackLayout stackInitialLabel = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(10), Spacing = 15, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand};
	            Label labelInitial = new Label();
	            labelInitial.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" :
	            Device.RuntimePlatform == Device.Android ?  "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null;
	            labelInitial.FontSize = 18;
	            labelInitial.TextColor = Color.FromHex("#303030");
	            labelInitial.Text = Intestazione;
	            stackInitialLabel.Children.Add(labelInitial);
	            var customViewObject3 = new LorvaraCustomViewObject();
				customViewObject3.CustomView = stackInitialLabel;
				((IList<ILorvaraListViewItem>)Section.DataSource).Add(customViewObject3);	
            }
            
            //FIX PER RESET MARGINE OFFERTA
            foreach (var missingField in MissingFields)
            {
				// Margine2 is cleared right before 29593 is added, so whatever value a caller set
				// does not carry into the form.
				if (missingField.Id == "29593"){
                    Margine2 = false;
                }
                _addField(missingField);
            }
        }
        
        
        
        /// <summary>
        /// True only when a rule names this id as its controlling field and lists at least one
        /// field to show. A rule with an empty campi list counts as no rule.
        /// </summary>
        private bool CheckCampoifReload(string id_campo){
	        if (ValoriCondizionaliCampi == null || ValoriCondizionaliCampi.Count == 0)
		        return false;
        	
        	foreach (var vr in ValoriCondizionaliCampi)
			{
				if (vr.campo == id_campo)
				{
					if (vr.campi != null && vr.campi.Count > 0)	//se trova in vr.campo l'id del campo stesso ha una corrispondenza valida
						return true;
				}
			}
			
			return false;
        }
        
        /// <summary>
        /// Recomputes which hidden-by-default fields should be visible. It reads the current values
        /// of all tagged rows and collects the targets of each rule whose controller holds its
        /// value. It then walks every field with Hide true: targets are shown and enabled, and the
        /// rest are hidden and cleared. Example: with rule {campo X, valore "Si", campi [Y]}, Y
        /// appears while campo_X is "Si" and is hidden, with a null value, once it changes.
        /// </summary>
        private void RicaricaCampi(){
			var tempArr = new List<string>();
			
			if (ValoriCondizionaliCampi == null || ValoriCondizionaliCampi.Count == 0)
				return;
			var campiSalvati = SafeFieldsToDictionary();
			
			foreach (var local_dic1 in campiSalvati) {
				if (!string.IsNullOrEmpty(local_dic1.Value)){
					
					foreach (var vr in ValoriCondizionaliCampi)
					{						
						if (local_dic1.Key == "campo_" + vr.campo){
							
							// The match is exact, or by substring for comma-joined values: for "A,
							// B", rule value "A" matches through "A," and "B" through ", B".
							if (local_dic1.Value == vr.valore || local_dic1.Value.IndexOf(vr.valore + ",") != -1 || local_dic1.Value.IndexOf(", " + vr.valore) != -1){
								if (vr.campi != null && vr.campi.Count > 0) {
									foreach(var campo in vr.campi){
										// Field 30630 joins the visible set only while both
										// Margine and Margine2 are true, even when a matching rule
										// lists it.
										if (campo == "30630"){
											if (Margine == true && Margine2 == true) {
												tempArr.Add(campo);
											}
										} else {
											tempArr.Add(campo);
										}
									}
								}
							}
						}
					}
				}
			}
			
			bool doReload = false;
			
			foreach (MissingField val in MissingFields)
			{
				if (val.Hide != null)
				{
					if (val.Hide == true)
					{
						bool _shouldBevisible = false;
						var campoItem = FormListView.GetItemByTag("campo_" + val.Id);
						// Hidden fields with no row, such as those of an unknown type, are left
						// alone.
						if (campoItem == null) continue;
						var intestazioneItem = FormListView.GetItemByTag("intestazione_" + val.Id);
						var intestazioneBigItem = FormListView.GetItemByTag("intestazione_big_" + val.Id);
						
						
						if (tempArr != null && tempArr.Count > 0) {
							foreach (var s in tempArr) {
								if (s == val.Id) {
									_shouldBevisible = true;
									if (campoItem.IsVisible == false) {
										campoItem.IsVisible = true;
			    						campoItem.IsEnabled = true;
			    						// The total rows stay read-only even after they are shown.
			    						if (s == "30947")
			    						{
					                    	campoItem.IsEnabled = false;
					                	}
										if (s == "30948")
					                	{
					                    	campoItem.IsEnabled = false;
					                	}
					                	if (intestazioneItem != null) {
			    							intestazioneItem.IsVisible = true;
					                	}
			    						if (intestazioneBigItem != null) {
			    							intestazioneBigItem.IsVisible = true;
					                	}
			    						doReload = true;
			    					}
								} 
							}
						}
						
						// A field that gets hidden also loses its value, so hidden answers are
						// never submitted. A Hide field with no row, for example one with an
						// unknown type, is skipped above.
						if (!_shouldBevisible && campoItem.IsVisible == true) {
							campoItem.IsVisible = false;
			    			campoItem.IsEnabled = false;
			    			campoItem.Value = null;
			    			if (intestazioneItem != null) {
			    				intestazioneItem.IsVisible = false;
		                	}
			    			if (intestazioneBigItem != null) {
			    				intestazioneBigItem.IsVisible = false;
		                	}
			    			doReload = true;
			    		}
					}
				}
			}
			
			// One queued reload covers every change made in this pass. If nothing changed, the
			// list is not redrawn.
			if (doReload){
				Device.BeginInvokeOnMainThread(() => {
					FormListView.ReloadListView(true);
				});
			}
        }
        
        /// <summary>
        /// Maps each tagged row in all sections to its value. A later row with the same tag
        /// overwrites an earlier one, untagged rows are skipped, and an item that throws is left
        /// out. Heading rows are tagged, so they appear too. Any other failure shows the generic
        /// error and returns null.
        /// </summary>
        public Dictionary<string, string> SafeFieldsToDictionary()
        {
	        try
	        {
	            var dic = new Dictionary<string, string>();
	            if (FormListView.Sections != null)
	            {
	                foreach (var section in FormListView.Sections)
	                {
	                    if (section.DataSource != null)
	                    {
	                        foreach (var item in section.DataSource)
	                        {
	                            try
	                            {
	                                if (!String.IsNullOrWhiteSpace(item.Tag))
	                                {
	                                    dic[item.Tag] = item.Value;
	                                }
	                            }
	                            catch (Exception)
	                            {
	                            }
	                        }
	                    }
	                }
	            }
	            return dic;
            }
            catch (Exception e)
            { 
	            Prometheus.DisplayUnknownError(e);
	            return null;  
            }
        }

        /// <summary>
        /// Values as the list view itself collects them, unlike SafeFieldsToDictionary, which walks
        /// the rows here.
        /// </summary>
        public Dictionary<string, string> FieldsToDictionary()
        {
            return FormListView.GetAllValues();
        }

        /// <summary>
        /// Passes through the result of the list view's own required-field check.
        /// </summary>
        public bool CheckFields()
        {
          if (FormListView.CheckFields())
          {
	          return true;
          }
          else
          {
              return false;
          }
        }

        private View GetPrivacyView()
        {
	        return new PrivacyView();
        }

        /// <summary>
        /// On a modal page the back press is consumed and handed to the confirmation dialog.
        /// Otherwise the default behaviour applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
	        if (IsModal)
	        {
	        	HadleBack();
	            return true;
	        }
	
	        return base.OnBackButtonPressed();
	    }

        /// <summary>
        /// The override that calls this is synchronous, so the dialog runs as async void. The modal
        /// closes only when the user picks the confirming button.
        /// </summary>
        private async void HadleBack()
        {
            var result = await Prometheus.DisplayAlert("Attenzione", "Sei sicuro di voler chiudere la pagina senza salvare le modifiche?", "Chiudi", "Annulla");
            if (result)
            {
                await ControllerPage.CloseModalPage();
            }
        }
        
        /// <summary>
        /// Chains to the parameterless constructor first, so InitializeComponent and the Appearing
        /// hook are in place before the fields, sections and buttons are assigned. Button labels
        /// are set later, on the first appearance.
        /// </summary>
        public MissingFieldsPage(IList<MissingField> missingFields, IList<ValoreCondizionaleCampo> conditionals) : this()
        {
            MissingFields = missingFields;
            ValoriCondizionaliCampi = conditionals;
            Section = new FormListViewSection { DataSource = new List<ILorvaraListViewItem>() };
            FooterSection = new FormListViewSection { DataSource = new List<ILorvaraListViewItem>(), SectionTitle = "" };
            // Red cancel and green send buttons with rounded corners.
            DismissButton = new Xamarin.Forms.Button { TextColor = Color.White, BackgroundColor = Color.FromHex("#D73232"), CornerRadius = 8 };
            SubmitButton = new Xamarin.Forms.Button { TextColor = Color.White, BackgroundColor = Color.FromHex("#079b65"), CornerRadius = 8 };
        }

        public MissingFieldsPage()
        {
            InitializeComponent();

            _loaded = false;
            
            // huh does the one-time build. Appearing can fire again, for example after returning
            // from another page.
            this.Appearing += huh;

            // On iOS the menu swipe gesture is turned back on when the page is left, undoing what
            // huh turned off when it appeared.
            this.Disappearing += (sender2, args2) =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var mainPage2 = Application.Current.MainPage as MasterDetailPage;
                    if (mainPage2 != null)
                    {
                        mainPage2.IsGestureEnabled = true;
                    }
                }
            };
        }
        
        /// <summary>
        /// Disables the iOS master-detail swipe on every appearance. The toolbar, button labels,
        /// title handler and fields are built only on the first.
        /// </summary>
        void huh(System.Object sender, EventArgs args)
        { 
	        if (Device.RuntimePlatform == Device.iOS)
            {
                var mainPage = Application.Current.MainPage as MasterDetailPage;
                if (mainPage != null)
                {
                    mainPage.IsGestureEnabled = false;
                }
            }

            if (!_loaded)
            {
				// Both toolbar items only raise the page's SaveClicked or ListClicked, so callers
				// supply what they do.
				if(showSave){
					
					
					//Toolbar
					this.ToolbarItems.Add(new ToolbarItem("Salva", "floppy.png", () =>
					{
						SaveClicked?.Invoke(null, null);
					}, order: ToolbarItemOrder.Default, 0));
					this.ToolbarItems.Add(new ToolbarItem("List", "ulist.png", () =>
					{
						ListClicked?.Invoke(null, null);
					}, order: ToolbarItemOrder.Default, 0));
				}
				
                SubmitButton.Text = Valsaria.Resources.Strings.Get("Send").ToUpper();
                DismissButton.Text = Valsaria.Resources.Strings.Get("Cancel").ToUpper();

                // Any non-blank page Title is moved into the form section's header and then
                // cleared. Clearing raises the event again, and the whitespace check stops it
                // there.
                PropertyChanged += (sender2, e) =>
                {
                    if (e.PropertyName == nameof(Title) && !String.IsNullOrWhiteSpace(Title))
                    {
                        Section.SectionTitle = Title;
                        FormListView.ReloadListView(false);
                        Title = null;
                    }
                };

                // Section, footer and buttons must already exist at this point, so the page has to
                // be built with the two-argument constructor.
                LoadFields();
                _loaded = true;
            }
        }
	}
}
