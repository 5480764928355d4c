/*
 * Code-behind for a chat page that runs in one of three modes, chosen by which constructor is
 * called: a community one-to-one chat, an admin chat with an info toolbar item, or a customer chat
 * with a management menu. Each constructor creates a MainPageViewModel, passing it the page
 * itself, and sets it as the BindingContext. Each also hooks the message list so that reaching its
 * last item asks the view model for older messages through its paging flags. Thin properties
 * expose the send button, media button, text box and spinners so their state can be switched from
 * outside. The admin actions (close, assign, invite, ban, archive, delete) each post an action
 * name with the customer identifiers to a chat API. Each then attaches result and error handlers
 * that show an alert and either pop the page or update local state.
 */
using Acr.UserDialogs;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.Admin.Chat.BraviroChatWD
{
    public partial class BraviroChatPageWD : LoadingPage, IChatPage
    {
        /// <summary>
        /// Only the community constructor sets this to true; the other two constructors leave it at
        /// its default of false.
        /// </summary>
        public bool IsCommunityChat;

        /// <summary>
        /// Subscriptions are forwarded straight to the button's Clicked event, so the page stores
        /// no handler list of its own and removal only works on the same delegate.
        /// </summary>
        public event EventHandler DeclineButtonClicked
        {
            add
            {
                this.DeclineButton.Clicked += value;
            }

            remove
            {
                this.DeclineButton.Clicked -= value;
            }
        }

        public event EventHandler AcceptButtonClicked
        {
            add
            {
                this.AcceptButton.Clicked += value;
            }

            remove
            {
                this.AcceptButton.Clicked -= value;
            }
        }

        public List<Messaggio> lista_messaggi_chat { get; set; }

        public string senderID { get; set; } = "1";
        /// <summary>
        /// The first two constructors overwrite this field. The third keeps this default and copies
        /// it into the view model, and several actions below post to the same endpoint as a literal
        /// instead of reading this field.
        /// </summary>
        public string Api = "api_azienda_chat.php";
        public string _idChat = ""; //BACKSTORE
        public String IdAttivita { get; set; }
        public string senderName { get; set; }
        public string IdIscritto { get; set; }
        public string SessioneIscritto { get; set; }
        public List<Utente> AssegnabileA { get; set; }
        public List<Utente> Assegnato { get; set; }
        public ToolbarItem actions { get; set; }
        public string Bannato { get; set; }
        /// <summary>
        /// Only the community constructor fills this field, with its idIscritto argument; the other
        /// constructors store that argument in IdIscritto instead.
        /// </summary>
        public string IdUtenteSelected = "";
        public bool GestioneCredito { get; set; }
        public string ImmagineGruppo { get; set; }
        private bool _canScrollToBottom { get; set; } = true;

        private bool _showAcceptDeclineFriendshipView { get; set; }

        /// <summary>
        /// The setter keeps the two views mutually exclusive: true hides the message controls and
        /// shows the accept/decline friendship view, and false does the reverse.
        /// </summary>
        public bool AcceptDeclineFriendshipViewIsVisible
        {
            get { return _showAcceptDeclineFriendshipView; }
            set
            {
                _showAcceptDeclineFriendshipView = value;
                MessageControls.IsVisible = !_showAcceptDeclineFriendshipView;
                CommunityAcceptDeclineFriendshipView.IsVisible = _showAcceptDeclineFriendshipView;
            }
        }

        private bool _chatinterfaceisenabled { get; set; }

        /// <summary>
        /// The getter returns the stored flag, not the controls' live state. Later direct changes,
        /// such as those made by the spinner toggles, are not reflected here.
        /// </summary>
        public bool ChatInterfaceIsEnabled
        {
            get { return _chatinterfaceisenabled; }
            set
            {
                _chatinterfaceisenabled = value;
                SendButtonEneabled = value;
                MediaButtonEneabled = value;
                IsTextViewEneabled = value;
            }
        }

        /// <summary>
        /// Reads and writes the control itself and has no backing field, so the value always
        /// matches the button.
        /// </summary>
        public bool SendButtonEneabled
        {
            get { return sendButton.IsEnabled; }
            set { sendButton.IsEnabled = value; }
        }

        public bool SendButtonVisible
        {
            get { return sendButton.IsVisible; }
            set { sendButton.IsVisible = value; }
        }

        public bool SpinningWheelVisible
        {
            get { return spinningwheel.IsVisible; }
            set { spinningwheel.IsVisible = value; }
        }

        public bool SpinningWheelMediaVisible
        {
            get { return spinningwheelMedia.IsVisible; }
            set { spinningwheelMedia.IsVisible = value; }
        }
        public bool MediaButtonEneabled
        {
            get { return mediaButton.IsEnabled; }
            set { mediaButton.IsEnabled = value; }
        }

        public bool MediaButtonVisible
        {
            get { return mediaButton.IsVisible; }
            set { mediaButton.IsVisible = value; }
        }

        public bool TextFrameVisible
        {
            get { return textFrame.IsVisible; }
            set { textFrame.IsVisible = value; }
        }

        public string IdChat
        {
            get { return _idChat; }
            set { _idChat = value; }
        }
        public bool IsTextViewEneabled
        {
            get { return textView.IsEnabled; }
            set { textView.IsEnabled = value; }
        }

        public string TextViewText
        {
            get { return textView.Text; }
            set { textView.Text = value; }
        }

        public string TextViewPlaceHolder
        {
            get { return textView.Placeholder; }
            set { textView.Placeholder = value; }
        }

        public string LastMessage { get; set; }

        /// <summary>
        /// Community one-to-one mode. The view model receives "0" as the subscriber id and an empty
        /// session, while idIscritto goes only to IdUtenteSelected. No toolbar item is added, so
        /// this mode has no action menu.
        /// </summary>
        public BraviroChatPageWD(string api, string idChat, string senderName, string idIscritto = "0")
        {
            InitializeComponent();
            Api = api;
            IdChat = idChat;
            // actions has not been assigned yet in this constructor, so this Remove has no item of
            // this page's own to take away.
            ToolbarItems.Remove(actions);
            IsCommunityChat = true;

            IdAttivita = global::Prometheus.Core.Configs.CurrentAppId;
            this.senderName = senderName;
            IdUtenteSelected = idIscritto;

            SessioneIscritto = "";
            AssegnabileA = null;

            ChatBGImage.Source = global::Prometheus.Core.Configs.CommunityBgImage;

            ChatBGImage.Opacity = 1;
            MessageControls.BackgroundColor = Color.Black;

            Dialogs = UserDialogs.Instance;

            MainPageViewModel viewmodel = new MainPageViewModel(IdAttivita, senderName, "0", SessioneIscritto, this, Api);
            this.BindingContext = viewmodel;

            // e.Item must be the same object as the last element of ItemsSource, so the check
            // relies on reference equality. Because the list is rotated, that element sits at the
            // visual top, and scrolling up to it requests older messages.
            MessagesListView.ItemAppearing += (sender, e) => { if (e.Item != null && e.Item == MessagesListView.ItemsSource.Cast<Messaggio>().Last()) LoadMoreMessages(); };
            // Rotating the list by 180 degrees flips it, so the first source item is drawn at the
            // bottom, as a chat needs for the newest messages.
            MessagesListView.Rotation = 180;
            InfoStack.BackgroundColor = Color.FromHex("#303030");
            CommunityAcceptDeclineFriendshipView.BackgroundColor = Color.FromHex("#303030");
            InfoLabel.Text = "Chat Privata";
            sendButton.Text = "\uF1D8";
            mediaButton.Text = "\uF083";
            sendButton.BackgroundColor = Color.FromHex("#303030");
            Prometheus.TrackEvent("(COMMUNITY) Page: \"Community chat one to one\" visited (BraviroChatPageWD)");
        }

        /// <summary>
        /// Admin chat mode. It stores every identifier and the assignable users, and it adds an
        /// "Info Chat" toolbar item that opens the conversation details.
        /// </summary>
        public BraviroChatPageWD(string api, string idChat, string idAttivita, string senderName, string idIscritto, string sessioneIscritto, List<Utente> assegnabileA)
        {
            InitializeComponent();
            Api = api;
            IdChat = idChat;
            ToolbarItems.Remove(actions);

            IdAttivita = idAttivita;
            this.senderName = senderName;
            IdIscritto = idIscritto;
            SessioneIscritto = sessioneIscritto;
            AssegnabileA = assegnabileA;

            Dialogs = UserDialogs.Instance;

            MainPageViewModel viewmodel = new MainPageViewModel(idAttivita, senderName, idIscritto, sessioneIscritto, this, Api);
            this.BindingContext = viewmodel;
            // The arguments are, in order, the label, the icon file, the tap action and the
            // toolbar placement.
            actions = new ToolbarItem(
                 "Info Chat",
                 "info.png",
                 () => { VisualizzaDettaglio(); },
                 ToolbarItemOrder.Default
                 );


            ToolbarItems.Add(actions);
            MessagesListView.ItemAppearing += (sender, e) => { if (e.Item != null && e.Item == MessagesListView.ItemsSource.Cast<Messaggio>().Last()) LoadMoreMessages(); };
            MessagesListView.Rotation = 180;
            InfoStack.BackgroundColor = Color.FromHex("#3367d6");
            InfoLabel.Text = Strings.Get("UserChats");
            sendButton.Text = "\uF1D8";
            mediaButton.Text = "\uF083";
            sendButton.BackgroundColor = Color.FromHex("#3367d6");
            Prometheus.TrackEvent("(ADMIN) Page: \"Admin Chat Page\" visited (BraviroChatPageWD)");
        }

        /// <summary>
        /// Customer chat mode. There is no api argument, so the view model first gets the literal
        /// endpoint and then the page's Api field, which still holds that same default. The
        /// "Gestisci" toolbar item opens the action sheet.
        /// </summary>
        public BraviroChatPageWD(string idAttivita, string senderName, string idIscritto, string sessioneIscritto, List<Utente> assegnabileA)
        {
            InitializeComponent();
            this.Title = senderName;
            IdAttivita = idAttivita;
            this.senderName = senderName;
            IdIscritto = idIscritto;
            SessioneIscritto = sessioneIscritto;
            AssegnabileA = assegnabileA;

            MainPageViewModel viewmodel = new MainPageViewModel(idAttivita, senderName, idIscritto, sessioneIscritto, this, "api_azienda_chat.php");
            // Api has not been reassigned in this constructor, so this writes the field's initial
            // value.
            viewmodel.Api = Api;
            this.BindingContext = viewmodel;
            actions = new ToolbarItem(
                 "Gestisci",
                 null,
                 () => { ShowCustomActionsButtons(); },
                 ToolbarItemOrder.Default
                 );


            ToolbarItems.Add(actions);
            MessagesListView.ItemAppearing += (sender, e) => { if (e.Item != null && e.Item == MessagesListView.ItemsSource.Cast<Messaggio>().Last()) LoadMoreMessages(); };
            MessagesListView.Rotation = 180;
            InfoStack.BackgroundColor = Color.FromHex("#079b65");
            InfoLabel.Text = Strings.Get("CostumerChats");
            sendButton.Text = "\uF1D8";
            mediaButton.Text = "\uF083";
            sendButton.BackgroundColor = Color.FromHex("#079b65");
            Prometheus.TrackEvent("(ADMIN) Page: \"Customer Chat Page\" visited (BraviroChatPageWD)");
        }

        /// <summary>
        /// Clearing the selection stops a tapped message from staying highlighted, and it lets the
        /// same row raise a selection again on its next tap.
        /// </summary>
        void MyListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
        }

        void MyListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            MessagesListView.SelectedItem = null;
        }
        public void LoadMessages()
        {
            ((MainPageViewModel)BindingContext).LoadMessages();
        }
        /// <summary>
        /// Loads only when the view model allows more and no load is running. The saved oldest id
        /// becomes the request cursor, so the next page starts from the oldest message already
        /// shown. _isLoadingMore is set before the call, so repeated ItemAppearing events for the
        /// same row cannot start a second request.
        /// </summary>
        public void LoadMoreMessages()
        {
            if (((MainPageViewModel)BindingContext)._canLoadMore && !((MainPageViewModel)BindingContext)._isLoadingMore)
            {
                ((MainPageViewModel)BindingContext).OldestMessageId = ((MainPageViewModel)BindingContext)._savedoldestid;
                ((MainPageViewModel)BindingContext)._isLoadingMore = true;
                _canScrollToBottom = false;
                ((MainPageViewModel)BindingContext).LoadMessages();

            }

        }
        /// <summary>
        /// Builds the menu from the current state. The assignment entry appears only when
        /// assignment is configured and there are candidates; because of the short-circuit,
        /// AssegnabileA.Count is read only when CanAssignChat is true. A customer id of "0" hides
        /// the customer card. The ban entry appears only when Bannato is exactly "0", and any other
        /// value, null included, offers the enable entry instead.
        /// </summary>
        public async void ShowCustomActionsButtons()
        {
            IList<string> strbtns = new List<string>();
            strbtns.Add("Chiudi Conversazione");
            strbtns.Add("Utente assegnato");
            if (global::Prometheus.Core.Configs.CanAssignChat && AssegnabileA.Count > 0) strbtns.Add("Assegna Conversazione a un Utente");
            if (IdIscritto != "0") strbtns.Add("Visualizza Scheda Cliente");
            if (GestioneCredito) strbtns.Add("Gestione Spesa/Credito Cliente");
            if (Bannato == "0") strbtns.Add("Banna Cliente"); else strbtns.Add("Abilita Cliente");
            strbtns.Add("Archivia");
            strbtns.Add("Cancella");


            // The sheet returns the chosen label, or "Chiudi" when cancelled, which matches no
            // case below. The switch compares the exact label strings, so a label edited above
            // must be edited in its case too.
            var action = await DisplayActionSheet("Scegli un'azione", "Chiudi", null, strbtns.ToArray());

            switch (action)
            {
                case "Assegna Conversazione a un Utente":
                    Assegna();
                    break;
                case "Chiudi Conversazione":
                    ChiudiChat();
                    break;
                case "Utente assegnato":
                    VisualizzaAssegnazioni();
                    break;
                case "Visualizza Scheda Cliente":
                    PushCutomerDetailPage();
                    break;
                case "Gestione Spesa/Credito Cliente":
                    PushCutomerCreditDetailPage();
                    break;
                case "Banna Cliente":
                    BannaChat("1");
                    break;
                case "Abilita Cliente":
                    BannaChat("0");
                    break;
                case "Archivia":
                    // Archive and delete need a confirmation first; answering "Annulla" returns
                    // before any request is sent.
                    if (!await Prometheus.DisplayAlert("Archiviazione Chat", "Sei sicuro di voler archiviare questa chat?", "Archivia", "Annulla", AlertKind.Generic)) return;
                    PerformSpecialChatAction("archive_chat");
                    break;
                case "Cancella":
                    if (!await Prometheus.DisplayAlert("Cancellazione Chat", "Sei sicuro di voler cancellare questa chat?", "Cancella", "Annulla", AlertKind.Generic)) return;
                    PerformSpecialChatAction("delete_chat");
                    break;
            }
        }

        /// <summary>
        /// Sends an archive or delete action for this customer's chat. On Success == 1 it shows a
        /// confirmation and navigates back through the app's controller page; otherwise it shows
        /// the server's error text. The catch only resets the loading flag for exceptions raised
        /// while the request is built or sent; later failures go through OnError.
        /// </summary>
        public void PerformSpecialChatAction(string action)
        {
            try
            {
                IsLoading = true;
                global::Prometheus.Core.Entities.User user = global::Prometheus.Core.Configs.GetCurrentUser();

                var requestParams = new Dictionary<string, string>();

                requestParams["action"] = action;

                HttpHelper httpHelper = new HttpHelper();
                Dictionary<string, string> postParams = new Dictionary<string, string>();
                postParams["id_iscritto"] = IdIscritto;
                postParams["sessione_cliente"] = SessioneIscritto;
                postParams["chat_activity_id"] = IdAttivita;

                // The request goes to the literal endpoint, not to Api.
                httpHelper.Post<HttpResponse>("api_azienda_chat.php", requestParams, postParams);


                httpHelper.OnResult += async (object sender, EventArgs e) =>
                {
                    var ev = (HttpHelperEventArgs<HttpResponse>)e;
                    HttpResponse response = ev.response;
                    this.IsLoading = false;
                    if (response.Success == 1)
                    {
                        await Prometheus.DisplayAlert("Operazione Completata", "Operazione eseguita con successo", "Chiudi", AlertKind.Success);
                        global::Prometheus.Navigation.ControllerPage.PopBack(true);
                    }
                    else
                    {
                        await Prometheus.DisplayError(response.Error);
                    }
                };
                httpHelper.OnError += (object sender, Exception e) =>
                {
                    this.IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            catch (Exception ex)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Fetches the customer by id and opens its detail page. If the reply has no customer list,
        /// or the list is empty, nothing happens; otherwise only the first entry is used.
        /// </summary>
        void PushCutomerDetailPage()
        {
            AdminPage.LoadCustomerById(IdIscritto, IdAttivita, (obj) =>
            {
                if (null == obj.clienti || obj.clienti.Count == 0)
                    return;

                var detailpage = new Admin.Customers.CustomerDetailPage(obj.clienti[0]);
                global::Prometheus.Navigation.ControllerPage.PushNewPage(detailpage,null);
            });
        }
        /// <summary>
        /// Same lookup as the customer card, but it opens the credit management page for the first
        /// returned customer.
        /// </summary>
        void PushCutomerCreditDetailPage()
        {
            AdminPage.LoadCustomerById(IdIscritto, IdAttivita, (obj) =>
            {
                if (null == obj.clienti || obj.clienti.Count == 0)
                    return;

                var detailpage = new Admin.Customers.CustomerModCheckCreditPage(obj.clienti[0]);
                global::Prometheus.Navigation.ControllerPage.PushNewPage(detailpage, null);
            });
        }

        /// <summary>
        /// Opens the details page only when at least one assigned user is known, and passes the
        /// assigned and assignable lists, the chat id, the group image and the current title.
        /// Otherwise it tells the user that the conversation has not started yet.
        /// </summary>
        public async void VisualizzaDettaglio()
        {
            if (Assegnato != null && Assegnato.Count > 0)
            {
                await Navigation.PushAsync(new BraviroDettaglioChat(Assegnato, AssegnabileA, IdChat, ImmagineGruppo, Title));
            }
            else
            {
                await DisplayAlert("Nuova conversazione...", "Ops... Sembra che a questa conversazione non sia ancora stata avviata... Scrivi un messaggio per iniziarla!", "Ok");
            }
        }

        /// <summary>
        /// Only the first two constructors assign this property.
        /// </summary>
        protected IUserDialogs Dialogs { get; }

        /// <summary>
        /// The prompt cannot be cancelled, so the caller always gets the entered text, which may be
        /// empty.
        /// </summary>
        public async Task<string> DislayInputTextAlert(string Title, string Placeholder)
        {
            var config = new PromptConfig().SetTitle(Title).SetPlaceholder(Placeholder).SetCancellable(false);
            var result = await this.Dialogs.PromptAsync(config);
            return result.Text;
        }

        /// <summary>
        /// Lists the user field of every assigned user, one per line, under a heading. When none
        /// are known it shows a not-yet-assigned message.
        /// </summary>
        public async void VisualizzaAssegnazioni()
        {
            if (Assegnato != null && Assegnato.Count > 0)
            {
                var display = "Conversazione assegnata a: \n\n";
                for (int i = 0; i < Assegnato.Count; i++)
                {
                    display += Assegnato[i].user + "\n";
                }

                await Prometheus.DisplayAlert("Assegnazioni", display, "Ok", AlertKind.Undefined);
            }
            else
            {
                await Prometheus.DisplayAlert("Assegnazioni", "Questa conversazione non è ancora stata assegnata a nessuno.", "Ok", AlertKind.Generic);
            }
        }

        /// <summary>
        /// Same listing as the assignments view but without a heading, and it uses the page's own
        /// alert instead of the app-wide one.
        /// </summary>
        public async void VisualizzaPartecipanti()
        {
            if (Assegnato != null && Assegnato.Count > 0)
            {
                var display = "\n";
                for (int i = 0; i < Assegnato.Count; i++)
                {
                    display += Assegnato[i].user + "\n";
                }
                await DisplayAlert("Partecipanti", display, "Ok");
            }
            else
            {
                await DisplayAlert("Partecipanti", "Ops... Sembra che a questa conversazione non partecipi ancora nessuno... Scrivi un messaggio per iniziarla!", "Ok");
            }
        }

        /// <summary>
        /// Each label gets a 1-based position prefix, which keeps labels unique even when two users
        /// share a name, so the dictionary can map the chosen label back to its user. For example,
        /// two users both named "A B" become "#1 - A B" and "#2 - A B". On success the user is
        /// appended to Assegnato and the page is popped.
        /// </summary>
        public async void Assegna()
        {
            var assegnabili = new string[AssegnabileA.Count];
            Dictionary<string, Utente> utentiDic = new Dictionary<string, Utente>();
            for (int i = 0; i < AssegnabileA.Count; i++)
            {
                var utente = "#" + (i + 1) + " - " + AssegnabileA[i].nome_utente + " " + AssegnabileA[i].cognome_utente;
                assegnabili[i] = utente;
                utentiDic[utente] = AssegnabileA[i];
            }

            var action = await DisplayActionSheet("A chi vuoi assegnare la conversazione?", "Chiudi", null, assegnabili);
            var selectedUser = action;

            // "Chiudi" is the sheet's cancel label, so choosing it skips the request.
            if (selectedUser != "Chiudi")
            {
                try
                {
                    global::Prometheus.Core.Entities.User user = global::Prometheus.Core.Configs.GetCurrentUser();

                    var requestParams = new Dictionary<string, string>();

                    requestParams["action"] = "assegna";

                    HttpHelper httpHelper = new HttpHelper();
                    Dictionary<string, string> postParams = new Dictionary<string, string>();
                    postParams["id_iscritto"] = IdIscritto;
                    postParams["sessione_cliente"] = SessioneIscritto;
                    // The server receives the selected user's id, looked up from the label that
                    // was chosen.
                    postParams["id_utente_selected"] = utentiDic[selectedUser].id;
                    postParams["chat_activity_id"] = IdAttivita;

                    httpHelper.Post<HttpResponse>("api_azienda_chat.php", requestParams, postParams);


                    httpHelper.OnResult += async (object sender, EventArgs e) =>
                    {
                        var ev = (HttpHelperEventArgs<HttpResponse>)e;
                        HttpResponse response = ev.response;
                        this.IsLoading = false;
                        if (response.Success == 1)
                        {
                            this.Assegnato.Add(utentiDic[selectedUser]);
                            await Prometheus.DisplayAlert("Assegnazione Avvenuta", "Hai assegnato correttamente la conversazione all'utente selezionato", "Ok", AlertKind.Success);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await Prometheus.DisplayAlert("Errore", "Non riesco a completare l'operazione. Riprovare più tardi", "Ok", AlertKind.Error);
                        }
                    };
                    httpHelper.OnError += (object sender, Exception e) =>
                    {
                        this.IsLoading = false;
                        Prometheus.DisplayUnknownError(e);
                    };
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// Same label scheme as Assegna, but built from the nome and cognome fields. A group name
        /// is asked for only when there are more than two candidates.
        /// </summary>
        public async void Invita()
        {
            var assegnabili = new string[AssegnabileA.Count];
            Dictionary<string, Utente> utentiDic = new Dictionary<string, Utente>();
            for (int i = 0; i < AssegnabileA.Count; i++)
            {
                var utente = "#" + (i + 1) + " - " + AssegnabileA[i].nome + " " + AssegnabileA[i].cognome;
                assegnabili[i] = utente;
                utentiDic[utente] = AssegnabileA[i];
            }

            var action = await DisplayActionSheet("Chi vuoi invitare nella conversazione?", "Chiudi", null, assegnabili);
            var selectedUser = action;

            string nomegruppo = null;

            // With two or fewer candidates nomegruppo stays null. It then passes the non-empty
            // check below, and nome_gruppo is left out of the request.
            if (AssegnabileA.Count > 2 && selectedUser != "Chiudi")
            {
                nomegruppo = await DislayInputTextAlert("Dai un nome al gruppo.", "Nome gruppo...");
            }

            // An empty group name blocks the request. For example, with three candidates and a
            // blank entry, the code goes to the warning branch below.
            if (selectedUser != "Chiudi" && nomegruppo != "")
            {
                try
                {
                    global::Prometheus.Core.Entities.User user = global::Prometheus.Core.Configs.GetCurrentUser();

                    var requestParams = new Dictionary<string, string>();

                    requestParams["action"] = "invita";

                    HttpHelper httpHelper = new HttpHelper();
                    Dictionary<string, string> postParams = new Dictionary<string, string>();
                    postParams["id_utente_selected"] = utentiDic[selectedUser].id;
                    postParams["id_chat"] = IdChat;
                    if (nomegruppo != null)
                        postParams["nome_gruppo"] = nomegruppo;


                    // Unlike the other actions, this one posts to the page's Api and identifies
                    // the chat by IdChat rather than by the customer fields.
                    httpHelper.Post<HttpResponse>(Api, requestParams, postParams);


                    httpHelper.OnResult += async (object sender, EventArgs e) =>
                    {
                        var ev = (HttpHelperEventArgs<HttpResponse>)e;
                        HttpResponse response = ev.response;
                        this.IsLoading = false;
                        if (response.Success == 1)
                        {
                            this.Assegnato.Add(utentiDic[selectedUser]);
                            await Prometheus.DisplayAlert("Utente Invitato", "Hai invitato correttamente l'utente selezionato", "Ok", AlertKind.Success);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await Prometheus.DisplayAlert("Errore", response.Error, "Ok", AlertKind.Error);
                        }
                    };
                    httpHelper.OnError += (object sender, Exception e) =>
                    {
                        this.IsLoading = false;
                        Prometheus.DisplayUnknownError(e);
                    };
                }
                catch (Exception ex)
                {

                }
            }
            else if (nomegruppo == "")
            {
                await Prometheus.DisplayAlert("Attenzione", "Devi dare un nome al gruppo...", "Ok", AlertKind.Generic);
            }
        }
        /// <summary>
        /// Closes the conversation with this customer. On success it confirms and pops the page; on
        /// failure it shows a generic retry message.
        /// </summary>
        public async void ChiudiChat()
        {
            try
            {
                global::Prometheus.Core.Entities.User user = global::Prometheus.Core.Configs.GetCurrentUser();

                var requestParams = new Dictionary<string, string>();

                requestParams["action"] = "chiudi_chat";

                HttpHelper httpHelper = new HttpHelper();
                Dictionary<string, string> postParams = new Dictionary<string, string>();
                postParams["id_iscritto"] = IdIscritto;
                postParams["sessione_cliente"] = SessioneIscritto;
                postParams["chat_activity_id"] = IdAttivita;

                httpHelper.Post<HttpResponse>("api_azienda_chat.php", requestParams, postParams);


                httpHelper.OnResult += async (object sender, EventArgs e) =>
                {
                    var ev = (HttpHelperEventArgs<HttpResponse>)e;
                    HttpResponse response = ev.response;
                    this.IsLoading = false;
                    if (response.Success == 1)
                    {
                        await Prometheus.DisplayAlert("Chiusura Conversazione", "Hai chiuso correttamente la conversazione con questo cliente", "Ok", AlertKind.Success);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await Prometheus.DisplayAlert("Errore", "Non riesco a completare l'operazione. Riprovare più tardi", "Ok", AlertKind.Error);
                    }
                };
                httpHelper.OnError += (object sender, Exception e) =>
                {
                    this.IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The valore argument carries the new ban state: "1" bans and "0" re-enables.
        /// </summary>
        public async void BannaChat(string valore)
        {
            try
            {
                global::Prometheus.Core.Entities.User user = global::Prometheus.Core.Configs.GetCurrentUser();

                var requestParams = new Dictionary<string, string>();

                requestParams["action"] = "banna_chat";

                HttpHelper httpHelper = new HttpHelper();
                Dictionary<string, string> postParams = new Dictionary<string, string>();
                postParams["id_iscritto"] = IdIscritto;
                postParams["sessione_cliente"] = SessioneIscritto;
                postParams["chat_activity_id"] = IdAttivita;
                postParams["valore"] = valore;

                httpHelper.Post<HttpResponse>("api_azienda_chat.php", requestParams, postParams);


                httpHelper.OnResult += async (object sender, EventArgs e) =>
                {
                    var ev = (HttpHelperEventArgs<HttpResponse>)e;
                    HttpResponse response = ev.response;
                    this.IsLoading = false;
                    if (response.Success == 1)
                    {
                        // Banning confirms and leaves the page. Re-enabling stays on the page: it
                        // shows the input controls again, sets Bannato to "0" so the next menu
                        // offers banning, and restores the title to the sender's name.
                        if (valore == "1")
                        {
                            await Prometheus.DisplayAlert("Cliente Bannato", "L'utenza non potrà inviare ulteriori messaggi", "Ok", AlertKind.Success);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await Prometheus.DisplayAlert("Cliente Abilitato", "L'utenza può ora scrivere e ricevere messaggi", "Ok", AlertKind.Success);
                            SendButtonVisible = true;
                            MediaButtonVisible = true;
                            TextFrameVisible = true;
                            Bannato = "0";
                            Title = senderName;
                        }
                    }
                    else
                    {
                        await Prometheus.DisplayAlert("Errore", "Non riesco a completare l'operazione. Riprovare più tardi", "Ok", AlertKind.Error);
                    }
                };
                httpHelper.OnError += (object sender, Exception e) =>
                {
                    this.IsLoading = false;
                    Prometheus.DisplayUnknownError(e);
                };
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Toggles on the spinner's current visibility. The first call hides the send button and
        /// locks the text box and media button while a send is in progress, and the next call
        /// undoes all of this, so calls must come in pairs.
        /// </summary>
        public void ShowHideSpinnigWheel()
        {
            if (!SpinningWheelVisible)
            {
                SendButtonVisible = false;
                SpinningWheelVisible = true;
                textView.IsEnabled = false;
                mediaButton.IsEnabled = false;
            }
            else
            {
                SendButtonVisible = true;
                SpinningWheelVisible = false;
                textView.IsEnabled = true;
                mediaButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Media counterpart of the send spinner. It hides the media button and locks the text box
        /// and send button, and the next call restores them; it changes the same controls' enabled
        /// state as the send toggle.
        /// </summary>
        public void ShowHideSpinnigWheelMedia()
        {
            if (!SpinningWheelMediaVisible)
            {
                mediaButton.IsVisible = false;
                SpinningWheelMediaVisible = true;
                textView.IsEnabled = false;
                sendButton.IsEnabled = false;
            }
            else
            {
                mediaButton.IsVisible = true;
                SpinningWheelMediaVisible = false;
                textView.IsEnabled = true;
                sendButton.IsEnabled = true;
            }
        }
    }
}
