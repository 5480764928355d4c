/*
 * Drives a chat screen: it loads messages from the chat API in pages, sends text and media, and,
 * for community chats, applies the friendship state to the page and its toolbar menu. The
 * constructor stores the chat identifiers, wires the send commands, registers itself as the
 * multi-media picker delegate and starts LoadMessages. LoadMessages, SendMessage, UploadImage and
 * the friendship calls all send the same identity parameters (id_iscritto, sessione_cliente,
 * id_utente_selected, id_chat) to the endpoint in Api. A successful send or upload calls
 * LoadMessages again, which merges the reply into Messages using the shared paging state
 * (LastMessage, OldestMessageId, _isLoadingMore, _canLoadMore, _isLoading). Most visible effects
 * go through properties of ChatPage, so ChatPage must be set before any of these calls.
 */
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prometheus;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Navigation;
using Prometheus.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Valsaria.Services.Media;
using Valsaria.Utils;
using BaseViewModel = Prometheus.FirstTheme.Product.Chat.BaseViewModel;

namespace Prometheus.Admin.Chat.BraviroChatWD
{
    /// <summary>
    /// Implements IMultiMediaPickerServiceDelegate so that photos chosen in the multi-picker come
    /// back through OnMediaPickedCompleted rather than as a return value.
    /// </summary>
    public class MainPageViewModel : BaseViewModel, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// Holds the _data of the newest non-disclaimer message merged by a refresh. LoadMessages
        /// sends it as last_message only when not loading older pages, and the send, upload, delete
        /// and friendship requests send it as well.
        /// </summary>
        public string LastMessage { get; set;}
        public string IdAttivita { get; set; }
        public string senderName { get; set; }
        public string IdIscritto { get; set; }
        public string senderID { get; set; } = "1";
        /// <summary>
        /// Each response batch is stored in reverse of the order the server sent it. A refresh
        /// batch goes at the front and an older page goes at the back. A trailing item with
        /// isLoader true marks that more can be loaded.
        /// </summary>
        private ObservableCollection<Messaggio> messagesList;


        public string SessioneIscritto { get; set; }
        public string NomeSede { get; set; }

        public BraviroChatPageWD ChatPage { get; set; }
        /// <summary>
        /// Raises a change notification for the whole collection, so a binding follows a
        /// replacement collection and not just edits to the current one.
        /// </summary>
        public ObservableCollection<Messaggio> Messages
        {
            get { return messagesList; }
            set
            {
                messagesList = value;
                RaisePropertyChanged("Messages");
            }
        }
        private string outgoingText;
        public string OutGoingText
        {
            get { return outgoingText; }
            set
            {
                outgoingText = value;
                RaisePropertyChanged("OutGoingText");
            }
        }

        public ICommand SendCommand { get; set; }

        public ICommand SendMediaCommand { get; set; }

        public ObservableCollection<PickerMediaFile> Media { get; set; }

        private IMultiMediaPickerService _multiMediaPickerService;

        /// <summary>
        /// Relative endpoint. HttpHelper calls pass it as is, while UploadImage prefixes it with
        /// Configs.BaseUrl and a slash.
        /// </summary>
        public string Api = "api_azienda_chat.php";

        /// <summary>
        /// Resolved once per view model; only its ScreenHeight is used, as device_height in
        /// get_messages.
        /// </summary>
        private IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();

        /// <summary>
        /// Only sets up the collection with a loader row. Commands, ChatPage and the picker service
        /// stay unset, so members that use them depend on the other constructor.
        /// </summary>
        public MainPageViewModel()
        {
            Messages = new ObservableCollection<Messaggio>();
            // The loader row stays until the first successful get_messages reply removes it.
            Messages.Add(new Messaggio { isLoader = true });
        }

        /// <summary>
        /// Assigns every identifier before LoadMessages runs, because LoadMessages reads them and
        /// ChatPage straight away to build its first request.
        /// </summary>
        public MainPageViewModel(string idAttivita, string senderName, string idIscritto
            , string sessioneIscritto, BraviroChatPageWD chatPage, string api = "api_azienda_chat.php")
        {
            IdAttivita = idAttivita;
            this.senderName = senderName;
            IdIscritto = idIscritto;
            SessioneIscritto = sessioneIscritto;
            ChatPage = chatPage;
            Api = api;
            Messages = new ObservableCollection<Messaggio>();
            Messages.Add(new Messaggio { isLoader = true});
            OutGoingText = null;
            // The check reads the backing field and skips only null or empty text. Whitespace-only
            // text is still sent.
            SendCommand = new Command(() =>
            {
                if(outgoingText != null && outgoingText != "")
                    SendMessage(OutGoingText);
            });
            SendMediaCommand = new Command(() =>
            {
                ChoosePic();
            });

            // The picker delegate is registered here, before any pick can start, so
            // OnMediaPickedCompleted is routed to this instance.
            IMultiMediaPickerInstanceService multiMediaPickerInstanceService = DependencyService.Get<IMultiMediaPickerInstanceService>();
            _multiMediaPickerService = multiMediaPickerInstanceService.GetMultiMediaPickerService();
            _multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);
            // LoadMessages is async void, so the constructor returns before the first reply
            // arrives.
            LoadMessages();
            // Accept and decline events are subscribed only when the page is a community chat,
            // matching HandleFriendshipStatusChanged, which ignores friendship data otherwise.
            if (ChatPage.IsCommunityChat)
            {
                ChatPage.AcceptButtonClicked += (object sender, EventArgs args)=>{
                    AcceptFriendship();
                };
                ChatPage.DeclineButtonClicked += (object sender, EventArgs args) => {
                    DeclineFriendship();
                };
            }
        }

        /// <summary>
        /// Starts the multi-photo picker only after the photos permission is granted. Media is
        /// replaced with an empty collection before each pick, and the chosen files arrive later
        /// through OnMediaPickedCompleted.
        /// </summary>
        private async void SelectMultipleImages()
        {
            bool hasPermissions = await CheckPermissionsAsync();
            if (hasPermissions == true)
            {
                Media = new ObservableCollection<PickerMediaFile>();
                await _multiMediaPickerService.PickPhotosAsync();
            }
        }

        /// <summary>
        /// Returns true only when the photos permission ends up Granted, either already or after a
        /// request. A rationale alert is shown first when the platform asks for one. A final
        /// Unknown status returns false with no alert, any other denied status shows a denial
        /// alert, and an exception is logged, alerted and also yields false.
        /// </summary>
        private async Task<bool> CheckPermissionsAsync()
        {
            bool retVal = false;
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                    {
                        await Prometheus.DisplayAlert("Alert", "Need Storage permission to access to your photos.", "Ok", "Cancel");
                    }
                    status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    retVal = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await Prometheus.DisplayAlert("Alert", "Permission Denied. Can not continue, try again.", "Ok", "Cancel");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await Prometheus.DisplayAlert("Alert", "Error. Can not continue, try again.", "Ok", "Cancel");
            }

            return retVal;
        }

        /// <summary>
        /// _savedoldestid takes the _data of the first item in each successful reply.
        /// OldestMessageId is sent as oldest_id only while _isLoadingMore is true, and it is
        /// cleared on every load. _isLoadingMore is reset after each successful reply. _canLoadMore
        /// decides whether a loader row is appended, and _isLoading keeps two loads from running at
        /// once.
        /// </summary>
        public string _savedoldestid { get; set; }
        public string OldestMessageId { get; set; }
        public bool _isLoadingMore { get; set; }
        public bool _canLoadMore { get; set; }
        private bool _isLoading { get; set; }
        /// <summary>
        /// Requests a page of messages and merges it into Messages when the reply comes back. In
        /// refresh mode (_isLoadingMore false) it sends last_message and puts the new items at the
        /// front. In load-more mode it sends oldest_id and appends the items at the back.
        /// </summary>
        public async void LoadMessages()
        {
            try
            {
                // If another load is running, this call polls once a second for at most 15
                // seconds. If that load still has not finished, this call is dropped rather than
                // queued.
                for (int seconds = 0; seconds < 15 && _isLoading; seconds++)
                {
                    await Task.Delay(1000);
                }
                if (_isLoading)
                {
                    return;
                }
                // Set before the request. It is cleared in OnResult after the reply is handled, in
                // OnError, or in the catch.
                _isLoading = true;
                Dictionary<string, string> otherparams = new Dictionary<string, string>();
                otherparams["action"] = "get_messages";
                otherparams["indice_sede"] = "0";
                // Refreshes and older-page loads are told apart by which of last_message and
                // oldest_id is present. A refresh with no LastMessage yet sends neither.
                if (!string.IsNullOrWhiteSpace(LastMessage) && !_isLoadingMore)
                {
                    otherparams["last_message"] = LastMessage;
                }
                otherparams["id_iscritto"] = IdIscritto;
                otherparams["sessione_cliente"] = SessioneIscritto;
                otherparams["id_utente_selected"] = ChatPage.IdUtenteSelected;
                otherparams["id_chat"] = ChatPage.IdChat;
                otherparams["chat_activity_id"] = IdAttivita;
                otherparams["lazy_loading_enabled"] = "1";
                if (!string.IsNullOrWhiteSpace(OldestMessageId) && _isLoadingMore)
                {
                    otherparams["oldest_id"] = OldestMessageId;
                }
                otherparams["device_height"] = deviceInfo.ScreenHeight.ToString();
                // Cleared right after it is read, so a later call cannot send a stale oldest_id.
                OldestMessageId = null;

                var hh = new global::Prometheus.Core.Utils.HttpHelper();
                hh.Get<Messaggi>(Api, otherparams);
                hh.OnResult += (sender, e) =>
                {
                    var res = ((Valsaria.Utils.HttpHelperEventArgs<Messaggi>)e).response;

                    // When Success is not 1, only _isLoading is reset. Messages, including any
                    // loader row, is left as it was.
                    if (res.Success == 1)
                    {
                        // The title falls back to senderName only when the page has none yet.
                        if (String.IsNullOrWhiteSpace(ChatPage.Title))
                        {
                            ChatPage.Title = senderName;
                        }
                        // A banned chat gets the suffix on its title and has its send button,
                        // media button and text frame hidden.
                        if (res.bannato == "1"){
                            ChatPage.Title = ChatPage.Title + " (Bannato)";
                            ChatPage.SendButtonVisible = false;
                            ChatPage.MediaButtonVisible = false;
                            ChatPage.TextFrameVisible = false;
                        }
                        ChatPage.Assegnato = res.utenti_assegnati;
                        ChatPage.Bannato = res.bannato;
                        ChatPage.GestioneCredito = res.gestione_credito;
                        
                        // The trailing loader row is removed before merging, so new items are not
                        // placed after it. It is added back at the end below if more pages remain.
                        if (Messages.Count > 0 && Messages[Messages.Count - 1].isLoader)
                        {
                            Messages.Remove(Messages[Messages.Count - 1]);
                        }

                        for (int i = 0; i < res.messages.Count; i++)
                        {
                            // An empty IdChat means a one-to-one chat. There, messages whose
                            // Recipient does not contain "iscritto" are renamed to senderName, and
                            // the others supply NomeSede.
                            if (ChatPage.IdChat == "")
                            {
                                if (!res.messages[i].Recipient.Contains("iscritto"))
                                {
                                    res.messages[i].Nome = senderName;
                                }
                                else
                                {
                                    NomeSede = res.messages[i].Nome_sede;
                                }
                            }
                            // Runs inside the loop, so _savedoldestid is set once per item, always
                            // to the _data of the reply's first item.
                            if (res.messages.Count > 0)
                            {
                                _savedoldestid = res.messages[0]._data;
                            }
                            // Refresh path. Inserting each item at index 0 reverses the batch: a
                            // reply of a, b, c puts c, b, a at the front, and LastMessage ends as
                            // c._data unless c is a disclaimer.
                            if (!_isLoadingMore)
                            {
                                Messages.Insert(0, res.messages[i]);
                                if (res.messages[i].Recipient != "disclaimer")
                                {
                                    LastMessage = res.messages[i]._data;
                                }
                                NomeSede = res.messages[i].Nome_sede;
                            }
                            else
                            {
                                // Load-more path. With 3 items, i = 0, 1, 2 gives reverseIndex 2,
                                // 1, 0, so c, b, a are appended after the existing items. NomeSede
                                // is still read at index i.
                                int reverseIndex = res.messages.Count - 1 - i;
                                Messages.Add(res.messages[reverseIndex]);
                                NomeSede = res.messages[i].Nome_sede;
                            }

                            // With a chat id this is a group chat, so the participant and
                            // invitable lists come from the reply, and the title becomes the group
                            // name when there are more than two participants. With an empty
                            // messages list the loop never runs, so Assegnato keeps
                            // utenti_assegnati and AssegnabileA is not updated.
                            if (ChatPage.IdChat != "")
                            { // ho una chat id, quindi è gruppo, quindi aggiorno la lista degli assegnati e degli assegnabili
                                ChatPage.Assegnato = res.partecipanti;
                                ChatPage.AssegnabileA = res.utenti_invitabili;
                                if (ChatPage.Assegnato.Count > 2 && res.nome_gruppo != null && res.nome_gruppo != "")
                                {
                                    ChatPage.Title = res.nome_gruppo;
                                }
                            }
                            else
                            {
                                ChatPage.AssegnabileA = res.assegnabile_a;
                            }
                        }

                        // A page shorter than limit_number is the last one. For example, limit 20
                        // with 12 returned means no more older pages, so no loader row is added at
                        // the bottom. A refresh sent with last_message leaves _canLoadMore as it
                        // was.
                        if (res.messages.Count < res.limit_number && !otherparams.ContainsKey("last_message"))
                        {
                            _canLoadMore = false;
                        }
                        else if (!otherparams.ContainsKey("last_message")){
                            _canLoadMore = true;
                        }

                        // The loader row goes last, after all merged items, so it stays the final
                        // element that the next reply checks and removes.
                        if (_canLoadMore)
                        {
                            Messaggio emptyMessage = new Messaggio { isLoader = true };
                            Messages.Add(emptyMessage);

                        }

                        _isLoadingMore = false;

                        // The friendship state and the notification badge are refreshed after
                        // every successful load, including loads started by send and upload.
                        HandleFriendshipStatusChanged(res.friendship_status);
                        NotificationManager.UpdateBadge(false);
                    }
                    _isLoading = false;
                };

                hh.OnError += (sender, e) =>
                {
                    _isLoading = false;
                };
            }
            catch (Exception ex)
            {
                Prometheus.DisplayUnknownError(ex);
                _isLoading = false;
            }
        }

        /// <summary>
        /// The friendship status most recently applied to the page. It stays null until a community
        /// chat reply carries one.
        /// </summary>
        FriendshipStatus frienshipStatus { get; set; }
        /// <summary>
        /// Skips non-community chats and replies without a status. The page is rebuilt only when
        /// the status code differs from the stored one, so repeated loads with the same code leave
        /// the toolbar alone.
        /// </summary>
        private void HandleFriendshipStatusChanged(FriendshipStatus newStaus)
        {
            if (!ChatPage.IsCommunityChat || newStaus == null) {
                return;
            }
            if (frienshipStatus == null || frienshipStatus.status != newStaus.status)
            {
                UpdateStatus(newStaus);
            }
        }

        /// <summary>
        /// Stores the status before checking it, so a blank code is remembered but leaves the page
        /// and toolbar untouched. Codes 0, 1 and 3 enable chat and hide the accept/decline view.
        /// Code 2 enables chat and shows that view. Codes 4 and 5 disable chat. Any other code
        /// throws after it has been stored.
        /// </summary>
        private void UpdateStatus(FriendshipStatus newStaus)
        {
            this.frienshipStatus = newStaus;
            if (frienshipStatus == null || string.IsNullOrWhiteSpace(frienshipStatus.status))
            {
                return;
            }

            switch (frienshipStatus.status)
            {
                case "0":
                    ChatPage.ChatInterfaceIsEnabled = true;
                    ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                    ChatPage.AcceptDeclineFriendshipViewIsVisible = false;
                    break;
                case "1":
                    ChatPage.ChatInterfaceIsEnabled = true;
                    ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                    ChatPage.AcceptDeclineFriendshipViewIsVisible = false;
                    break;
                case "2":
                    ChatPage.ChatInterfaceIsEnabled = true;
                    ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                    ChatPage.AcceptDeclineFriendshipViewIsVisible = true;
                    break;
                case "3":
                    ChatPage.ChatInterfaceIsEnabled = true;
                    ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                    ChatPage.AcceptDeclineFriendshipViewIsVisible = false;
                    break;
                case "4":
                case "5":
                    ChatPage.ChatInterfaceIsEnabled = false;
                    ChatPage.TextViewPlaceHolder = "Chat Disabilitata";
                    ChatPage.AcceptDeclineFriendshipViewIsVisible = false;
                    break;
                default:
                    throw new NotImplementedException("The frienship status with code " + frienshipStatus.status + " is not implemented");
            }
            SetCommunityToolbarItems();
        }

        /// <summary>
        /// Clears the toolbar on every call. The menu item is added back only for codes 1, 2 and 3,
        /// which are the codes HandleCommunityMenu has options for.
        /// </summary>
        private void SetCommunityToolbarItems()
        {
            ChatPage.ToolbarItems.Clear();
            if (frienshipStatus == null || string.IsNullOrWhiteSpace(frienshipStatus.status))
            {
                return;
            }
            if (frienshipStatus.status == "1" ||
                frienshipStatus.status == "2" ||
                frienshipStatus.status == "3"
)
            {
                ChatPage.ToolbarItems.Add(new ToolbarItem("Menu", "moreVertical.png", HandleCommunityMenu, ToolbarItemOrder.Default, 0));
            }
        }

        /// <summary>
        /// Builds the menu options from the current code and dispatches on the returned label, so
        /// the labels added here and the cases below must stay identical. Cancel returns "Annulla",
        /// which matches no case and does nothing.
        /// </summary>
        private async void HandleCommunityMenu()
        {
            if (frienshipStatus == null || string.IsNullOrWhiteSpace(frienshipStatus.status))
            {
                return;
            }
            List<string> commands = new List<string>();
            switch (frienshipStatus.status)
            {
                case "1":
                    commands.Add("Elimina Conversazione");
                    commands.Add("Rimuovi dagli amici");
                    break;
                case "2":
                    commands.Add("Elimina Conversazione");
                    commands.Add("Non accettare l'amicizia");
                    break;
                case "3":
                    commands.Add("Elimina Conversazione");
                    break;
            }
            if (commands.Count > 0)
            {
                string result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Menu", "Annulla", null, commands.ToArray());
                if (string.IsNullOrWhiteSpace(result))
                {
                    return;
                }
                switch (result)
                {
                    case "Elimina Conversazione":
                        DeleteChatMessages();
                        break;
                    case "Rimuovi dagli amici":
                        RemoveFriendship();
                        break;
                    case "Non accettare l'amicizia":
                        DeclineFriendship();
                        break;
                }
            }
        }

        /// <summary>
        /// Sends value 1 and, on success, reloads the messages so the reply brings the new
        /// friendship status to HandleFriendshipStatusChanged.
        /// </summary>
        private void AcceptFriendship()
        {
            UpdateFriendship("1", () =>
            {
                LoadMessages();
            });
        }

        /// <summary>
        /// Asks for confirmation, sends value 0 and pops the page once the server reports success.
        /// </summary>
        private async void DeclineFriendship()
        {
            var result = await Prometheus.DisplayAlert("Richiesta d'amicizia", "Sei sicuro di voler rifiutare questa richiesta d'amicizia?", "RIFIUTA", "ANNULLA", AlertKind.Generic);
            if (!result)
            {
                return;
            }
            UpdateFriendship("0", () =>
            {
                ControllerPage.PopBack(true);
            });
        }

        /// <summary>
        /// Sends the same value 0 as declining, after its own confirmation, and then also pops the
        /// page.
        /// </summary>
        private async void RemoveFriendship()
        {
            var result = await Prometheus.DisplayAlert("Richiesta d'amicizia", "Sei sicuro di voler eliminare questa amicizia?", "ELIMINA", "ANNULLA", AlertKind.Generic);
            if (!result)
            {
                return;
            }
            UpdateFriendship("0", () =>
            {
                ControllerPage.PopBack(true);
            });
        }

        /// <summary>
        /// After confirmation, posts delete_chat with the global loading flag on. The flag is
        /// cleared in both callbacks. Success shows a confirmation and pops the page, and a failed
        /// reply shows the server's Error text.
        /// </summary>
        private async void DeleteChatMessages()
        {
            var result = await Prometheus.DisplayAlert("Elimina Conversazione", "Sei sicuro di voler eliminare tutti i messaggi presenti in questa conversazione?", "ELIMINA", "ANNULLA", AlertKind.Generic);
            if (!result)
            {
                return;
            }
            Prometheus.AppIsLoading = true;
            global::Prometheus.Core.Utils.HttpHelper hh = new global::Prometheus.Core.Utils.HttpHelper();
            Dictionary<string, string> otherparams = new Dictionary<string, string>();
            otherparams["action"] = "delete_chat";
            otherparams["indice_sede"] = "0";
            otherparams["last_message"] = LastMessage;
            otherparams["id_iscritto"] = IdIscritto;
            otherparams["sessione_cliente"] = SessioneIscritto;
            otherparams["id_utente_selected"] = ChatPage.IdUtenteSelected;
            otherparams["id_chat"] = ChatPage.IdChat;
            // IdAttivita gets ".0" appended, so "12" is sent as "12.0". The send, upload and
            // friendship requests use the same form.
            otherparams["attivita_selezionate"] = IdAttivita + ".0";
            hh.OnResult += async (sender, e) =>
            {
                var res = ((Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e).response;

                Prometheus.AppIsLoading = false;
                if (res.Success == 1)
                {
                    await Prometheus.DisplayAlert("Conversazione Eliminata", "Tutti i messaggi presenti in questa conversazione sono stati eliminati", "CHIUDI", AlertKind.Success);
                    ControllerPage.PopBack(true);
                }
                else
                {
                    await Prometheus.DisplayError(res.Error);
                }
            };

            hh.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
            // Post is started only after both handlers are attached.
            hh.Post<Valsaria.Utils.HttpResponse>(Api, null, otherparams);

        }

        /// <summary>
        /// Shared by accept, decline and remove. It runs onCompletion only when the reply's Success
        /// is 1. A failed reply shows the server error, a transport error shows a generic error,
        /// and both clear the loading flag.
        /// </summary>
        private void UpdateFriendship(string val, Action onCompletion = null)
        {
            Prometheus.AppIsLoading = true;
            global::Prometheus.Core.Utils.HttpHelper hh = new global::Prometheus.Core.Utils.HttpHelper();
            Dictionary<string, string> otherparams = new Dictionary<string, string>();
            otherparams["action"] = "update_friendship";
            otherparams["value"] = val;
            otherparams["indice_sede"] = "0";
            otherparams["last_message"] = LastMessage;
            otherparams["id_iscritto"] = IdIscritto;
            otherparams["sessione_cliente"] = SessioneIscritto;
            otherparams["id_utente_selected"] = ChatPage.IdUtenteSelected;
            otherparams["id_chat"] = ChatPage.IdChat;
            otherparams["attivita_selezionate"] = IdAttivita + ".0";
            hh.OnResult += (sender, e) =>
            {
                var resp = ((Valsaria.Utils.HttpHelperEventArgs<Valsaria.Utils.HttpResponse>)e).response;
                Prometheus.AppIsLoading = false;
                if (resp.Success == 1)
                {
                    onCompletion?.Invoke();
                }
                else
                {
                    Prometheus.DisplayError(resp.Error);
                }
            };

            hh.OnError += (sender, e) =>
            {
                Prometheus.AppIsLoading = false;
                Prometheus.DisplayUnknownError(e);
            };
            hh.Post<Valsaria.Utils.HttpResponse>(Api, null, otherparams);
        }

        /*
         * Funzione per inviare i messaggi 
         * Esegue la richiesta POST che invia i dati raccolti durante la data entry alle api
         * @text è il messaggio da inviare
         */
        public async void SendMessage(string text)
        {

            // Clears the input and locks the send button while the request runs.
            // ShowHideSpinnigWheel is called here and again once in each callback, so the calls
            // stay paired.
            ChatPage.TextViewText = "";
            ChatPage.TextViewPlaceHolder = "Invio in corso...";
            ChatPage.ShowHideSpinnigWheel();
            ChatPage.SendButtonEneabled = false;


            // Waits 100 ms before building and starting the request.
            await Task.Delay(100);

            Dictionary<string, string> otherparams = new Dictionary<string, string>();
            otherparams["action"] = "send_message";
            otherparams["indice_sede"] = "0";
            otherparams["last_message"] = LastMessage;
            otherparams["id_iscritto"] = IdIscritto;
            otherparams["sessione_cliente"] = SessioneIscritto;
            otherparams["testo"] = text;
            otherparams["id_utente_selected"] = ChatPage.IdUtenteSelected;
            otherparams["id_chat"] = ChatPage.IdChat;
            otherparams["attivita_selezionate"] = IdAttivita + ".0";
            global::Prometheus.Core.Utils.HttpHelper hh = new global::Prometheus.Core.Utils.HttpHelper();
            hh.Post<SendResponse>(Api, null, otherparams);
            hh.OnResult += (sender, e) =>
            {
                var res = ((Valsaria.Utils.HttpHelperEventArgs<SendResponse>)e).response;

                if (res.Success == 1)
                {
                    OutGoingText = null;
                    // The group lists are replaced only when the reply carries both of them.
                    if (res.partecipanti != null && res.utenti_invitabili != null)
                    {
                        ChatPage.Assegnato = res.partecipanti;
                        ChatPage.AssegnabileA = res.utenti_invitabili;
                    }
                    // A reply with a real chat id (not empty, not "0") sets IdChat, so later loads
                    // and sends are made for that chat.
                    if (res.id_chat != null && res.id_chat != "" && res.id_chat != "0")
                    {
                        ChatPage.IdChat = res.id_chat;
                    }
                    ChatPage.TextViewText = null;
                    // Assegnato is set to utenti_assegnati whatever was set above, and then a
                    // refresh fetches the new message using LastMessage.
                    ChatPage.Assegnato = res.utenti_assegnati;
                    LoadMessages();

                }
                else
                {
                    // On a failed reply the typed text is put back so it can be sent again.
                    ChatPage.TextViewText = text;
                }
                ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                ChatPage.SendButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheel();
            };

            hh.OnError += (sender, e) =>
            {
                ChatPage.TextViewText = text;
                ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                ChatPage.SendButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheel();
            };

        }

        /// <summary>
        /// Offers only the sources the device supports, plus a generic file entry when an
        /// IMediaPicker can be resolved. If no source is available it shows a warning instead of an
        /// empty sheet.
        /// </summary>
        public async void ChoosePic()
        {
            var title = global::Prometheus.Resources.Strings.Get("MediaActionSheetTitle");

            var buttons = new List<string>();

            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                buttons.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"));
            }
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                buttons.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCamera"));
            }
            if (CrossMedia.Current.IsPickVideoSupported)
            {
                buttons.Add(global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"));
            }
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported)
            {
                buttons.Add(global::Prometheus.Resources.Strings.Get("VideoFromCamera"));
            }

            var pickerService = DependencyService.Get<IMediaPicker>(DependencyFetchTarget.NewInstance);

            if (pickerService != null)
            {
                buttons.Add(global::Prometheus.Resources.Strings.Get("GenericFile"));
            }

            if (buttons.Count == 0)
            {
                await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning"),
                                                    global::Prometheus.Resources.Strings.Get("MediaPickError"),
                                                    Valsaria.Resources.Strings.Get("Close"), AlertKind.Generic);
                return;
            }

            string[] actions = buttons.ToArray();
            // The chosen label is compared below with the same localized strings used to build the
            // sheet, so each option is recognised by its label.
            string result = await ChatPage.DisplayActionSheet(title, Valsaria.Resources.Strings.Get("Close"), null, actions);

            MediaFile mediaFile = null;
            try
            {
                if (result == global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"))
                {
                    // The multi-photo path reports its results through the picker delegate, so
                    // mediaFile stays null and nothing is uploaded here.
                    SelectMultipleImages();
                }
                else if (result == global::Prometheus.Resources.Strings.Get("PhotoFromCamera"))
                {
                    // The file name comes from the current UTC time in yyyyMMdd_HHmmss form, with
                    // a compression quality of 92 and a medium photo size.
                    StoreCameraMediaOptions cameraMediaStorageOptions = new StoreCameraMediaOptions
                    {
                        Directory = "Receipts", Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}.jpg", CompressionQuality = 92,
                        PhotoSize = PhotoSize.Medium, SaveMetaData = true
                    };
                    mediaFile = await CrossMedia.Current.TakePhotoAsync(cameraMediaStorageOptions);
                }
                else if (result == global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"))
                {
                    mediaFile = await CrossMedia.Current.PickVideoAsync();
                }
                else if (result == global::Prometheus.Resources.Strings.Get("VideoFromCamera"))
                {
                    StoreVideoOptions storeVideoOptions = new StoreVideoOptions
                    {
                        Directory = "Videos", Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}.mp4", Quality = VideoQuality.Low
                    };
                    mediaFile = await CrossMedia.Current.TakeVideoAsync(storeVideoOptions);
                }
                else if (result == global::Prometheus.Resources.Strings.Get("GenericFile"))
                {
                    mediaFile = null;
                    try
                    {
                        // Setting the handler to null before subscribing keeps repeated choices
                        // from stacking OnMediaSelected handlers on the picker.
                        pickerService.OnMediaSelected = null;
                        pickerService.OnMediaSelected += (sender, inputArgs) =>
                        {
                            var pickedFile = inputArgs.MediaFile;
                            var selectedFile = new MediaFile(pickedFile.Path, () => pickedFile.Source, null, null);
                            HandleFileSelection(selectedFile.GetStream(), selectedFile.Path);
                        };
                        pickerService.OnError += (sender, errorArgs) =>
                        {
                            Prometheus.DisplayError("Accesso al file selezionato non riuscito, perova con un altro file.");
                        };
                        // The call is not awaited. The file arrives through OnMediaSelected, which
                        // wraps it as a MediaFile and passes it to HandleFileSelection.
                        pickerService.SelectFileAsync(new Valsaria.Services.Media.Core.FilePickerOptions(), GetHashCode());
                    }
                    catch (Exception ex)
                    {
                        await Prometheus.DisplayError("Questa funzionalità non è ancora supportata per questo dispositivo.", ex);
                    }
                }
                else
                {
                    // Dismissing the sheet, or any label not listed above, ends the method without
                    // uploading.
                    return;
                }

                // Reached by the camera, camera-roll video and recorded-video paths. It is skipped
                // when capture is cancelled and mediaFile stays null.
                if (mediaFile != null)
                {
                    HandleFileSelection(mediaFile.GetStream(), mediaFile.Path);
                }
            }
            catch (Exception e)
            {
                await Prometheus.DisplayUnknownError(e);
            }
        }

        /// <summary>
        /// Runs on the main thread. It reads the whole stream into memory, rejects empty files and
        /// files over 20,000,000 bytes (a 25,000,000-byte file is refused), and uploads the rest
        /// under the last segment of their path.
        /// </summary>
        private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {

                var streams = mediaFileStream;
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    streams.CopyTo(ms);
                    data = ms.ToArray();
                }

                if (data == null || data.Length == 0)
                {
                    Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
                    return;
                }
                if (data.Length > 20000000) // 20 MB limit
                {
                    Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
                    return;
                }
                UploadImage(data, GetFileNameFromPath(mediaFilePath));
            });
        }
            /*
            * La funzione esegue la richiesta POST per inviare il file alle api
           */
            public   void UploadImage(byte[] upfilebytes, string filename) 
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {             
                    ChatPage.MediaButtonEneabled = false;
                    ChatPage.ShowHideSpinnigWheelMedia();
                    await Task.Delay(100);

                    var client = new HttpClient();
                    var content = new MultipartFormDataContent();
                    var fileBytesContent = new ByteArrayContent(upfilebytes);
                    var fileStringContent = new StringContent("prova");
                    content.Add(fileBytesContent, "media", filename);
                    content.Add(fileStringContent, "testo");

                    Dictionary<string, string> otherparams = new Dictionary<string, string>();
                        otherparams["action"] = "send_media";
                        otherparams["indice_sede"] = "0";
                        otherparams["last_message"] = LastMessage;
                        otherparams["id_iscritto"] = IdIscritto;
                        otherparams["sessione_cliente"] =  SessioneIscritto;
                        otherparams["id_utente_selected"] = ChatPage.IdUtenteSelected;
                        otherparams["id_chat"] = ChatPage.IdChat;
                        otherparams["attivita_selezionate"] = IdAttivita + ".0";
                        // Merges in the extra query parameters that Configs supplies before the
                        // values are encoded.
                        otherparams = Configs.AddStaticHttpQueryParams(otherparams, false);
                        string sUrl = "";
                        var values = new List<KeyValuePair<string, string>>();
                        foreach (KeyValuePair<string, string> kvp in otherparams)
                        {
                            values.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
                        }
                        // Encodes the pairs as form data, for example
                        // action=send_media&indice_sede=0, and appends them to the URL after a
                        // question mark.
                        sUrl = new FormUrlEncodedContent(values).ReadAsStringAsync().Result;
                        var response = await client.PostAsync(Configs.BaseUrl + "/" + Api + "?" + sUrl, content);

                        var responseString = response.Content.ReadAsStringAsync().Result;
                        var deserializedResponse = JsonConvert.DeserializeObject<SendResponse>(responseString);

                        if (deserializedResponse.Success == 1)
                        {
                            OutGoingText = null;
                            // Unlike SendMessage, the group lists are replaced only when IdChat is
                            // non-empty and both lists are present.
                            if (ChatPage.IdChat != "" && deserializedResponse.partecipanti != null && deserializedResponse.utenti_invitabili != null)
                            {   // ho una chat id, quindi è gruppo, quindi aggiorno la lista degli assegnati e degli assegnabili
                                ChatPage.Assegnato = deserializedResponse.partecipanti;
                                ChatPage.AssegnabileA = deserializedResponse.utenti_invitabili;
                            }
                            if (deserializedResponse.id_chat != null && deserializedResponse.id_chat != "" && deserializedResponse.id_chat != "0")
                            {
                                ChatPage.IdChat = deserializedResponse.id_chat;
                            }
                            ChatPage.Assegnato = deserializedResponse.utenti_assegnati;
                            // As with text, a successful upload triggers a refresh that brings in
                            // the new media message.
                            LoadMessages();
                        }
                        else
                        {
                            await Prometheus.DisplayError("Invio del file non riuscito, riprova.");
                        }
            }
            catch (Exception ex) 
            {
                await Prometheus.DisplayUnknownError(ex);
            }
            // These run after the try/catch, so the media button is re-enabled and the spinner
            // call is paired after success, a failed reply or an exception.
            ChatPage.MediaButtonEneabled = true;
            ChatPage.ShowHideSpinnigWheelMedia();
            });
           

        }
    

        /// <summary>
        /// The factory builds a new MemoryStream over the same array each time the image source is
        /// read, so the source can be loaded more than once.
        /// </summary>
        public static ImageSource ByteToImageSource(byte[] imageData)
        {
            ImageSource imageSourceToReturn = ImageSource.FromStream(() => new MemoryStream(imageData));
            return imageSourceToReturn;
        }

        /// <summary>
        /// Returns the text after the last '/', so "/a/b/photo.jpg" gives "photo.jpg". A path with
        /// no '/' is returned whole.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            string[] spliter = path.Split('/');
            return spliter.Last();
        }

        #region IMultiMediaPickerServiceDelegate

        /// <summary>
        /// Single-item picks are ignored. Only the completed batch is handled.
        /// </summary>
        public void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {
        }

        /// <summary>
        /// Asks once to confirm the whole batch. Each file is then opened for reading and goes
        /// through HandleFileSelection, so each is size-checked and uploaded as its own request.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("SendinFileTitle"),
                                                      global::Prometheus.Resources.Strings.Get("SendinFileConfirm"),
                                                      global::Prometheus.FirstTheme.Resources.Strings.Get("Send"),
                                                      Valsaria.Resources.Strings.Get("Cancel"));
                if (!result)
                {
                    return;
                }

                foreach (var pickerMediaFile in pickerMediaFiles)
                {
                    var filePath = pickerMediaFile.Path;
                    HandleFileSelection(new FileStream(filePath, FileMode.Open, FileAccess.Read), filePath);
                }
            });
        }

        #endregion
    }
}
