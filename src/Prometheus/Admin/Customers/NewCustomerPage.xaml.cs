/*
 * Builds a customer-creation form from registration fields sent by the server and saves it in two
 * phases. On first appearance, LoadData fetches the field definitions and the conditional-value
 * rules, and LoadView turns each definition into a form row tagged "campo_" plus its id, with
 * optional header rows beside it. When the value of a select or multiselect row changes, either
 * RicaricaCampi runs to show or hide conditional fields, or a list reload runs, tracked through
 * Vettore. Submitting first posts every form value, which yields the customer id.
 * _submitMissingField(false) then calls itself to upload files one picker at a time until
 * fileFields is empty. It ends with a success alert, pops the page and refreshes PrevPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product.Core;
using Prometheus.FirstTheme.Resources;
using Prometheus.FirstTheme.User.Core;
using Prometheus.Navigation;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;

namespace Prometheus.Admin.Customers
{
    public partial class NewCustomerPage : LoadingPage {

        /// <summary>
        /// Sent as selected_activity_id with the get_data, save_data and save_file requests. It
        /// must be set before the page first appears, because LoadData reads it from the Appearing
        /// handler.
        /// </summary>
        public string SelectedActivityId { get; set; }
        /// <summary>
        /// Starts as a fresh Clienti. It receives RegistrationFields from get_data and the id
        /// returned by save_data or save_file. Its id is sent as id_cliente, so later file uploads
        /// attach to the customer the first save created.
        /// </summary>
        public Clienti CurrentCliente { get; set; }

        /// <summary>
        /// Appearing fires each time the page comes back into view. This flag lets Page_Appearing
        /// run LoadData only on the first one.
        /// </summary>
        bool loaded { get; set; } = false;
        /// <summary>
        /// When true, LoadData skips the get_data request and builds the form straight from
        /// whatever CurrentCliente already holds.
        /// </summary>
        bool _isModify { get; set; } = false;

        /// <summary>
        /// Both buttons are created once in the constructor and placed in the last row of the form
        /// by LoadView, so every rebuild of the form reuses the same instances and handlers.
        /// </summary>
        public Xamarin.Forms.Button DismissButton { get; set; }
        public Xamarin.Forms.Button SubmitButton { get; set; }

        /// <summary>
        /// When set, it receives the new customer's id and is refreshed after every upload has
        /// finished.
        /// </summary>
        public CustomerListPage PrevPage { get; set; }

        /// <summary>
        /// Last known value per field id for select and multiselect rows. LoadView seeds it from
        /// each field's Answer, and the change handlers compare against it. Example: field "12" is
        /// seeded with "A"; picking "B" differs, so the list reloads and "B" is stored; picking "B"
        /// again changes nothing.
        /// </summary>
        private Dictionary<string, string> Vettore = new Dictionary<string, string>();

        /// <summary>
        /// File pickers and signature pads that carry files to upload. LoadView appends them, and
        /// the upload phase of _submitMissingField always works on index 0 and removes each one
        /// when it yields no more files. A null or empty list means there is nothing to upload.
        /// </summary>
        public List<ITaggedField> fileFields { get; set; } = null;

        /// <summary>
        /// New customer of SelectedActivityId; the form is fetched on the first appearance.
        /// </summary>
        public NewCustomerPage() {
            InitializeComponent();
            Title = "Nuovo Cliente";
            // Gives LoadView empty defaults for nome, cognome and email, and gives LoadData a
            // place to store RegistrationFields.
            CurrentCliente = new Clienti();
            DismissButton = new Xamarin.Forms.Button {
                Text = global::Valsaria.Resources.Strings.Get("Cancel"),
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#D73232"),
                CornerRadius = 8
            };
            // Handlers are wired here rather than in LoadView, so rebuilding the form never adds a
            // second subscription.
            DismissButton.Clicked += Cancel_Clicked;
            SubmitButton = new Xamarin.Forms.Button {
                Text = "Salva",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#079b65"),
                CornerRadius = 8
            };
            SubmitButton.Clicked += Submit_Clicked;
            // Loading is deferred to Appearing, so properties the caller sets after construction,
            // such as SelectedActivityId and PrevPage, are in place when the request is made.
            Appearing += Page_Appearing;
        }

        /// <summary>
        /// Conditional rules from get_data. Each rule links a source field id (campo) and a value
        /// (valore) to a list of field ids (campi) to reveal. When this is null or empty,
        /// CheckCampoifReload returns false and RicaricaCampi does nothing.
        /// </summary>
        IList<ValoreCondizionaleCampo> ValoriCondizionaliCampi { get; set; }

        /// <summary>
        /// Either builds the form directly or first fetches its definition. IsLoading stays set
        /// until LoadView finishes or an error path clears it.
        /// </summary>
        private void LoadData() {
            if (_isModify) {
                LoadView();
            } else {
                HttpHelper helper = new HttpHelper();
                // Asks for the field definitions of the selected activity. The result and error
                // handlers below are attached to the same helper after the call is issued.
                helper.Get<MissingFieldsBookingHttpResponse>("api_azienda_new_customer.php", new Dictionary<string, string> {
                    { "action", "get_data" },
                    { "selected_activity_id", SelectedActivityId },
                }, null, true);
                helper.OnResult += async(sender, e) => {
                    HttpHelperEventArgs<MissingFieldsBookingHttpResponse> args = e as HttpHelperEventArgs<MissingFieldsBookingHttpResponse>;
                    MissingFieldsBookingHttpResponse response = args.response;
                    // On success, stores the fields on CurrentCliente and keeps the rules for
                    // later checks, because RicaricaCampi and CheckCampoifReload read them on
                    // every value change.
                    if (response.Success == 1) {
                        CurrentCliente.RegistrationFields = response.CampiRichiesti;
                        ValoriCondizionaliCampi = response.valori_condizionali_campi;
                        LoadView();

                    } else {
                        // Without a definition there is no form to show, so the error is displayed
                        // and the page is popped.
                        IsLoading = false;
                        await Prometheus.DisplayError(response.Error);
                        ControllerPage.PopBack(true);
                    }
                };
                // Transport failures follow the same route as a server error: stop loading, show a
                // generic error, then leave the page.
                helper.OnError += async(sender, e) => {
                    IsLoading = false;
                    await Prometheus.DisplayUnknownError(e);
                    ControllerPage.PopBack(true);
                };
            }
        }

        /// <summary>
        /// Clears the form and rebuilds it from scratch in three parts: a main section with three
        /// fixed text rows, then an "Altri Campi" section with one entry per registration field,
        /// then the button row. Row tags are what RicaricaCampi matches against the keys of
        /// GetAllValues, and what GetItemByTag looks up.
        /// </summary>
        private void LoadView() {
            FormListView.ClearAll();
            FormListView.DefaultNecessaryLabel = Strings.Get("FieldRequired");
            FormListView.AddSection("Campi principali");
            // The three fixed rows use the literal tags nome, cognome and email. The upload phase
            // later reads the value under the "email" key to send it with each file.
            FormListView.AddTextRow("nome", "Nome", CurrentCliente.nome, true, true, false);
            FormListView.AddTextRow("cognome", "Cognome", CurrentCliente.cognome, true, true, false);
            FormListView.AddTextRow("email", "Email", CurrentCliente.email, true, true, false);

            // A null or empty field list skips the "Altri Campi" section, which leaves only the
            // three fixed rows and the buttons.
            if (CurrentCliente.RegistrationFields != null && CurrentCliente.RegistrationFields.Count > 0) {
                FormListView.AddSection("Altri Campi");
                foreach (MissingField missingField in CurrentCliente.RegistrationFields) {
                    // Each field gets its own try, so a field that throws while being built is
                    // dropped and the rest of the form still renders.
                    try {
                        // The large header is tagged intestazione_big_{Id}, so RicaricaCampi can
                        // find it and show or hide it together with its field.
                        if (!string.IsNullOrWhiteSpace(missingField.IntestazioneBig)) {
                            StackLayout stackLayout = new StackLayout {
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(10),
                                Spacing = 15,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            };
                            Label intestazione_big = new Label();
                            // Picks the font family by platform; platforms other than iOS and
                            // Android get null and keep the default font.
                            intestazione_big.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Bold" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null;
                            intestazione_big.FontSize = 18;
                            intestazione_big.TextColor = Color.FromHex("#303030");
                            intestazione_big.Text = missingField.IntestazioneBig;
                            stackLayout.Children.Add(intestazione_big);
                            LorvaraCustomViewObject viewObj = new LorvaraCustomViewObject() { CustomView = stackLayout, Tag = $"intestazione_big_{missingField.Id}" };
                            // Headers follow the field's Hide flag, so a conditional field starts
                            // hidden together with its headings.
                            if (missingField.Hide != null && missingField.Hide == true) {
                                viewObj.IsVisible = false;
                            }
                            FormListView.AddToForm(viewObj);
                        }
                        // The smaller header uses the same pattern with the tag intestazione_{Id}.
                        if (!string.IsNullOrWhiteSpace(missingField.Intestazione)) {
                            StackLayout stackLayout = new StackLayout {
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(10),
                                Spacing = 15,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            };
                            Label intestazione = new Label();
                            intestazione.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;
                            intestazione.FontSize = 14;
                            intestazione.TextColor = Color.FromHex("#303030");
                            intestazione.Text = missingField.Intestazione;
                            stackLayout.Children.Add(intestazione);
                            LorvaraCustomViewObject viewObj = new LorvaraCustomViewObject() { CustomView = stackLayout, Tag = $"intestazione_{missingField.Id}" };
                            if (missingField.Hide != null && missingField.Hide == true) {
                                viewObj.IsVisible = false;
                            }
                            FormListView.AddToForm(viewObj);
                        }
                        // Seeding the saved answer here means a select whose value still equals
                        // that answer does not count as a change in the handlers below.
                        if (missingField.Answer != null) {
                            Vettore.Add(missingField.Id, missingField.Answer);
                        }
                        ILorvaraListViewItem field;
                        // Picks the row type from the definition. An unknown type reaches default,
                        // where continue skips the shared setup, so no field row is added, though
                        // any headers already added for it stay in the form.
                        switch (missingField.Type) {
                            case "text": {
                                        // A text field whose LogicFieldType is "indirizzo" becomes
                                        // a custom address view that starts from Answer; any other
                                        // text field becomes a plain text row.
                                        if (!string.IsNullOrWhiteSpace(missingField.LogicFieldType) && missingField.LogicFieldType == "indirizzo") {
                                            field = new LorvaraCustomViewObject() { Value = missingField.Answer };
                                            ((LorvaraCustomViewObject)field).CustomView = new LorvaraIndirizzoView((LorvaraCustomViewObject)field);
                                        } else {
                                            field = new LorvaraTextObject();
                                            // IsPassword arrives as a string, is parsed to an int,
                                            // then converted to bool: "1" gives true, "0" gives
                                            // false, and any other non-zero number such as "2"
                                            // gives true. A null or non-numeric value throws and
                                            // falls back to false.
                                            try
                                            {
                                                ((ILorvaraTextFieldItem)field).IsPassword = Convert.ToBoolean(int.Parse(missingField.IsPassword)); ;
                                            }
                                            catch
                                            {
                                                ((ILorvaraTextFieldItem)field).IsPassword = false;
                                            }
                                            // A blank answer leaves the row's Value at its
                                            // default.
                                            if (string.IsNullOrWhiteSpace(missingField.Answer) == false) {
                                                field.Value = missingField.Answer;
                                            }
                                        }
                                        break;
                                    }
                            case "textarea": {
                                        field = new LorvaraTextAreaObject();
                                        if (string.IsNullOrWhiteSpace(missingField.Answer) == false) {
                                            field.Value = missingField.Answer;
                                        }
                                        break;
                                    }
                            // Builds one option per entry in Values. An image comes from Immagini
                            // at the same index when that list is long enough: with 3 values and 2
                            // images, the third option has none.
                            case "select": {
                                        List<ILorvaraListCheckChildren> children = new List<ILorvaraListCheckChildren>();
                                        for (int i = 0; i < missingField.Values.Count; i++) {
                                            global::Prometheus.Core.Entities.Image image = null;
                                            if (missingField.Immagini != null && missingField.Immagini.Count > i) {
                                                image = missingField.Immagini[i];
                                            }
                                            LorvaraListCheckChildrenObject childrenObject = new LorvaraListCheckChildrenObject {
                                                Immagine = image,
                                                Text = missingField.Values[i],
                                                CheckedImage = "checkBig.png"
                                            };
                                            // Marks the option whose text equals Answer exactly.
                                            // With a blank answer, IsSelected is left alone on
                                            // every option.
                                            if (!string.IsNullOrWhiteSpace(missingField.Answer)) {
                                                childrenObject.IsSelected = missingField.Values[i] == missingField.Answer;
                                            }
                                            children.Add(childrenObject);
                                        }
                                        // ListCheckCell gives the select field a single-choice
                                        // list.
                                        field = new LorvaraListCheckObject { cellType = FormListViewCellType.ListCheckCell, Options = children };

                                        ((LorvaraListCheckObject)field).PropertyChanged += (sender1, e2) =>
                                        {
                                            // For a field that is the source of a rule with a
                                            // non-empty campi list, a Value change re-evaluates
                                            // the conditional fields. Any other select instead
                                            // goes through the Vettore comparison below.
                                            if (e2.PropertyName == "Value" && CheckCampoifReload(missingField.Id))
                                            {
                                                RicaricaCampi();
                                            }
                                            else if (e2.PropertyName == "Value")
                                            {
                                                LorvaraListCheckObject current_column = (LorvaraListCheckObject)sender1;
                                                // The first Value notification on a row only sets
                                                // Loaded. Comparison and reload start from the
                                                // second one, so the value set while the row is
                                                // built does not trigger a reload.
                                                if (current_column.Loaded)
                                                {
                                                    if (current_column.Value != null)
                                                    {
                                                        if (Vettore.ContainsKey(missingField.Id))
                                                        {
                                                            if (current_column.Value != Vettore[missingField.Id])
                                                            {
                                                                // The reload is queued on the UI thread; the new
                                                                // value is recorded in Vettore right after, so
                                                                // repeating the same value later does nothing.
                                                                Device.BeginInvokeOnMainThread(() => {
                                                                    FormListView.ReloadListView(true);
                                                                });
                                                                Vettore[missingField.Id] = current_column.Value;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Device.BeginInvokeOnMainThread(() => {
                                                                FormListView.ReloadListView(true);
                                                            });
                                                            // A field with no seeded answer gets its first entry
                                                            // on its first real change, and that change also
                                                            // reloads the list.
                                                            Vettore.Add(missingField.Id, current_column.Value);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    current_column.Loaded = true;
                                                }
                                            }
                                        };
                                        break;
                                    }
                            // Builds multiselect options the same way as select. An option is
                            // selected if its text equals any entry in Answers: with Values [A, B,
                            // C] and Answers [C, A], options A and C start selected.
                            case "multiselect": {
                                        List<ILorvaraListCheckChildren> children = new List<ILorvaraListCheckChildren>();
                                        for (int j = 0; j < missingField.Values.Count; j++) {
                                            global::Prometheus.Core.Entities.Image image = null;
                                            if (missingField.Immagini != null && missingField.Immagini.Count > j) {
                                                image = missingField.Immagini[j];
                                            }
                                            LorvaraListCheckChildrenObject childrenObject = new LorvaraListCheckChildrenObject {
                                                Immagine = image,
                                                Text = missingField.Values[j],
                                                CheckedImage = "checkBig.png"
                                            };
                                            if (missingField.Answers != null) {
                                                foreach (string answer in missingField.Answers) {
                                                    if (missingField.Values[j] == answer) {
                                                        childrenObject.IsSelected = true;
                                                    }
                                                }
                                            }
                                            children.Add(childrenObject);
                                        }
                                        // MultiListCheckCell allows several choices. The handler
                                        // below follows the same rules as the select handler.
                                        field = new LorvaraListCheckObject { cellType = FormListViewCellType.MultiListCheckCell, Options = children };
                                        ((LorvaraListCheckObject)field).PropertyChanged += (sender1, e2) =>
                                        {
                                            if (e2.PropertyName == "Value" && CheckCampoifReload(missingField.Id))
                                            {
                                                RicaricaCampi();
                                            }
                                            else if (e2.PropertyName == "Value")
                                            {
                                                LorvaraListCheckObject current_column = (LorvaraListCheckObject)sender1;
                                                if (current_column.Loaded)
                                                {
                                                    if (current_column.Value != null)
                                                    {
                                                        if (Vettore.ContainsKey(missingField.Id))
                                                        {
                                                            if (current_column.Value != Vettore[missingField.Id])
                                                            {
                                                                Device.BeginInvokeOnMainThread(() => {
                                                                    FormListView.ReloadListView(true);
                                                                });
                                                                Vettore[missingField.Id] = current_column.Value;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Device.BeginInvokeOnMainThread(() => {
                                                                FormListView.ReloadListView(true);
                                                            });
                                                            Vettore.Add(missingField.Id, current_column.Value);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    current_column.Loaded = true;
                                                }
                                            }
                                        };
                                        // Set once any multiselect row is built and never reset in
                                        // this class.
                                        CanShowPopup = true;
                                        break;
                                    }
                            // A pair of numeric inputs labelled "Da:" and "A:". Each side is
                            // prefilled only when its stored value is not blank.
                            case "range": {
                                        field = new LorvaraRangeObject { FirstLabelText = "Da:", SecondLabelText = "A:", KeyboardType = Keyboard.Numeric };
                                        if (string.IsNullOrWhiteSpace(missingField.AnswerStartingValue) == false) {
                                            ((ILorvaraRangeItem)field).FirstValue = missingField.AnswerStartingValue;
                                        }
                                        if (string.IsNullOrWhiteSpace(missingField.AnswerEndingValue) == false) {
                                            ((ILorvaraRangeItem)field).SecondValue = missingField.AnswerEndingValue;
                                        }
                                        break;
                                    }
                            // "data" and "native-data" both produce the same date row.
                            case "data":
                            case "native-data": {
                                        field = new LorvaraDateObject { PlaceHolder = "Seleziona una data..." };
                                        if (string.IsNullOrWhiteSpace(missingField.Answer) == false) {
                                            field.Value = missingField.Answer;
                                        }
                                        break;

                                    }
                            // A single-file picker. A saved answer is shown as a file box with its
                            // Filename; otherwise one empty box is offered for picking a file.
                            case "file": {
                                        TaggedFilePicker filePicker = new TaggedFilePicker(FieldType.File, true) {
                                            Title = missingField.Name,
                                            Tag = $"campo_{missingField.Id}"
                                        };
                                        if (string.IsNullOrWhiteSpace(missingField.Answer) == false) {
                                            filePicker.AddNewFileBoxView(missingField.Answer, missingField.Filename);
                                        } else {
                                            filePicker.AddNewFileBoxView(null, null);
                                        }
                                        LorvaraCustomViewObject viewObj = new LorvaraCustomViewObject() { CustomView = filePicker };
                                        // Refreshes the surrounding cell whenever the picker's
                                        // content changes, so an added or removed file box is
                                        // reflected in the list.
                                        filePicker.ContentChanged += (sender1, e) => {
                                            viewObj.UpdateCell();
                                        };
                                        // Registering the picker queues it for the upload phase
                                        // that runs after the save succeeds.
                                        fileFields.Add(filePicker);
                                        field = viewObj;
                                        break;
                                    }
                            // A multi-file picker gets one box per saved answer, paired with
                            // Filenames by index. The try skips any index that fails, so with 3
                            // answers and 2 filenames only 2 boxes are shown. One empty box is
                            // always appended after them for a new file.
                            case "multifile": {
                                        TaggedFilePicker filePicker = new TaggedFilePicker(FieldType.MultiFile, true) {
                                            Title = missingField.Name,
                                            Tag = $"campo_{missingField.Id}",
                                        };
                                        if (missingField.Answers != null && missingField.Filenames != null) {
                                            for (int j = 0; j < missingField.Answers.Count; j++) {
                                                try {
                                                    filePicker.AddNewFileBoxView(missingField.Answers[j], missingField.Filenames[j]);
                                                } catch {
                                                }
                                            }
                                        }
                                        filePicker.AddNewFileBoxView(null, null);
                                        LorvaraCustomViewObject viewObj = new LorvaraCustomViewObject() { CustomView = filePicker };
                                        filePicker.ContentChanged += (sender1, e) => {
                                            viewObj.UpdateCell();
                                        };
                                        fileFields.Add(filePicker);
                                        field = viewObj;

                                        break;
                                    }
                            // A privacy view added as a custom row; it does not go into
                            // fileFields.
                            case "privacy": {
                                        PrivacyView formPicker = new PrivacyView();
                                        field = new LorvaraCustomViewObject() { CustomView = formPicker };
                                        break;
                                    }
                            // A signature pad 150 units high, titled and tagged like other fields.
                            // It is added to fileFields so its drawing goes through the upload
                            // phase.
                            case "signature": {
                                        DrowPad _signatureView = new DrowPad();
                                        _signatureView.HeightRequest = 150;
                                        _signatureView.Title = missingField.Name;
                                        _signatureView.Value = "Signature";
                                        _signatureView.Tag = $"campo_{missingField.Id}";
                                        field = new LorvaraCustomViewObject() { CustomView = _signatureView };
                                        fileFields.Add(_signatureView);

                                        break;
                                    }
                            default:
                                continue;
                        }
                        // Shared setup for every row built above. The tag campo_{Id} is what
                        // RicaricaCampi and GetItemByTag use. The row counts as required only when
                        // IsRequired is exactly "1".
                        ILorvaraListViewItem field_to_add = field;
                        
                        field_to_add.Tag = $"campo_{missingField.Id}";
                        field_to_add.Text = missingField.Name;
                        field_to_add.IsNecessary = missingField.IsRequired == "1";
                        field_to_add.NecessaryLabel = Strings.Get("FieldRequired");

                        // A field with Hide == true starts invisible and stays so until
                        // RicaricaCampi finds a matching rule for it.
                        if (missingField.Hide != null && missingField.Hide == true) {
                            field_to_add.IsVisible = false;
                        }
                        FormListView.AddToForm(field_to_add);
                    } catch(Exception) {

                    }
                }
            }
            // A section without a title holds the button row below the fields.
            FormListView.AddSection();
            // Two equal star columns hold Cancel on the left and Save on the right in a single
            // auto-height row.
            Grid buttonGrid = new Grid {
                VerticalOptions = LayoutOptions.End,
                ColumnSpacing = 10,
                Padding = new Thickness(10)
            };
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.Children.Add(DismissButton, 0, 0);
            buttonGrid.Children.Add(SubmitButton, 1, 0);
            // After the buttons are added, the list is rendered, and clearing IsLoading ends the
            // loading state that began before the fetch.
            FormListView.AddCustomView(null, buttonGrid, false);
            FormListView.ReloadListView();
            IsLoading = false;
        }

        /// <summary>
        /// Returns true only when some rule has campo equal to the given id and a non-empty campi
        /// list. With the rules [{campo "5", campi ["7"]}], id "5" gives true and id "6" gives
        /// false.
        /// </summary>
        private bool CheckCampoifReload(string id_campo)
        {
            if (ValoriCondizionaliCampi == null || ValoriCondizionaliCampi.Count == 0)
                return false;
            foreach (ValoreCondizionaleCampo covale_condizionale_campo in ValoriCondizionaliCampi)
            {
                if (covale_condizionale_campo.campo == id_campo)
                {
                    if (covale_condizionale_campo.campi != null && covale_condizionale_campo.campi.Count > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works in two passes. First it collects the ids to reveal from every rule whose source
        /// field's current value matches. Then it walks the fields flagged Hide, showing those
        /// collected and hiding the rest, and reloads the list only if something changed.
        /// </summary>
        private void RicaricaCampi()
        {
            List<string> campi_mostrati = new List<string>();
            if (ValoriCondizionaliCampi == null || ValoriCondizionaliCampi.Count == 0)
                return;
            // Form values are keyed by row tag, so a rule's source field is found as "campo_" plus
            // its campo; empty values never match any rule.
            Dictionary<string, string> valori_form = FormListView.GetAllValues();
            foreach (KeyValuePair<string, string> valore in valori_form)
            {
                if (!string.IsNullOrEmpty(valore.Value))
                {
                    foreach (ValoreCondizionaleCampo covale_condizionale_campo in ValoriCondizionaliCampi)
                    {
                        if (valore.Key == "campo_" + covale_condizionale_campo.campo)
                        {
                            // A rule matches if the value equals valore, contains valore followed
                            // by ",", or contains ", " followed by valore, which covers
                            // multiselect values joined by commas. Example: with value "A, B",
                            // valore "A" matches through "A," and valore "B" through ", B".
                            if (valore.Value == covale_condizionale_campo.valore ||
                                valore.Value.IndexOf(covale_condizionale_campo.valore + ",") != -1 ||
                                valore.Value.IndexOf(", " + covale_condizionale_campo.valore) != -1)
                            {
                                if (covale_condizionale_campo.campi != null && covale_condizionale_campo.campi.Count > 0)
                                {
                                    foreach (string campo in covale_condizionale_campo.campi)
                                    {
                                        campi_mostrati.Add(campo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Set only when some row's visibility actually changes, which avoids a reload when
            // nothing moved.
            bool reload = false;

            foreach (MissingField campo in CurrentCliente.RegistrationFields)
            {
                // Only fields with Hide == true are managed here. Fields whose Hide is null or
                // false stay visible and are never hidden by rules.
                if (campo.Hide != null)
                {
                    if (campo.Hide == true)
                    {
                        bool visibile = false;
                        ILorvaraListViewItem campo_form = FormListView.GetItemByTag("campo_" + campo.Id);
                        // Fields with no form row, such as unknown types skipped by LoadView, are
                        // ignored.
                        if (campo_form == null)
                        {
                            continue;
                        }
                        ILorvaraListViewItem intestazione_form = FormListView.GetItemByTag("intestazione_" + campo.Id);
                        ILorvaraListViewItem intestazione_big_form = FormListView.GetItemByTag("intestazione_big_" + campo.Id);
                        if (campi_mostrati != null && campi_mostrati.Count > 0)
                        {
                            foreach (string campo_id in campi_mostrati)
                            {
                                if (campo_id == campo.Id)
                                {
                                    visibile = true;
                                    // Shows and enables a listed field and its headers only if it
                                    // is hidden now, so an already visible field causes no reload.
                                    if (campo_form.IsVisible == false)
                                    {
                                        campo_form.IsVisible = true;
                                        campo_form.IsEnabled = true;
                                        if (intestazione_form != null)
                                        {
                                            intestazione_form.IsVisible = true;
                                        }
                                        if (intestazione_big_form != null)
                                        {
                                            intestazione_big_form.IsVisible = true;
                                        }
                                        reload = true;
                                    }
                                }
                            }
                        }
                        // A hidden-by-default field that no matching rule lists is hidden,
                        // disabled and has its Value cleared, together with its headers.
                        if (visibile == false)
                        {
                            if (campo_form.IsVisible == true)
                            {
                                campo_form.IsVisible = false;
                                campo_form.IsEnabled = false;
                                campo_form.Value = null;
                                if (intestazione_form != null)
                                {
                                    intestazione_form.IsVisible = false;
                                }
                                if (intestazione_big_form != null)
                                {
                                    intestazione_big_form.IsVisible = false;
                                }
                                reload = true;
                            }
                        }
                    }
                }
            }
            if (reload)
            {
                // One reload is queued after every change has been applied, rather than one per
                // field.
                Device.BeginInvokeOnMainThread(() => {
                    FormListView.ReloadListView(true);
                });
            }
        }

        /// <summary>
        /// Runs in two phases. With sendFields true, it posts every form value with save_data and,
        /// on success, calls itself with false. With false, it handles fileFields[0] on each call:
        /// it posts deleted filenames if there are any, then uploads the picker's first file and
        /// calls itself again, or removes the picker once it has no file left. When the list is
        /// empty, it shows success, pops the page and refreshes PrevPage. A picker stays at the
        /// head of the list across successful uploads, and GetDeletedFields is called again on each
        /// pass.
        /// </summary>
        async void _submitMissingField(bool sendFields) {
            IsLoading = true;
            if (sendFields) {
                // Values are read at submit time, keyed by row tag, and sent as the JSON body. The
                // query carries the action, the activity and the current customer id.
                Dictionary<string, string> values = FormListView.GetAllValues();
                HttpHelper helper = new HttpHelper();
                helper.JsonPost<SaveCustomerHttpResponse>("api_azienda_new_customer.php", new Dictionary<string, string> {
                    { "action", "save_data" },
                    { "selected_activity_id", SelectedActivityId },
                    { "id_cliente", CurrentCliente.id },
                }, values, null);
                helper.OnResult += async(sender, e) => {
                    HttpHelperEventArgs<SaveCustomerHttpResponse> args = e as HttpHelperEventArgs<SaveCustomerHttpResponse>;
                    SaveCustomerHttpResponse response = args.response;
                    if (response.Success == 1) {
                        // Storing the returned id makes every later file upload refer to the saved
                        // customer.
                        CurrentCliente.id = response.id_cliente;
                        _submitMissingField(false);
                    } else {
                        // This branch clears Prometheus.AppIsLoading, which is also the page's
                        // IsLoading.
                        Prometheus.AppIsLoading = false;

                        // An empty Error string shows a generic message; any other string is shown
                        // as the server's text.
                        if (response.Error == "") {
                            await Prometheus.DisplayUnknownError();
                        } else {
                            await Prometheus.DisplayError(response.Error);
                        }
                    }
                };

                // On a transport error, loading is cleared and a generic error is shown without
                // awaiting it.
                helper.OnError += (sender, e) => {
                    IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            } else {
                // With no pickers left, or none ever registered, control goes straight to the
                // success branch.
                if (fileFields != null && fileFields.Count > 0) {
                    //Invio i campi per il documento, una volta ricevuta la risposta elimino
                    //il campo ed invio il record successivo
                    try {

                        HttpHelper helper = new HttpHelper();

                        ITaggedFileField obj = (ITaggedFileField)fileFields[0];
                        //Elimino i campi
                        string filenames = obj.GetDeletedFields();
                        // Deleted filenames for this picker are posted under its tag with
                        // modify_files. No result handler is attached to that request, and the 100
                        // ms delay pauses before the upload continues.
                        if (filenames != null) {
                            new HttpHelper().JsonPost<SaveCustomerHttpResponse>("api_azienda_new_customer.php", new Dictionary<string, string> {
                                { "action", "modify_files" },
                            }, new Dictionary<string, string> {
                                {"filenames", filenames },
                                { "id_campo", obj.Tag }
                            }, null);
                            await Task.Delay(100);
                        }
                        // The default pair has a null Value. If getFirstFile throws, it stays
                        // default, so the picker is treated as having no file left.
                        KeyValuePair<string, global::Valsaria.Utils.FileByteStream> fileStream = default(KeyValuePair<string, global::Valsaria.Utils.FileByteStream>);
                        try {

                            fileStream = obj.getFirstFile();
                        } catch { }
                        //Prendo la prima evidenza
                        if (fileStream.Value != null) {
                            //Invio i dati

                            Dictionary<string, string> body = new Dictionary<string, string> {
                                { "action", "save_file" },
                                { "id_campo", obj.Tag },
                                { "id_cliente", CurrentCliente.id },
                                { "selected_activity_id", SelectedActivityId }
                            };
                            // The email from its fixed row goes with each file upload when the
                            // form has it.
                            Dictionary<string, string> values = FormListView.GetAllValues();
                            if (values.ContainsKey("email")) {
                                body["email"] = values["email"];
                            }

                            // A multipart post of one file with the body above. Success stores the
                            // returned id and goes round again on the same picker.
                            helper.MultipartPost<SaveCustomerHttpResponse>("api_azienda_new_customer.php", body, fileStream, null);
                            helper.OnResult += async(sender, e) => {
                                HttpHelperEventArgs<SaveCustomerHttpResponse> args = e as HttpHelperEventArgs<SaveCustomerHttpResponse>;
                                SaveCustomerHttpResponse response = args.response;
                                if (response.Success == 1) {
                                    CurrentCliente.id = response.id_cliente;
                                    _submitMissingField(false);
                                } else {
                                    IsLoading = false;
                                    if (response.Error == "") {
                                        await Prometheus.DisplayUnknownError();
                                    } else {
                                        await Prometheus.DisplayError(response.Error);
                                    }
                                }
                            };

                            helper.OnError += (sender, e) => {
                                IsLoading = false;
                                Prometheus.DisplayUnknownError(e);
                            };
                        } else {
                            // Removing the head picker and calling again moves the loop to the
                            // next picker. When none remain, the success branch runs.
                            fileFields.Remove((ITaggedField)obj);
                            _submitMissingField(false);
                        }
                    } catch (Exception ex) {
                        IsLoading = false;
                        await Prometheus.DisplayUnknownError(ex);
                    }
                } else {
                    IsLoading = false;
                    AlertKind alertKind = AlertKind.Success;

                    // The success alert is awaited, so the user dismisses it before the page is
                    // popped.
                    await Prometheus.DisplayAlert(global::Valsaria.Resources.Strings.Get("Great"), global::Prometheus.Resources.Strings.Get("Success"), global::Valsaria.Resources.Strings.Get("Close"), alertKind);

                    //reload data
                    ControllerPage.PopBack(true);

                    // The previous list receives the new customer's id before it refreshes.
                    if (PrevPage != null) {
                        PrevPage.CustomerCreatedId = CurrentCliente.id;
                        PrevPage.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Submitting with a required field missing shows an error and sends nothing; otherwise the
        /// save starts in its first phase.
        /// </summary>
        void Submit_Clicked(System.Object sender, System.EventArgs args) {
            if (FormListView.CheckFields() == false) {
                Prometheus.DisplayError(global::Valsaria.Resources.Strings.Get("RequiredFieldsError"));
                return;
            }
            _submitMissingField(true);
        }
        /// <summary>
        /// Asks for confirmation, and only a "Yes" answer leaves the page, discarding the form.
        /// </summary>
        private async void Cancel_Clicked(System.Object sender, System.EventArgs args) {

            bool risp = await Prometheus.DisplayAlert(global::Valsaria.Resources.Strings.Get("Cancel"), "Vuoi annullare l'inserimento di questo cliente?", global::Valsaria.Resources.Strings.Get("Yes"), global::Valsaria.Resources.Strings.Get("No"), AlertKind.Generic);
            if (risp) {
                ControllerPage.PopBack(true);
            }
        }
        /// <summary>
        /// Loads the form only on the first appearance, using the loaded flag, so returning to the
        /// page keeps what has been entered.
        /// </summary>
        void Page_Appearing(System.Object sender, System.EventArgs args) {
            if (loaded == false) {

                loaded = true;
                LoadData();
            }
        }
    }
}
