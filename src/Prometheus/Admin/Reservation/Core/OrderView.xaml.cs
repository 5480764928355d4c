/*
 * Builds the read-only detail panel for one reservation in code, inside a content view whose named
 * containers and labels come from the XAML part of the class. The constructor stores the
 * reservation and the hosting page, then calls LoadView once. LoadView fills FieldStack with the
 * delivery block, the customer name and each form field, fills OpzioniStack with the chosen
 * options, and sets the request date, coupon, paybond, inserted-by and modified-by labels. Several
 * rows get tap handlers that open the customer sheet, a file link, the dialer, a maps app or a
 * modal field editor. The parent page is kept only so it can be refreshed after that editor
 * closes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.Admin.Reservation.Core
{
    public partial class OrderView : ContentView
    {
        /// <summary>
        /// Reservation that every part of LoadView reads. It is set once in the constructor before
        /// LoadView runs. A null value makes LoadView return without building anything.
        /// </summary>
        private Reservation CurrentPrenotazione { get; set;}
        /// <summary>
        /// Hosting page, kept only so the field-editor modal can ask it to reload through
        /// IRefreshablePage when the modal closes. It may be null, in which case no refresh
        /// happens.
        /// </summary>
        private Page _parentPage { get; set;}

        /// <summary>
        /// Order matters here. InitializeComponent creates the XAML-named elements that LoadView
        /// writes to (FieldStack, OpzioniStack, and the date, coupon, paybond and audit labels), so
        /// it must run first. Both fields must also be assigned before LoadView reads them.
        /// </summary>
        public OrderView(Reservation currentRes, Page parentPage)
        {
            InitializeComponent();
            this.CurrentPrenotazione = currentRes;
            this._parentPage = parentPage;
            this.LoadView();
        }

        /// <summary>
        /// Rebuilds the panel from CurrentPrenotazione in a fixed top-to-bottom order: delivery
        /// block (depending on consegna), customer name, form fields with an optional edit link,
        /// options, then the XAML labels. Each row is a StackLayout with 25-unit side padding,
        /// holding a small bold title label above a larger regular value label. Fonts are picked
        /// per platform: a font name on iOS, an asset path with a #family suffix on Android, and
        /// null (the default font) elsewhere.
        /// </summary>
        private void LoadView()
        {
            // Without a reservation nothing is cleared or built, so the view keeps whatever the
            // XAML declares.
            if(this.CurrentPrenotazione == null) { return; }

            // Clearing first keeps a repeated build from appending a second copy of every row.
            // Only FieldStack is cleared here; OpzioniStack is cleared later, and only when there
            // are options.
            FieldStack.Children.Clear();
            FieldStack.IsVisible = true;

            // consegna selects the delivery block: 1 shows the date and the full recipient
            // address, 2 shows only a single heading label, and any other value adds no delivery
            // block at all.
            if(this.CurrentPrenotazione.consegna == 1){

                var mainDeliveryStack = new StackLayout(){
                    Padding = 0
                };

                var deliveryStack = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var dataConsegna = "";
                // If data_consegna is null or cannot be parsed, the exception is swallowed and
                // dataConsegna stays empty. The label then shows only the localized prefix. A
                // parsed value is shown as day/month/year followed by 24-hour hours:minutes.
                try{
                    dataConsegna = DateTime.Parse(this.CurrentPrenotazione.data_consegna).ToString("dd/MM/yyyy HH:mm");
                }catch(Exception e){
                }
                var dataConsegnaLbl = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("DATACONSEGNA") + dataConsegna,
                    FontSize = 16,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };

                // A half-unit-high gray strip used as the separator under the delivery block,
                // inset 25 units on both sides and 15 above and below.
                var linea1Stack = new StackLayout(){
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Gray,
                    HeightRequest = .5,
                    Margin = new Thickness(25, 15, 25, 15)
                };


                var estremiConsegnaStack = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                // Each address part below follows the same pattern: an orange title from the
                // localized string table and a dark value taken directly from the reservation. The
                // value is shown even when it is empty.
                var nominativoConsegnaTxt = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("NOMINATIVO"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var nominativoConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.destinatario_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };

                var stkIndirizzoConsegna = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var indirizzoConsegna = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("INDIRIZZO"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var indirizzoConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.indirizzo_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };


                var stkCapConsegna = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var capConsegna = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("CAP"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var capConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.cap_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };

                var stkComuneConsegna = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var comuneConsegna = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("COMUNE"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var comuneConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.comune_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };


                var stkProvinciaConsegna = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var provinciaConsegna = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("PROVINCIA"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var provinciaConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.provincia_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };

                var stkNazioneConsegna = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var nazioneConsegna = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("NAZIONE"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var nazioneConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.nazione_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };

                var stkNoteConsegna = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var noteConsegna = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("NOTE"),
                    FontSize = 12,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };
                var noteConsegnaVal = new Label(){
                    TextColor = Color.FromHex("#0f0f0f"),
                    Text = this.CurrentPrenotazione.note_consegna,
                    FontSize = 15,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                };

                // The date row is added only when data_consegna differs from the all-zero
                // timestamp. The string is compared as it is, so a null or blank value still
                // passes this check and shows the bare prefix.
                if(this.CurrentPrenotazione.data_consegna != "0000-00-00 00:00:00"){

                    deliveryStack.Children.Add(dataConsegnaLbl);

                    mainDeliveryStack.Children.Add(deliveryStack);
                }

                // Rows are added in a fixed order (recipient, address, postal code, town,
                // province, country, notes), followed by the separator. The whole block then goes
                // into FieldStack.
                estremiConsegnaStack.Children.Add(nominativoConsegnaTxt);
                estremiConsegnaStack.Children.Add(nominativoConsegnaVal);
                mainDeliveryStack.Children.Add(estremiConsegnaStack);

                stkIndirizzoConsegna.Children.Add(indirizzoConsegna);
                stkIndirizzoConsegna.Children.Add(indirizzoConsegnaVal);
                mainDeliveryStack.Children.Add(stkIndirizzoConsegna);

                stkCapConsegna.Children.Add(capConsegna);
                stkCapConsegna.Children.Add(capConsegnaVal);
                mainDeliveryStack.Children.Add(stkCapConsegna);

                stkComuneConsegna.Children.Add(comuneConsegna);
                stkComuneConsegna.Children.Add(comuneConsegnaVal);
                mainDeliveryStack.Children.Add(stkComuneConsegna);

                stkProvinciaConsegna.Children.Add(provinciaConsegna);
                stkProvinciaConsegna.Children.Add(provinciaConsegnaVal);
                mainDeliveryStack.Children.Add(stkProvinciaConsegna);

                stkNazioneConsegna.Children.Add(nazioneConsegna);
                stkNazioneConsegna.Children.Add(nazioneConsegnaVal);
                mainDeliveryStack.Children.Add(stkNazioneConsegna);

                stkNoteConsegna.Children.Add(noteConsegna);
                stkNoteConsegna.Children.Add(noteConsegnaVal);
                mainDeliveryStack.Children.Add(stkNoteConsegna);
                

                mainDeliveryStack.Children.Add(linea1Stack);

                FieldStack.Children.Add(mainDeliveryStack);
                FieldStack.IsVisible = true;

            }else if(this.CurrentPrenotazione.consegna == 2){
                // consegna 2 gets only the localized heading, with no date or address. Its
                // separator spans the full width because its horizontal margin is zero.
                var mainDeliveryStack2 = new StackLayout(){
                    Padding = 0
                };

                var deliveryStack2 = new StackLayout(){
                    Padding = new Thickness(25, 1),
                    Spacing = 1
                };

                var dataConsegnaLbl2 = new Label(){
                    TextColor = Color.FromHex("#e3780c"),
                    Text = global::Prometheus.Resources.Strings.Get("DATACONSEGNARITIRO"),
                    FontSize = 16,
                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                };

                var linea1Stack2 = new StackLayout(){
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Gray,
                    HeightRequest = .5,
                    Margin = new Thickness(0, 15, 0, 15)
                };

                deliveryStack2.Children.Add(dataConsegnaLbl2);

                mainDeliveryStack2.Children.Add(deliveryStack2);
                mainDeliveryStack2.Children.Add(linea1Stack2);

                FieldStack.Children.Add(mainDeliveryStack2);
                FieldStack.IsVisible = true;

            }

            // The customer block is built for every reservation, whatever the value of consegna.
            var customerStack = new StackLayout(){
                Padding = 0
            };

            var customerNameStack = new StackLayout(){
                Padding = new Thickness(25, 1),
                Spacing = 1
            };

            var customerTitle = new Label(){
                TextColor = Color.FromHex("#0f0f0f"),
                Text = "nominativo".ToUpper(),
                FontSize = 12,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
            };
            var customerNameLbl = new Label(){
                TextColor = Color.FromHex("#008a10"),
                Text = this.CurrentPrenotazione.ClienteNome,
                FontSize = 15,
                FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
            };

            // Tapping the green name opens the customer's detail page through the app's navigation
            // controller, but only when iscritto is set. With no iscritto the tap does nothing.
            var lsi = new TapGestureRecognizer();
                lsi.Tapped += (s,e) => {
                    if(this.CurrentPrenotazione.iscritto != null){
                        var vwScheda = new global::Prometheus.Admin.Customers.CustomerDetailPage(this.CurrentPrenotazione.iscritto);
                        global::Prometheus.Navigation.ControllerPage.PushNewPage(vwScheda);
                    }
                };
                customerNameLbl.GestureRecognizers.Add(lsi);

            customerNameStack.Children.Add(customerTitle);
            customerNameStack.Children.Add(customerNameLbl);

            customerStack.Children.Add(customerNameStack);

            FieldStack.Children.Add(customerStack);

            // Form fields are processed in two passes over campi. The first pass joins the address
            // parts into one string, and the second builds one row per field. The first pass must
            // finish first, because the map tap handlers created in the second pass capture the
            // finished string.
            if(this.CurrentPrenotazione.campi != null && this.CurrentPrenotazione.campi.Count > 0){

                // Address parts are joined with single spaces, in the order the fields appear in
                // campi, skipping null or empty answers. Example: indirizzo "A 1", citta "B" and
                // an empty provincia give "A 1 B".
                string indirizzo_completo = "";

                foreach(var field in this.CurrentPrenotazione.campi){
                    if(field.campo_logico == "indirizzo" && !string.IsNullOrEmpty(field.risposta)){
                        if(indirizzo_completo == ""){
                            indirizzo_completo += field.risposta;
                        }else{
                            indirizzo_completo += " " + field.risposta;
                        }
                    }

                    if(field.campo_logico == "citta" && !string.IsNullOrEmpty(field.risposta)){
                        if(indirizzo_completo == ""){
                            indirizzo_completo += field.risposta;
                        }else{
                            indirizzo_completo += " " + field.risposta;
                        }
                    }

                    if(field.campo_logico == "provincia" && !string.IsNullOrEmpty(field.risposta)){
                        if(indirizzo_completo == ""){
                            indirizzo_completo += field.risposta;
                        }else{
                            indirizzo_completo += " " + field.risposta;
                        }
                    }
                }


                // Each field gets an outer stack and an inner row stack for its title and value.
                // It also gets a separate files stack, which is used only when the field has files
                // to list.
                foreach(var field in this.CurrentPrenotazione.campi){

                    var mainFieldStack = new StackLayout(){
                        Padding = 0
                    };

                    var fieldStack = new StackLayout(){
                        Padding = new Thickness(25, 1),
                        Spacing = 1
                    };

                    var filesStack = new StackLayout(){
                        Padding = new Thickness(25, 1),
                        Spacing = 1
                    };


                    // The field's campo text, uppercased, becomes the row title.
                    var fieldTitle = new Label(){
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = field.campo.ToUpper(),
                        FontSize = 12,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                    };

                    // canAdd stays true unless the field is a file or multifile type with at least
                    // one file; in that case the file list replaces the plain value label. A file
                    // field with no files therefore falls back to its answer text, or " - ".
                    var canAdd = true;

                    if(field.tipo == "file" || field.tipo == "multifile"){
                        if(field.files != null && field.files.Count > 0){
                            canAdd = false;
                            foreach(var file in field.files)
                            {
                                var fileValue = new Label(){
                                    TextColor = Color.FromHex("#303030"),
                                    Text = file.valore,
                                    FontSize = 15,
                                    FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                                };

                                // Each file label opens its path as a URI with the system handler.
                                // A malformed path, or a failure while opening it, is caught and
                                // passed to the app's generic error display rather than leaving
                                // the tap handler.
                                var tapGestureRecognizer = new TapGestureRecognizer();
                                tapGestureRecognizer.Tapped += (s, args) => {

                                    try{
                                        Device.OpenUri(new Uri(file.path));
                                    }catch(Exception e){
                                        Prometheus.DisplayUnknownError(e);
                                    }

                                };
                                fileValue.GestureRecognizers.Add(tapGestureRecognizer);

                                filesStack.Children.Add(fileValue);
                            }
                        }

                    }

                    // Date answers are reformatted to day/month/year and written back into
                    // field.risposta, so the reservation model itself holds the formatted text
                    // afterwards. An answer that cannot be parsed is left unchanged.
                    if(field.tipo == "data" || field.tipo == "native-data"){
                        try{
                            var converted = DateTime.Parse(field.risposta);
                            field.risposta = converted.ToString("dd/MM/yyyy");
                        }catch(Exception e){}
                    }

                    // Null, empty or whitespace-only answers display as " - ". field.risposta
                    // itself is not changed.
                    var fieldVal = field.risposta;
                    if(string.IsNullOrWhiteSpace(field.risposta)){
                        fieldVal = " - ";
                    }

                    var fieldValue = new Label(){
                        TextColor = Color.FromHex("#303030"),
                        Text = fieldVal,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                    };

                    fieldStack.Children.Add(fieldTitle);

                    if(canAdd){
                        fieldStack.Children.Add(fieldValue);
                    }else{
                        fieldStack.Children.Add(filesStack);
                    }

                    mainFieldStack.Children.Add(fieldStack);

                    // For phone fields the whole row becomes tappable and launches the dialer with
                    // the raw answer appended to "tel:".
                    if(field.campo_logico == "telefono"){
                        var tg = new TapGestureRecognizer();
                        tg.Tapped += async (s1, args) =>
                        {
                            await Xamarin.Essentials.Launcher.OpenAsync("tel:" + field.risposta);
                        };
                        tg.NumberOfTapsRequired = 1;
                        fieldStack.GestureRecognizers.Add(tg);
                    }

                    // Each of the three address rows gets its own tap handler that opens the
                    // joined address in a maps app, with spaces turned into plus signs. iOS gets
                    // an Apple Maps query and Android gets a geo URI; other platforms do nothing.
                    // Example: "A 1 B" becomes q=A+1+B. No handler is added when no address part
                    // had an answer.
                    if(field.campo_logico == "indirizzo" || field.campo_logico == "citta" || field.campo_logico == "provincia"){
                        if(indirizzo_completo != ""){
                            var tg = new TapGestureRecognizer();
                            tg.Tapped += async (s1, args) =>
                            {
                                if(Device.RuntimePlatform == "iOS"){
                                    await Xamarin.Essentials.Launcher.OpenAsync("http://maps.apple.com/?q=" + indirizzo_completo.Replace(" ", "+"));
                                }else if(Device.RuntimePlatform == "Android"){
                                    await Xamarin.Essentials.Launcher.OpenAsync("geo:0,0?q=" + indirizzo_completo.Replace(" ", "+"));
                                }
                            };
                            tg.NumberOfTapsRequired = 1;
                            fieldStack.GestureRecognizers.Add(tg);
                        }
                    }

                    FieldStack.Children.Add(mainFieldStack);
                    FieldStack.IsVisible = true;

                }


                // can_edit_campi adds a red edit link after the fields. The link appears only when
                // the reservation has at least one field, because it is built inside the campi
                // branch.
                if(this.CurrentPrenotazione.can_edit_campi){

                    var modStack = new StackLayout(){
                        Padding = new Thickness(25, 5,0,15),
                        Spacing = 1
                    };

                    var lblMod = new Label(){
                        TextColor = Color.Red,
                        Text = "Modifica Campi \uf14b",
                        FontSize = 14,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "FontAwesome" : (Device.RuntimePlatform == "Android" ? "Fonts/FontAwesome.ttf#FontAwesome" : null),
                    };

                    modStack.Children.Add(lblMod);

                    var modTap = new TapGestureRecognizer();
                    // Opens the field editor as a modal. CartUserFieldPage receives the editable
                    // field definitions and their conditional values, and GetParams passes the
                    // order id, the customer id and edit set to 1.
                    modTap.Tapped += async (s1, args) =>
                    {

                         var cupv = new global::Prometheus.FirstTheme.Product.CartUserFieldPage(this.CurrentPrenotazione.campi_edit, this.CurrentPrenotazione.valori_condizionali_campi_edit);
                         cupv.GetParams = new Dictionary<string, string>()
                         {
                             {"id_order", this.CurrentPrenotazione.id},
                             {"selected_customer_id", this.CurrentPrenotazione.id_cliente},
                             {"edit", "1"}
                         };
                         cupv.isModal = true;
                        // When the modal closes, the parent page reloads if it implements
                        // IRefreshablePage. Other pages, or a null parent, are left as they are.
                        cupv.OnModalClosed += (sender2, e2) =>
                        {
                            if(_parentPage != null)
                            {
                                if (_parentPage is IRefreshablePage)
                                {
                                    ((IRefreshablePage)_parentPage).Refresh();
                                }
                            }
                        };

                         var navPage = new Valsaria.UI.Pages.NavigationPage(cupv)
                         {
                             BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0],
                             BarTextColor = global::Prometheus.Core.Configs.TextColors[0]
                         };
                         // The Chiudi toolbar item undoes the setup below in reverse order on the
                         // main thread: it first clears the custom controller page, then closes
                         // the modal.
                         navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", delegate
                         {
                             Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                             {
                                 global::Prometheus.Navigation.ControllerPage.ResetCustomControllerPage();
                                 global::Prometheus.Navigation.ControllerPage.CloseModalPage();
                             });
                         }));
                         // The modal is opened first and only then registered as the custom
                         // controller page. The close button relies on resetting that registration
                         // before it closes the modal.
                         await global::Prometheus.Navigation.ControllerPage.OpenModalPageAsync(navPage);
                         global::Prometheus.Navigation.ControllerPage.SetCustomControllerPage(navPage);


                    };
                    modTap.NumberOfTapsRequired = 1;
                    modStack.GestureRecognizers.Add(modTap);


                    FieldStack.Children.Add(modStack);

                }

            }

            // Options go into the separate OpzioniStack. It is cleared, filled and shown only when
            // there are options, and hidden otherwise.
            if(this.CurrentPrenotazione.opzioni != null && this.CurrentPrenotazione.opzioni.Count > 0){

                this.OpzioniStack.Children.Clear();

                foreach(var opt in this.CurrentPrenotazione.opzioni){

                    var mainOptionStack = new StackLayout(){
                        Padding = 0
                    };

                    var optionStack = new StackLayout(){
                        Padding = new Thickness(25, 1),
                        Spacing = 1
                    };


                    var optionTitle = new Label(){
                        TextColor = Color.FromHex("#0f0f0f"),
                        Text = opt.opzione.ToUpper(),
                        FontSize = 12,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
                    };

                    var optVal = opt.valore;
                    if(string.IsNullOrWhiteSpace(opt.valore)){
                        optVal = " - ";
                    }


                    // A positive price is appended after the value text. Example: value "Large"
                    // with price 5 gives "Large- " followed by NumberFormat's output for 5. A zero
                    // or negative price adds nothing.
                    if(opt.prezzo > 0){
                        optVal += "- " + Prometheus.NumberFormat(opt.prezzo, true);
                    }

                    var optValue = new Label(){
                        TextColor = Color.FromHex("#303030"),
                        Text = optVal,
                        FontSize = 15,
                        FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
                    };

                    optionStack.Children.Add(optionTitle);
                    optionStack.Children.Add(optValue);

                    mainOptionStack.Children.Add(optionStack);


                    OpzioniStack.Children.Add(mainOptionStack);
                    OpzioniStack.IsVisible = true;
                    

                }

            }else{

                OpzioniStack.IsVisible = false;
            }

            // The request date shows ParsedDataRichiesta exactly as the reservation provides it;
            // no parsing happens here.
            DateLbl.Text = "Data richiesta".ToUpper();
            DateLabel.Text = this.CurrentPrenotazione.ParsedDataRichiesta;

            // The coupon and paybond rows are made visible only when their value is non-blank.
            // Otherwise their visibility stays as the XAML sets it.
            if(!string.IsNullOrWhiteSpace(this.CurrentPrenotazione.coupon)){
                this.CouponLbl.IsVisible = true;
                this.CouponLabel.IsVisible = true;
                this.CouponLbl.Text = "COUPON ";
                this.CouponLabel.Text = this.CurrentPrenotazione.coupon;
            }
            
            if(!string.IsNullOrWhiteSpace(this.CurrentPrenotazione.paybond)){
                this.PaybondLbl.IsVisible = true;
                this.PaybondLabel.IsVisible = true;
                this.PaybondLbl.Text = "PAYBOND ";
                this.PaybondLabel.Text = this.CurrentPrenotazione.paybond;
            }

            // Builds the inserted-by text as the user name, then " il " and a short date and time.
            // If insert_by_user is null, ins starts with " il " and is still shown when the date
            // parses. If the date is blank, the zero timestamp or cannot be parsed, only the name
            // remains.
            var ins = "";
            if(this.CurrentPrenotazione.insert_by_user != null)
            {
                ins = this.CurrentPrenotazione.insert_by_user.user;
            }

            if(!string.IsNullOrWhiteSpace(this.CurrentPrenotazione.data_inserimento) && this.CurrentPrenotazione.data_inserimento != "0000-00-00 00:00:00"){
                var dateIns = "";
                try{
                    dateIns = DateTime.Parse(this.CurrentPrenotazione.data_inserimento).ToString("dd/MM/yy alle HH:mm");
                    ins += " il " + dateIns;
                }catch(Exception e){}
            }

            // The audit row becomes visible only when some name or date text was produced;
            // otherwise it keeps its XAML visibility.
            if(!string.IsNullOrWhiteSpace(ins)){
                this.InserimentoLbl.Text = "INSERITO DA";
                this.InserimentoLabel.Text = ins;
                this.StkInserimento.IsVisible = true;
            }

            // Follows the same rules as the inserted-by text, applied to last_modify_user and
            // data_modifica.
            var mod = "";
            if(this.CurrentPrenotazione.last_modify_user != null)
            {
                mod = this.CurrentPrenotazione.last_modify_user.user;
            }

            if(!string.IsNullOrWhiteSpace(this.CurrentPrenotazione.data_modifica) && this.CurrentPrenotazione.data_modifica != "0000-00-00 00:00:00"){
                var dateMod = "";
                try{
                    dateMod = DateTime.Parse(this.CurrentPrenotazione.data_modifica).ToString("dd/MM/yy alle HH:mm");
                    mod += " il " + dateMod;
                }catch(Exception e){}
            }

            if(!string.IsNullOrWhiteSpace(mod)){
                this.ModificaLbl.Text = "MODIFICATO DA";
                this.ModificaLabel.Text = mod;
                this.StkModifica.IsVisible = true;
            }


        }

        /// <summary>
        /// Builds a standalone titled row with colors chosen by the caller: a title label and a
        /// value label with 25 by 8 padding, followed by a full-width, half-unit gray separator
        /// with no margin. It adds nothing to this view itself; the caller must place the returned
        /// view.
        /// </summary>
        private View GetFieldView(string title, string value, Color titleColor, Color valueColor)
        {

         var mainStack = new StackLayout(){
            Padding = 0
         };

         var stack = new StackLayout(){
            Padding = new Thickness(25, 8),
            Spacing = 1
         };
     
         var lblTitle = new Label(){
             TextColor = titleColor,
             Text = title,
             FontSize = 12,
             FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null),
         };
         var lblValue = new Label(){
             TextColor = valueColor,
             Text = value,
             FontSize = 15,
             FontFamily = Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null),
         };


         var lineStack = new StackLayout(){
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Gray,
            HeightRequest = .5
        };

        stack.Children.Add(lblTitle);
        stack.Children.Add(lblValue);

        mainStack.Children.Add(stack);
        mainStack.Children.Add(lineStack);

        return mainStack;

        }
    }
}
