/*
 * Shows a scrollable, paged list of customers fetched from the api_azienda_clienti_v2.php endpoint
 * and turns a tapped customer into either a pick for a TaggedCustomerPicker or a menu of actions
 * such as profile, cart, orders, chat and calls. LoadItems asks for one segment at a time using
 * the page-wide _section counter, appends the rows to ElencoClienti and rebinds the list through
 * LoadView. Refresh, the filter picker and the search bar all reset _section and the collection
 * before reloading. Customers with linked companies (figli) first show a sheet to choose the
 * parent or one of its children, and only then open the picker result or the action menu.
 * ClientiHttpResponse and Clienti are the shapes the response is read into.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prometheus.Admin.Chat.BraviroChatWD;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Product;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.Utils;
using Valsaria.UI.Pages;
using System.Linq;
using Prometheus.Admin.Chat;
using Prometheus.Videocall.Views;
using Prometheus.Navigation;
using Prometheus.Admin.Forms;
using Prometheus.Admin.Reservation;
using Prometheus.Admin.Reservation.Core;

namespace Prometheus.Admin.Customers
{
    public partial class CustomerListPage : LoadingPage, IRefreshablePage
    {
        public ObservableCollection<Clienti> DataSource;
        public ObservableCollection<Clienti> DataSourceFiltered;
        public bool SearchActive = false;

        /// <summary>
        /// The preference key combines the current user id and the current app id, so each user and
        /// app pair keeps its own saved filter. The stored value is one of the codes from
        /// StatiAssociation and is sent as "filtro" on every request.
        /// </summary>
        public string LastStateFilter
        {
            get
            {
                return UserPreferences.Get<string>($"filterorderclienti-{Configs.GetCurrentUser().id}-{Configs.CurrentAppId}");
            }
            set
            {
                UserPreferences.Save<string>($"filterorderclienti-{Configs.GetCurrentUser().id}-{Configs.CurrentAppId}", value);
            }
        }

        /// <summary>
        /// Once a load finishes, SearchCutomer matches this id against the loaded rows and then
        /// clears it, so it affects at most one load.
        /// </summary>
        public string CustomerCreatedId { get; set; }

        /// <summary>
        /// When this is set, the page works as a chooser: selecting a customer fills the picker and
        /// pops the page instead of opening the action menu.
        /// </summary>
        private TaggedCustomerPicker _picker { get; set; }
        public ObservableCollection<Clienti> ElencoClienti { get; set; }
        public bool ShowOnlyGestioneCredito { get; set; } = false;
        /// <summary>
        /// Set to false when a segment comes back empty or when a text search runs. Once false,
        /// reaching the end of the list no longer requests another segment until Refresh or a
        /// cleared search sets it back to true.
        /// </summary>
        public bool CanLoadMore { get; set; } = true;
        /// <summary>
        /// Holds the index of the next segment to request. LoadItems sends the current value and
        /// then increments it, so 0 means nothing has been requested since the last reset.
        /// </summary>
        private int _section { get; set; }
        /// <summary>
        /// Becomes true after a response that contains at least one customer and false after an
        /// empty one. It decides whether scrolling to the bottom pages further and how DidAppear
        /// behaves.
        /// </summary>
        private bool LazyLoadingEnabled { get; set; }

        /// <summary>
        /// Makes sure the Refresh in DidAppear runs only once for the life of the page.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// The optional picker switches the page into chooser mode. All toolbar items and event
        /// handlers are wired here, and the first load happens in DidAppear rather than in the
        /// constructor.
        /// </summary>
        public CustomerListPage(TaggedCustomerPicker picker = null)
        {
            InitializeComponent();

            ElencoClienti = new ObservableCollection<Clienti>();
            Title = Strings.Get("CostumersList");

            _picker = picker;

            if (Device.RuntimePlatform == Device.Android)
            {
                SearchBar.HeightRequest = 45;
                SearchBar.Margin = new Thickness(0, 0, 0, 5);
            }

            // The filter toolbar item is added only for this exact whitelabel and app id, and only
            // when the logged-in user has is_agente equal to 1.
            if (Configs.Whitelabel == "RENTATO" && Configs.CurrentAppId == "1846" && Configs.UserData.iscritto.is_agente == 1)
            {
                ToolbarItems.Add(new ToolbarItem("Filtro", "filter.png", () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FiltroView.IsVisible = !FiltroView.IsVisible;
                    });
                    // Rebuilds the picker entries every time the filter panel is toggled, so the
                    // selection always reflects the current saved filter.
                    LoadPickerItems();
                }, 0, 0));
            }

            ToolbarItems.Add(new ToolbarItem("Aggiungi Nuovo", "addCustomer.png", async () =>
            {

                // With a null or empty activity list there is nothing to attach a new customer to,
                // so the button does nothing.
                if (Configs.AdminActivities == null)
                {
                    return;
                }

                string idAttivita = null;
                // One activity is used directly. With more than one, the user chooses from a
                // sheet, and cancelling that sheet aborts the action.
                int count = Configs.AdminActivities.Count;
                switch (count)
                {
                    case 0:
                        return;
                    case 1:
                        idAttivita = Configs.AdminActivities[0].Id;
                        break;
                    default:
                        var actDic = new Dictionary<string, string>();
                        for (int i = 0; i < Configs.AdminActivities.Count; i++)
                        {
                            var act = Configs.AdminActivities[i];
                            if (act != null)
                            {
                                // Each label is prefixed with the 1-based position in
                                // AdminActivities, so two activities with the same name still get
                                // distinct keys. Null entries are skipped but still use up their
                                // number: for [A, null, B] the labels are "1 - A" and "3 - B".
                                var ind = $"{i + 1} - {act.Name}";
                                actDic[ind] = act.Id;
                            }
                        }

                        var actSelected = await DisplayActionSheet("Scegli a quale attività associare il nuovo cliente", "Chiudi", null, actDic.Keys.ToArray());

                        if (actSelected != null && actDic.ContainsKey(actSelected))
                        {
                            idAttivita = actDic[actSelected];
                        }
                        else
                        {
                            return;
                        }
                        break;
                }

                var newCustomerPage = new NewCustomerPage
                {
                    SelectedActivityId = idAttivita,
                    PrevPage = this
                };

                await ControllerPage.PushNewPage(newCustomerPage);
            }, 0, 0));

            if (Configs.HasAdminCredit)
            {
                AddScanBtn();
            }

            // Infinite scroll: when the row that appears is the last item of ElencoClienti, the
            // next segment is requested. The reference comparison works because LoadView binds
            // ElencoClienti itself as ItemsSource.
            listView.ItemAppearing += new System.EventHandler<Xamarin.Forms.ItemVisibilityEventArgs>((sender, e) =>
            {

                if ( loadingItems || ElencoClienti.Count == 0 || !CanLoadMore)
                {
                    return;
                }

                if (e.Item == ElencoClienti[ElencoClienti.Count - 1])
                {
                    if(LazyLoadingEnabled)
                        LoadItems();
                }
            });

            // On the first appearance LazyLoadingEnabled is still false, so LoadItems fetches
            // segment 0. If that returned customers, the next appearance runs Refresh once and
            // later appearances load nothing. While responses stay empty, every appearance calls
            // LoadItems again with the next segment index.
            this.DidAppear += (sender, e) =>
            {
                if (LazyLoadingEnabled)
                {
                    if (!_loaded)
                    {
                        _loaded = true;
                        Refresh();
                    }
                }
                else
                {
                    LoadItems();
                }
            };
        }

        /// <summary>
        /// Goes back to segment 0 with a fresh collection and paging enabled again. The old rows
        /// stay visible until LoadView rebinds the list to the new collection.
        /// </summary>
        public void Refresh()
        {
            _section = 0;
            ElencoClienti = new ObservableCollection<Clienti>();
            CanLoadMore = true;
            LoadItems();
        }

        /// <summary>
        /// Maps each label shown in StatoPicker to the filter code stored in LastStateFilter. It is
        /// rebuilt by LoadPickerItems and read by Handle_SelectedIndexChanged.
        /// </summary>
        private Dictionary<string, string> StatiAssociation { get; set; }
        private void LoadPickerItems()
        {
            StatiAssociation = new Dictionary<string, string>();
            var items = new List<string>();
            var selectedIndex = 0;

            items.Add("");
            StatiAssociation[""] = "";

            if (LastStateFilter != null && LastStateFilter == "")
            {
                selectedIndex = 0;
            }

            items.Add("Tutti i clienti");
            StatiAssociation["Tutti i clienti"] = "tutti";

            if (LastStateFilter != null && LastStateFilter == "tutti")
            {
                selectedIndex = 1;
            }

            items.Add("I miei clienti");
            StatiAssociation["I miei clienti"] = "miei";

            if (LastStateFilter != null && LastStateFilter == "miei")
            {
                selectedIndex = 2;
            }

            StatoPicker.ItemsSource = items;
            StatoPicker.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Stores the code for the chosen label, or null when the label is not in StatiAssociation.
        /// The list reloads only if at least one segment has already been requested (_section &gt;
        /// 0), so a selection made before the first load does not fire an extra request.
        /// </summary>
        private void Handle_SelectedIndexChanged(object sender, EventArgs e)
        {
            var stato = StatoPicker.SelectedItem as string;
            if (StatoPicker.SelectedItem != null && stato != null && StatiAssociation != null && StatiAssociation.ContainsKey(stato))
            {
                LastStateFilter = StatiAssociation[stato];
            }
            else
            {
                LastStateFilter = null;
            }
          
            if (_section > 0)
            {
                Refresh();
            }
        }



        /// <summary>
        /// Sends one request for segment _section with the optional search text, the saved filter
        /// and, when ShowOnlyGestioneCredito is set, gestione_credito=true. The result handler
        /// appends to whichever collection ElencoClienti points to when the response arrives and
        /// then rebinds the view.
        /// </summary>
        public void LoadItems(string ricerca = "")
        {
            // This sets the app-wide loading flag (see IsLoadingMore), which is cleared in both
            // the result handler and the error handler.
            IsLoadingMore = true;

            var http = new HttpHelper();

            var postData = new Dictionary<string, string>();
            if (ShowOnlyGestioneCredito)
            {
                postData["gestione_credito"] = "true";
            }

            postData["segmento"] = _section.ToString();

            // The default "" means no search, so the "ricerca" key is sent only for a non-empty
            // search term.
            if (ricerca != "")
            {
                postData["ricerca"] = ricerca;
            }

            postData["filtro"] = LastStateFilter;

            // The counter moves forward before the response arrives, so a second call made while
            // this one is still pending asks for the following segment.
            _section = _section + 1;
            http.Get<ClientiHttpResponse>("api_azienda_clienti_v2.php", postData);

            http.OnResult += (sender, e) =>
            {
                HttpHelperEventArgs<ClientiHttpResponse> ea = (HttpHelperEventArgs<ClientiHttpResponse>) e;
                var response = ea.response;
                IsLoadingMore = false;
                if (response.Success == 1)
                {
                    // The title shows the server's total count (num_clienti), not the number of
                    // rows loaded so far, for example "(120)" while only the first segment is on
                    // screen.
                    Title = Strings.Get("CostumersList") + " ("+ response.num_clienti +")";
                    if (response.clienti != null && response.clienti.Count() > 0)
                    {
                        LazyLoadingEnabled = true;
                        foreach (var clienti in response.clienti)
                        {
                            ElencoClienti.Add(clienti);
                        }
                        LoadView();
                    }
                    else
                    {
                        // An empty segment ends paging and turns lazy loading off. LoadView still
                        // runs, so an empty first segment clears the list.
                        CanLoadMore = false;
                        LazyLoadingEnabled = false;
                        LoadView();
                    }

                   // Runs after the view is rebound on every successful load, so a newly created
                   // customer can be found in the rows just loaded.
                   SearchCutomer();

                }
                else
                {
                    DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok");
                }
            };
            http.OnError += (sender, e) =>
            {
                IsLoadingMore = false;
                Prometheus.DisplayUnknownError(e);
            };
        }

        private bool loadingItems { get; set; }
        /// <summary>
        /// Reads and writes the static Prometheus.AppIsLoading, so this flag is shared with the
        /// rest of the app rather than kept per page.
        /// </summary>
        public bool IsLoadingMore
        {
            get
            {
                return Prometheus.AppIsLoading;
            }
            set
            {
                Prometheus.AppIsLoading = value;
            }
        }

        public static object itemLocker = new object();

        /// <summary>
        /// Clears ItemsSource and then sets it again so the list rebinds even when the collection
        /// was replaced. With no rows, both the list and DataSource are set to null.
        /// </summary>
        private void LoadView()
        {
            if (ElencoClienti != null && ElencoClienti.Count > 0)
            {
                listView.ItemsSource = null;
                var lista = ElencoClienti;
                DataSource = lista;
                listView.ItemsSource = DataSource = lista;
            }
            else
            {
                listView.ItemsSource = null;
                DataSource = null;
            }
        }

        /// <summary>
        /// Only in picker mode, selects the row whose id_cliente equals CustomerCreatedId as if it
        /// had been tapped. The id is cleared whether or not a match is found, so a customer
        /// outside the loaded segment is not picked later.
        /// </summary>
        private void SearchCutomer()
        {
            if (!string.IsNullOrWhiteSpace(CustomerCreatedId) && DataSource != null && _picker != null)
            {
                foreach (Clienti clienti in DataSource)
                {
                    if (clienti.id_cliente == CustomerCreatedId)
                    {
                        HandleClientSelected(clienti);
                        CustomerCreatedId = null;
                        break;
                    };

                }
            }
            CustomerCreatedId = null;

        }


        /// <summary>
        /// The scan action passes the current picker, which is null when the page is not in chooser
        /// mode.
        /// </summary>
        private void AddScanBtn()
        {
            ToolbarItems.Add(new ToolbarItem("Scan", "qrcode.png", () =>
            {
                AdminPage.HandleScanCustomerCode(_picker);
            }, 0, 0));
        }



        /// <summary>
        /// Setting SelectedItem back to null lets the same row be tapped again. The change that
        /// this raises comes back here with a null selection and fails the null check.
        /// </summary>
        void CellSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listView.SelectedItem != null && listView.SelectedItem is Clienti)
            {
                HandleClientSelected((Clienti)e.SelectedItem);
            }

            listView.SelectedItem = null;
        }

        /// <summary>
        /// Builds the menu from the customer's flags and, when called from the linked-companies
        /// sheet, from client_padre. Each option then opens a page. When client_padre is a
        /// different customer than the one chosen, it is sent as the customer and the chosen one as
        /// the child.
        /// </summary>
        internal async void OpenMenuCliente(Clienti client, Clienti client_padre = null)
        {
            string idAttivita = client.id_attivita;
            string senderName = client.nome_utente;
            string idIscritto = client.id_cliente;
            List<global::Prometheus.Admin.Chat.Utente> assegnabile = new List<global::Prometheus.Admin.Chat.Utente>();

            var actions = new List<string>();

            // Calling requires the customer to be editable, the current user to have calls enabled
            // and app_valid to be exactly "1".
            if (client.can_edit && Configs.GetCurrentUser().enabled_chiamate && client.app_valid == "1")
            {
                actions.Add("Chiama");
            }

            actions.Add("Vai al profilo");
            if (client.can_edit)
            {
                actions.Add("Vai alle richieste inviate");
                actions.Add("Vai al carrello");
                actions.Add("Vai agli ordini");

                // Chat is offered only for a top-level customer or for the parent picked from its
                // own linked-companies sheet, never for a child.
                if (client_padre == null || client_padre.id == client.id)
                {
                    actions.Add("Vai alla chat");
                }

                if (client.gestione_credito)
                {
                    actions.Add("Gestione Spesa/Credito Cliente");
                }
            }

            // "Indietro" appears only when the menu was reached from the linked-companies sheet,
            // and it reopens that sheet for the parent.
            if (client_padre != null)
            {
                actions.Add("Indietro");
            }

            // Any result that matches no case below, including the cancel button or dismissing the
            // sheet, does nothing.
            var source = await DisplayActionSheet("Scegli un'opzione", "Chiudi", null, actions.ToArray());
            switch (source)
            {
                case "Chiama":
                    var pageCall = new CallPage(true, client.id);
                    pageCall.isModal = true;
                    var navPage = new Valsaria.UI.Pages.NavigationPage(pageCall)
                    {
                        BarBackgroundColor = Configs.MainColors[0],
                        BarTextColor = Configs.TextColors[0]
                    };
                    navPage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                    {
                        pageCall.HangupgTask();
                    }, 0, 0));

                    // The call page is opened modally inside its own navigation page, which is
                    // then registered as the custom controller page. Its close button only hangs
                    // up the call.
                    await ControllerPage.OpenModalPage(navPage);
                    ControllerPage.SetCustomControllerPage(navPage);
                    break;
                case "Vai al profilo":
                    var customerPage = new CustomerDetailPage(client);
                    await ControllerPage.PushNewPage(customerPage);
                    break;
                case "Vai al carrello":
                    // With the AdminVersioning value "error" the cart is not opened, and only an
                    // error message is shown.
                    if (Configs.AdminVersioning == "error")
                    {
                        await Prometheus.DisplayError("Errore nelle cofigurazioni dei tuoi progetti");
                        return;
                    }
                    var cartPage = new NewCartPage {isModal = true, SelectedActivityId = idAttivita};

                    if(client_padre != null && client_padre.id != client.id)
                    {
                        cartPage.SelectedCustomerId = client_padre.id;
                        cartPage.SelectedFiglioId = client.id;
                    }
                    else
                    {
                        cartPage.SelectedCustomerId = idIscritto;
                    }
                    
                    var navPage1 = new Valsaria.UI.Pages.NavigationPage(cartPage)
                    {
                        BarBackgroundColor = Configs.MainColors[0],
                        BarTextColor = Configs.TextColors[0]
                    };
                   

                    // Closing the cart's modal first resets the custom controller page and then
                    // closes the modal, both on the main thread.
                    navPage1.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ControllerPage.ResetCustomControllerPage();
                            ControllerPage.CloseModalPage();
                        });

                    }, 0, 0));


                    await ControllerPage.OpenModalPageAsync(navPage1);
                    ControllerPage.SetCustomControllerPage(navPage1);
                    break;
                case "Vai alle richieste inviate":
                    var formPage = new global::Prometheus.Admin.Forms.FormsListPage(client.nome_utente + " " + client.cognome_utente, false);

                    // Unlike the cart and orders, the forms page gets only the parent's id for a
                    // child customer and no child id.
                    if(client_padre != null && client_padre.id != client.id)
                    {
                        formPage.SelectedCustomerId = client_padre.id;
                    }
                    else
                    {
                        formPage.SelectedCustomerId = idIscritto;
                    }

                    await ControllerPage.PushNewPage(formPage);
                    break;
                case "Vai agli ordini":

                    var ordersPage = new global::Prometheus.Admin.Reservation.ReservationListPage(null, null, false, client.nome_utente + " " + client.cognome_utente);

                    if (client_padre != null && client_padre.id != client.id)
                    {
                        ordersPage.SelectedCustomerId = client_padre.id;
                        ordersPage.SelectedFiglioId = client.id;
                    }
                    else
                    {
                        ordersPage.SelectedCustomerId = idIscritto;
                    }

                    await ControllerPage.PushNewPage(ordersPage);

                    break;
                case "Vai alla chat":
                    // The chat and credit pages are pushed with this page's own Navigation, not
                    // through ControllerPage.
                    await Navigation.PushAsync(new BraviroChatPageWD(idAttivita, senderName, idIscritto, "", assegnabile));
                    break;
                case "Gestione Spesa/Credito Cliente":
                    var creditsPage = new CustomerModCheckCreditPage(client);
                    await Navigation.PushAsync(creditsPage);
                    break;
                case "Indietro":
                    OpenFigliCliente(client_padre);
                    break;
            }
        }


        /// <summary>
        /// Maps each label shown in the linked-companies sheet back to its customer. It is rebuilt
        /// by both sheet methods, so only the most recent sheet's labels resolve.
        /// </summary>
        Dictionary<string, Clienti> ClientIdAssociation { get; set; }
        /// <summary>
        /// Lists the parent first and then each child, labelled with nome and cognome.
        /// Dictionary.Add throws on a repeated label, so two entries with the same full name raise
        /// an exception. Choosing any entry opens OpenMenuCliente with the parent as client_padre,
        /// and choosing the parent itself gives matching ids, so it gets the parent's full menu
        /// plus "Indietro".
        /// </summary>
        private async void OpenFigliCliente(Clienti client)
        {
            ClientIdAssociation = new Dictionary<string, Clienti>();

            var actions = new List<string>();
            actions.Add(client.nome + " " + client.cognome);//action with name parant
            ClientIdAssociation.Add(client.nome + " " + client.cognome, client);
            foreach (Clienti figlio in client.figli)
            {
                actions.Add(figlio.nome + " " + figlio.cognome);
                ClientIdAssociation.Add(figlio.nome + " " + figlio.cognome, figlio);
            }

            var source = await DisplayActionSheet("Scegli il cliente o una delle aziende collegate", "Chiudi", null, actions.ToArray());

            // Closing the sheet returns null, which opens nothing.
            if (source != null && ClientIdAssociation.ContainsKey(source))
            {
                var client_sel = ClientIdAssociation[source];
                OpenMenuCliente(client_sel, client);
            }
        }


        /// <summary>
        /// The picker version of the linked-companies sheet: the parent always becomes
        /// selectedCliente, and selectedFiglio is the chosen child, or null when the parent itself
        /// was chosen. It then raises CustomerChanged and pops back, the same as a direct pick.
        /// </summary>
        private async void OpenFigliClientePicker(Clienti client)
        {
            ClientIdAssociation = new Dictionary<string, Clienti>();

            var actions = new List<string>();
            actions.Add(client.nome + " " + client.cognome);//action with name parant
            ClientIdAssociation.Add(client.nome + " " + client.cognome, client);
            foreach (Clienti figlio in client.figli)
            {
                actions.Add(figlio.nome + " " + figlio.cognome);
                ClientIdAssociation.Add(figlio.nome + " " + figlio.cognome, figlio);
            }

            var source = await DisplayActionSheet("Scegli il cliente o una delle aziende collegate", "Chiudi", null, actions.ToArray());

            if (source != null && ClientIdAssociation.ContainsKey(source))
            {
                var client_sel = ClientIdAssociation[source];
                _picker.selectedCliente = client;
                if (client.id != client_sel.id)
                {
                    _picker.selectedFiglio = client_sel;
                }
                else
                {
                    _picker.selectedFiglio = null;
                }
            
                if (_picker.CustomerChanged != null)
                {
                    _picker.CustomerChanged(this, new EventArgs());
                }

                ControllerPage.PopBack(true);

            }
        }

        /// <summary>
        /// Placeholder rows (IsLoader) are ignored. A customer with children always goes through a
        /// linked-companies sheet first, in both picker and menu mode.
        /// </summary>
        private async void HandleClientSelected(Clienti client)
        {
            if (client == null || client.IsLoader)
            {
                return;
            }

            if (_picker != null)
            {
                if (client.figli != null && client.figli.Count > 0)
                {
                    OpenFigliClientePicker(client);
                }
                else
                {
                    _picker.selectedCliente = client;
                    _picker.selectedFiglio = null;

                    if (_picker.CustomerChanged != null)
                    {
                        _picker.CustomerChanged(this, new EventArgs());
                    }

                    ControllerPage.PopBack(true);
                }
            }
            else if (client.figli != null && client.figli.Count > 0)
            {
                OpenFigliCliente(client);
            }
            else
            {
                OpenMenuCliente(client);
            }
        }

        /// <summary>
        /// Clearing the search text reloads from segment 0 without a search term and with paging
        /// enabled again. Non-empty text does nothing until the search button is pressed.
        /// </summary>
        private void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            string search = e.NewTextValue;
            if (search == null || search.Length == 0)
            {
                _section = 0;
                ElencoClienti = new ObservableCollection<Clienti>();
                CanLoadMore = true;
                LoadItems();
            }
        }

        /// <summary>
        /// A search request reuses segment 0 and sets CanLoadMore to false, so the results are
        /// never paged. Later segments would also be sent without the search term.
        /// </summary>
        private void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            
            SearchBar.Unfocus();
            string search = SearchBar.Text;
            if(search != null && search.Length > 0)
            {
                _section = 0;
                ElencoClienti = new ObservableCollection<Clienti>();
                CanLoadMore = false;
                LoadItems(search);
            }
            
        }
    }

    /// <summary>
    /// Shape of the customer list response. HasResults and Customers are read-only views over
    /// clienti.
    /// </summary>
    public class ClientiHttpResponse : HttpResponse
    {
        public ObservableCollection<Clienti> clienti { get; set; }
        public int results_loaded { get; set; }

        public int num_clienti { get; set; }

        public bool gestione_credito { get; set; }
        public bool gestione_crediti { get; set; }

        public bool HasResults { get { return clienti != null && clienti.Count > 0; } }
        public ObservableCollection<Clienti> Customers { get { return clienti; } }
    }

    /// <summary>
    /// One customer row as returned by the server. Most fields are plain data. The collection
    /// setters stamp each item's position into its index, and the computed properties supply text
    /// for the list cells.
    /// </summary>
    public class Clienti
    {
        public string app_valid { get; set; }
        public string avatar { get; set; }
        public string bannato { get; set; }
        public string can_create_demo { get; set; }
        public string cellulare { get; set; }
        public bool is_figlio { get; set; }
        public bool chat_nuova { get; set; }
        public string codice_amico { get; set; }
        public string code_amico { get; set; }
        public string cognome { get; set; }
        public string cognome_utente { get; set; }
        public string da_votare { get; set; }
        public string data_associazione { get; set; }
        public string data_attivita { get; set; }
        public string data_ultima_attivita { get; set; }
        public string data_avviso_votazione { get; set; }
        public string data_nascita { get; set; }
        public string data_registrazione { get; set; }
        public string data_ultima_posizione { get; set; }
        public string compleanno { get; set; }
        public string email { get; set; }
        public string facebook_id { get; set; }
        public string google_id { get; set; }
        public string id { get; set; }
        public string id_attivita { get; set; }
        public string nome_attivita { get; set; }
        public string id_cliente { get; set; }
        public string lang { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }
        public string nome { get; set; }
        public string nome_utente { get; set; }
        public string non_mostrare { get; set; }
        public string partita_iva { get; set; }
        public string password { get; set; }
        public string provincia { get; set; }
        public string sesso { get; set; }
        public string site_valid { get; set; }
        public string telefono { get; set; }
        public string voto { get; set; }
        public bool is_compleanno { get; set; }
        public bool gestione_credito { get; set; }
        public bool gestione_crediti { get; set; }
        public bool gestione_buono_spesa { get; set; }
        public bool tessera_punti_edit { get; set; }
        public string valore_credito { get; set; }
        public string crediti { get; set; }
        public string vetrina { get; set; }
        public string ombrellone { get; set; }
        public int num_figli { get; set; }
        public bool can_edit { get; set; }

        /// <summary>
        /// Linked companies of this customer. A non-empty list is what sends a selection through
        /// the linked-companies sheet.
        /// </summary>
        public List<Clienti> figli { get; set; }

        public Clienti agente_associato { get; set; }

        public bool has_tessera_punti { get; set; }

        public TesseraFidelity tessera_fidelity { get; set; }

        public List<global::Prometheus.Admin.Reservation.ReservationField> campi { get; set; }

        private List<global::Prometheus.Core.Entities.Movimento> _movimenti { get; set; }
        /// <summary>
        /// The setter writes 0, 1, 2… into each item's index before storing the list, so items keep
        /// their server order position. Null or empty lists are stored as they are.
        /// </summary>
        public List<global::Prometheus.Core.Entities.Movimento> movimenti
        {
            get
            {
                return _movimenti;
            }
            set
            {
                if (value != null && value.Count > 0)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _movimenti = value;
            }

        }

        private List<global::Prometheus.Core.Entities.Movimento> _movimenti_crediti { get; set; }
        public List<global::Prometheus.Core.Entities.Movimento> movimenti_crediti
        {
            get
            {
                return _movimenti_crediti;
            }
            set
            {
                if (value != null && value.Count > 0)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _movimenti_crediti = value;
            }
        }

        private List<global::Prometheus.Core.Entities.Movimento> _premi { get; set; }
        public List<global::Prometheus.Core.Entities.Movimento> premi
        {
            get
            {
                return _premi;
            }
            set
            {
                if (value != null && value.Count > 0)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _premi = value;
            }

        }

        private List<global::Prometheus.Core.Entities.Spesa> _spese { get; set; }
        public List<global::Prometheus.Core.Entities.Spesa> spese
        {
            get
            {
                return _spese;
            }
            set
            {
                if (value != null && value.Count > 0)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _spese = value;
            }

        }

        private List<global::Prometheus.Core.Entities.TesseraMovimento> _tessera_fidelity_movimenti { get; set; }
        public List<global::Prometheus.Core.Entities.TesseraMovimento> tessera_fidelity_movimenti
        {
            get
            {
                return _tessera_fidelity_movimenti;
            }
            set
            {
                // The only difference from the other setters is that the Count check is missing
                // here. An empty list still stores unchanged because the loop does not run.
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        value[i].index = i;
                    }
                }
                _tessera_fidelity_movimenti = value;
            }
        }


        /// <summary>
        /// Joins nome_utente and cognome_utente with a space. When both are null or blank the
        /// result is only whitespace, which is returned as "", while "Anna" with a null surname
        /// gives "Anna ".
        /// </summary>
        public string CellTitle
        {
            get
            {
                try
                {
                    string title = nome_utente + " " + cognome_utente;
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        return title;
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// A non-blank ombrellone such as "12" gives "Ombrellone 12". A null or blank value gives
        /// "".
        /// </summary>
        public string ombrellone_name
        {
            get
            {
                return (!string.IsNullOrWhiteSpace(this.ombrellone)) ? "Ombrellone " + this.ombrellone : "";
            }
        }

        /// <summary>
        /// For num_figli 3 this gives "n. 3 aziende collegate". Zero or a negative value gives "".
        /// </summary>
        public string n_figli
        {
            get
            {

                return (num_figli > 0) ? "n. " + num_figli.ToString() + " aziende collegate" : "";
            }
        }

        /// <summary>
        /// True only when num_figli is positive, the same condition n_figli uses for non-empty
        /// text.
        /// </summary>
        public bool n_figli_visible
        {
            get
            {

                return (num_figli > 0) ? true : false;
            }
        }

        /// <summary>
        /// Rows with this flag set are ignored by HandleClientSelected.
        /// </summary>
        public bool IsLoader { get; set; }

        public List<MissingField> RegistrationFields { get; set; }
    }
}
