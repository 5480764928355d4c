/*
 * View model for a chat screen that loads a conversation from "api_chat.php", sends text messages
 * and uploads photos, videos or files picked by the user. LoadMessages fills the bound Messages
 * collection through an HttpHelper callback, and the same callback enables or disables the page's
 * input, title and toolbar. SendMessage and UploadImage post to the same endpoint and then call
 * LoadMessages again so the new item appears. Media comes in two ways: ChoosePic returns a single
 * file directly, while multi-select picks come back through the OnMediaPicked callbacks. Both
 * paths end in HandleFileSelection and then UploadImage. The _isLoading flag is shared so that
 * only one load runs at a time.
 */
using Prometheus.Core.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using static Plugin.Permissions.CrossPermissions;
using Prometheus.Utils;
using Plugin.Permissions;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Prometheus.Core.Utils;
using System.Windows.Input;
using Valsaria.Utils;
using Prometheus.Navigation;
using Valsaria.Resources;
using Valsaria.Services.Media;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prometheus.FirstTheme.Product.Chat;

namespace Prometheus.FirstTheme.Messages.ChatWD
{
    /// <summary>
    /// Also serves as the multi-media picker's delegate, so photos and videos picked in bulk come
    /// back through OnMediaPickedCompleted.
    /// </summary>
    public class MainPageViewModel : BaseViewModel, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// The _data value of the newest ordinary message already shown. On a normal load it is
        /// sent as last_message so the server returns only newer items, and it is also sent with
        /// every outgoing message.
        /// </summary>
        public string LastMessage { get; set; }
        public string IndiceSede { get; set; }
        public string IdAttivita { get; set; }
        public string IdDestinatario { get; set; }
        public string senderName { get; set; }
        public string IdIscritto { get; set; }
        public string NomeSede { get; set; }

        public string UserNome { get; set; }

        private ObservableCollection<Messaggio> messagesList;

        public string senderID { get; set; } = "1";

        public ChatPageWD ChatPage { get; set; }

        public ToolbarItem actions { get; set; }
        /// <summary>
        /// Supplies the screen height sent with each load request as device_height.
        /// </summary>
        private IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();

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
        public ImageSource ImageSource { get; set; }
        public ObservableCollection<PickerMediaFile> Media { get; set; }

        /// <summary>
        /// Ids of every message already added to Messages, used to skip duplicates across loads.
        /// RefreshMessages does not clear it.
        /// </summary>
        public List<string> MessagesIds { get; set; } = new List<string>();

        private IMultiMediaPickerService _multiMediaPickerService;

        /// <summary>
        /// Copies the activity and recipient ids from the page, shows a loader row in place of
        /// content, wires the commands and registers itself with the picker before starting the
        /// first load.
        /// </summary>
        public MainPageViewModel(string indiceSede, string senderName, ChatPageWD chatPage)
        {
            IndiceSede = indiceSede;
            this.senderName = senderName;
            ChatPage = chatPage;
            IdAttivita = chatPage.IdAttivita;
            IdDestinatario = chatPage.IdDestinatario;
            global::Prometheus.Core.Entities.User user = Valsaria.Utils.UserPreferences.JsonGet<global::Prometheus.Core.Entities.User>("user");
            // With no stored user, UserNome is an empty string, so messages addressed to reception
            // get an empty sender name.
            if (user == null)
            {
                UserNome = "";
            }
            else
            {
                UserNome = user.nome_utente;
            }

            Messages = new ObservableCollection<Messaggio>();
            // Placeholder row that LoadMessages removes when the first successful response
            // arrives.
            Messages.Add(new Messaggio
            {
                isLoader = true
            });
            OutGoingText = null;
            SendCommand = new Command(() =>
            {
                // Null or empty text is ignored, but whitespace-only text is still sent.
                if (outgoingText != null && outgoingText != "")
                {
                    SendMessage(OutGoingText);
                }
            });
            SendMediaCommand = new Command(() =>
            {
                ChoosePic();
            });

            var multiMediaPicker = DependencyService.Get<IMultiMediaPickerInstanceService>();
            _multiMediaPickerService = multiMediaPicker.GetMultiMediaPickerService();
            // Without this registration, bulk picks started by SelectMultipleImages or
            // SelectMultipleVideos would have no receiver for their results.
            _multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);

            // Not awaited, so the constructor returns before any messages arrive.
            LoadMessages();
        }

        /// <summary>
        /// Media is reset before picking. The chosen files are not returned here; they arrive later
        /// in OnMediaPickedCompleted.
        /// </summary>
        async void SelectMultipleImages()
        {
            var hasPermission = await CheckPermissionsAsync();

            if (hasPermission)
            {
                Media = new ObservableCollection<PickerMediaFile>();
                await _multiMediaPickerService.PickPhotosAsync();
            }
        }

        async void SelectMultipleVideos()
        {
            var hasPermission = await CheckPermissionsAsync();

            if (hasPermission)
            {
                Media = new ObservableCollection<PickerMediaFile>();
                await _multiMediaPickerService.PickVideosAsync();
            }
        }

        /// <summary>
        /// Returns true only when the photos permission ends up granted. It asks the user only if
        /// the permission is not already granted.
        /// </summary>
        async Task<bool> CheckPermissionsAsync()
        {
            var retVal = false;

            try
            {
                var status = await Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (status != PermissionStatus.Granted)
                {
                    // The explanatory alert is shown only when the platform says a rationale is
                    // needed, and the request follows whatever the user answers.
                    if (await Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                    {
                        await Prometheus.DisplayAlert("Alert", "Need Storage permission to access to your photos.", "Ok", "Cancel", AlertKind.Undefined);
                    }

                    status = await Current.RequestPermissionAsync<PhotosPermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    retVal = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await Prometheus.DisplayAlert("Alert", "Permission Denied. Can not continue, try again.", "Ok", "Cancel", AlertKind.Undefined);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                await Prometheus.DisplayAlert("Alert", "Error. Can not continue, try again.", "Ok", "Cancel", AlertKind.Undefined);
            }

            return retVal;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts over with a new collection holding only a loader row. MessagesIds and LastMessage
        /// are kept, so messages seen before are not added again unless they are disclaimers or
        /// preset messages.
        /// </summary>
        public void RefreshMessages()
        {
            Messages = new ObservableCollection<Messaggio>();
            Messages.Add(new Messaggio
            {
                isLoader = true
            });
            LoadMessages();
        }

        /// <summary>
        /// Holds the _data value of the first item in the latest response. It is written here but
        /// never copied into OldestMessageId.
        /// </summary>
        public string _savedoldestid { get; set; }
        /// <summary>
        /// When set together with _isLoadingMore, it is sent as oldest_id. It is cleared on every
        /// load, so it is used only once.
        /// </summary>
        public string OldestMessageId { get; set; }
        /// <summary>
        /// Marks a request for older messages. In that case last_message is left out, results are
        /// appended at the end, and the flag is reset after each successful response.
        /// </summary>
        public bool _isLoadingMore { get; set; } = false;
        /// <summary>
        /// True when more older messages may exist. In that case a loader row is left at the end of
        /// the list.
        /// </summary>
        public bool _canLoadMore { get; set; } = false;

        bool _isLoading { get; set; } = false;
        /// <summary>
        /// If another load is running, this waits in 1 second steps for up to 15 checks (about 15
        /// seconds) and then gives up without loading. Otherwise it marks itself as loading and
        /// issues one request. The response is applied in the OnResult handler, which also clears
        /// _isLoading.
        /// </summary>
        public async void LoadMessages()
        {
            try
            {
                for (int count = 0; count < 15; count++)
                {
                    if (_isLoading)
                    {
                        await Task.Delay(1000);
                    }
                    else
                    {
                        break;
                    }
                }
                if (_isLoading == true)
                {
                    return;
                }
                _isLoading = true;
                // Removes the "Gestisci" item added by a previous response, so a later response
                // that adds it again does not produce two of them.
                ChatPage.ToolbarItems.Remove(actions);
                var parametri = new Dictionary<string, string>()
                    {
                        { "action", "get_messages" },
                        { "indice_sede", IndiceSede },

                };
                // Normal loads ask only for messages newer than LastMessage. Load-more requests
                // leave it out and send oldest_id instead.
                if (!string.IsNullOrWhiteSpace(LastMessage) && !_isLoadingMore)
                {
                    parametri["last_message"] = LastMessage;
                }
                parametri["lazy_loading_enabled"] = "1";

                if (!string.IsNullOrWhiteSpace(OldestMessageId) && _isLoadingMore)
                {
                    parametri["oldest_id"] = OldestMessageId;
                }
                parametri["device_height"] = deviceInfo.ScreenHeight.ToString();

                    if (!string.IsNullOrWhiteSpace(IdAttivita))
                {
                    parametri["activity_id"] = IdAttivita;
                }
                if (!string.IsNullOrWhiteSpace(IdDestinatario))
                {
                    parametri["destinatario_id"] = IdDestinatario;
                }
                // Cleared here, after being added to parametri, so a later normal load does not
                // send a stale oldest_id.
                OldestMessageId = null;
                global::Prometheus.Core.Utils.HttpHelper httpHelper = new Core.Utils.HttpHelper();
                httpHelper.Get<MessaggiWD>("api_chat.php", parametri, null, true);
                httpHelper.OnResult += (object s, EventArgs e) =>
                {


                    var eOb = (HttpHelperEventArgs<MessaggiWD>)e;
                    var messaggi = eOb.response;
                    // Any response whose Success is not 1 closes the page through
                    // ControllerPage.PopBack.
                    if (messaggi.Success == 1)
                    {
                        if (!string.IsNullOrWhiteSpace(messaggi.titolo_finestra))
                        {
                            ChatPage.Title = messaggi.titolo_finestra;
                        }
                        if (messaggi.show_chiudi == true)
                        {
                            actions = new ToolbarItem("Gestisci", null, () =>
                            {

                                ChatPage.ShowCustomActionsButtons();
                            });
                            ChatPage.ToolbarItems.Add(actions);

                            ChatPage.DaiVoto = messaggi.dai_voto;
                        }
                        // Drops the trailing loader row, whether it came from the constructor,
                        // RefreshMessages or the end of a previous load, before new rows are
                        // added.
                        if (Messages.Count > 0 && Messages[Messages.Count - 1].isLoader)
                        {
                            Messages.Remove(Messages[Messages.Count - 1]);
                        }

                        bool enableInput = false;
                        // Starts from the page's current state. Preset-message entries switch
                        // input off and "iscritto" entries switch it on, so the last matching
                        // entry in the response decides.
                        bool enableChatInterfaceIsEnabled = ChatPage.ChatInterfaceIsEnabled;
                        for (int i = 0; i < messaggi.messages.Count; i++)
                        {
                            // Recipient values sort entries into three groups: preset choices,
                            // messages from the enrolled side, which get senderName as Nome_sede,
                            // and messages from reception, which get UserNome and set enableInput.
                            if (messaggi.messages[i].Recipient == "messaggi_preimpostati")
                            {
                                enableChatInterfaceIsEnabled = false;
                            }
                            else
                                if (messaggi.messages[i].Recipient.Contains("iscritto"))
                            {
                                messaggi.messages[i].Nome_sede = senderName;
                                enableChatInterfaceIsEnabled = true;
                            }
                            else
                                if (messaggi.messages[i].Recipient.Contains("reception"))
                            {
                                messaggi.messages[i].Nome_sede = UserNome;
                                enableInput = true;
                            }
                            if (messaggi.messages.Count > 0)
                            {
                                _savedoldestid = messaggi.messages[0]._data;
                            }

                            // On a normal load each new item goes to index 0. A response [a, b, c]
                            // therefore leaves c first, then b, then a, ahead of the older rows.
                            if (!_isLoadingMore)
                            {
                                if (!MessagesIds.Contains(messaggi.messages[i].Id))
                                {
                                    MessagesIds.Add(messaggi.messages[i].Id);
                                    Messages.Insert(0, messaggi.messages[i]);
                                    // Disclaimers and preset messages never move LastMessage. Of
                                    // the other new items, the last one in the response sets it.
                                    if (messaggi.messages[i].Recipient != "disclaimer" && messaggi.messages[i].Recipient != "messaggi_preimpostati")
                                    {
                                        LastMessage = messaggi.messages[i]._data;
                                    }
                                    NomeSede = messaggi.messages[i].Nome_sede;
                                    IndiceSede = messaggi.messages[i].Indice_sede;
                                }
                                else
                                {
                                    // Repeated disclaimer and preset-message entries are still
                                    // inserted at the front on each load, even though their ids
                                    // were already seen.
                                    if (messaggi.messages[i].Recipient == "disclaimer" || messaggi.messages[i].Recipient == "messaggi_preimpostati")
                                    {
                                        Messages.Insert(0, messaggi.messages[i]);
                                        NomeSede = messaggi.messages[i].Nome_sede;
                                        IndiceSede = messaggi.messages[i].Indice_sede;
                                    }
                                }
                            }
                            else
                            {
                                // On load-more the response is walked from its end and appended.
                                // With 3 items, i = 0, 1, 2 appends items 2, 1 and 0, while the id
                                // check and recorded id use item i.
                                if (!MessagesIds.Contains(messaggi.messages[i].Id))
                                {
                                    MessagesIds.Add(messaggi.messages[i].Id);
                                    var index = messaggi.messages.Count - 1 - i;
                                    Messages.Add(messaggi.messages[index]);
                                    NomeSede = messaggi.messages[i].Nome_sede;
                                    IndiceSede = messaggi.messages[i].Indice_sede;
                                }
                            }
                        }
                        // When the response reports no preset messages, input is enabled no matter
                        // what the entries said. Otherwise a disabled input gets a hint: wait for
                        // a reply if a reception message was seen, or pick a message if not.
                        if (messaggi.messaggi_preimpostati == false)
                        {
                            enableChatInterfaceIsEnabled = true;
                        }
                        else if (messaggi.messages.Count > 0 && enableChatInterfaceIsEnabled == false)
                        {
                            if (enableInput == true)
                            {
                                ChatPage.TextViewPlaceHolder = "Attendi una risposta";
                            }
                            else if (enableChatInterfaceIsEnabled == false)
                            {
                                ChatPage.TextViewPlaceHolder = "Seleziona un messaggio";
                            }
                        }
                        ChatPage.ChatInterfaceIsEnabled = enableChatInterfaceIsEnabled;
                        if (enableChatInterfaceIsEnabled == true)
                        {
                            ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                        }




                        // Loading stops only when a load-more returns fewer items than
                        // limit_number. With limit 20, a load-more returning 12 stops it, while a
                        // normal load always leaves the loader row at the end.
                        if (messaggi.messages.Count < messaggi.limit_number && _isLoadingMore)
                        {
                            _canLoadMore = false;
                        }
                        else
                        {
                            _canLoadMore = true;
                        }
                        if (_canLoadMore == true)
                        {
                            Messaggio messageloader = new Messaggio { isLoader = true };
                            Messages.Add(messageloader);
                        }
                        _isLoadingMore = false;
                        // Any read messages reported by the server trigger a badge update through
                        // NotificationManager.
                        if (messaggi.messaggi_letti > 0)
                        {
                            NotificationManager.UpdateBadge(false, 0);
                        }
                    }
                    else
                    {
                        ControllerPage.PopBack(true);
                    }
                    // Cleared in both the success and failure branches, and also in OnError, so a
                    // waiting LoadMessages can go ahead.
                    _isLoading = false;
                };
                httpHelper.OnError += (object s, System.Exception e) =>
                {
                    _isLoading = false;
                };
            }
            catch (Exception ex)
            {
                _isLoading = false;
                _isLoadingMore = false;
            }
        }

        /// <summary>
        /// When no callback is given, a successful send reloads the conversation. A caller that
        /// passes onSuccess takes over that reload.
        /// </summary>
        public async void SendMessage(string text, Action onSuccess = null)
        {
            if (onSuccess == null)
            {
                onSuccess += () =>
                {
                    LoadMessages();
                };
            }
            // The input is cleared and locked before the request. OutGoingText is cleared only
            // after a successful reply.
            ChatPage.TextViewText = "";
            ChatPage.TextViewPlaceHolder = "Invio in corso...";
            ChatPage.ShowHideSpinnigWheel();
            ChatPage.SendButtonEneabled = false;

            // Yields briefly before the request starts.
            await Task.Delay(100);

            var parametri = new Dictionary<string, string>()
                    {
                        { "action", "send_message" },
                        { "indice_sede", IndiceSede },
                        { "last_message", LastMessage },
                        { "testo", text },
                };
            if (!string.IsNullOrWhiteSpace(IdDestinatario))
            {
                parametri["destinatario_id"] = IdDestinatario;
            }
            // The shared static query parameters are merged in. If they contain activity_id,
            // attivita_selezionate becomes that id, a dot and IndiceSede; a non-blank IdAttivita
            // takes its place, so IdAttivita "7" with IndiceSede "3" gives "7.3".
            parametri = global::Prometheus.Core.Configs.AddStaticHttpQueryParams(parametri, false);
            if (parametri.ContainsKey("activity_id"))
            {
                parametri["attivita_selezionate"] = parametri["activity_id"] + "." + IndiceSede;
            }
            if (!string.IsNullOrWhiteSpace(IdAttivita))
            {
                parametri["attivita_selezionate"] = IdAttivita + "." + IndiceSede;
            }

            global::Prometheus.Core.Utils.HttpHelper httpHelper = new Core.Utils.HttpHelper();
            httpHelper.Get<SendResponse>("api_chat.php", parametri, null, true);
            httpHelper.OnResult += (object s, EventArgs e) =>
            {
                var eOb = (HttpHelperEventArgs<Core.Entities.SendResponse>)e;
                var sendresponse = eOb.response;
                // DaiVoto is set to true only after a successful send.
                if (sendresponse.Success == 1)
                {
                    ChatPage.DaiVoto = true;
                    onSuccess?.Invoke();
                    OutGoingText = null;
                }
                // Placeholder, send button and spinner are restored whether or not the send
                // succeeded. The ShowHideSpinnigWheel call pairs with the one made before sending.
                ChatPage.TextViewPlaceHolder = global::Prometheus.FirstTheme.Resources.Strings.Get("PlaceHolderText");
                ChatPage.SendButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheel();
            };
            // Transport errors restore the same controls but do not reload or clear OutGoingText.
            httpHelper.OnError += (object s, System.Exception e) =>
            {
                ChatPage.TextViewPlaceHolder = global::Prometheus.FirstTheme.Resources.Strings.Get("PlaceHolderText");
                ChatPage.SendButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheel();
            };
        }


        /// <summary>
        /// Offers only the sources the device supports. The user's choice is found by comparing the
        /// returned text with the same localized strings. Single files go to HandleFileSelection;
        /// camera-roll photos go through the multi-picker instead.
        /// </summary>
        public async void ChoosePic()
        {
            string actionSheetTitle = global::Prometheus.FirstTheme.Resources.Strings.Get("MediaActionSheetTitle");
            var actionsMenu = new List<string>();
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                actionsMenu.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"));
            }

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                actionsMenu.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCamera"));
            }

            if (CrossMedia.Current.IsPickVideoSupported)
            {
                actionsMenu.Add(global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"));
            }

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported)
            {
                actionsMenu.Add(global::Prometheus.Resources.Strings.Get("VideoFromCamera"));
            }

            // A generic-file entry appears only when an IMediaPicker implementation is registered,
            // and a new instance is fetched for each call.
            var mediaPicker = DependencyService.Get<IMediaPicker>(DependencyFetchTarget.NewInstance);
            if (mediaPicker != null)
            {
                actionsMenu.Add(global::Prometheus.Resources.Strings.Get("GenericFile"));
            }

            // With no source available, a warning is shown and nothing else happens.
            if (actionsMenu.Count == 0)
            {
                await Prometheus.DisplayAlert(Strings.Get("Warning"), global::Prometheus.Resources.Strings.Get("MediaPickError"), Strings.Get("Close"), AlertKind.Generic);
                return;
            }

            string[] actions = actionsMenu.ToArray();
            // Close or any other text that matches no entry leaves mediaFile null, so nothing is
            // uploaded.
            string action = await ChatPage.DisplayActionSheet(actionSheetTitle, Strings.Get("Close"), null, actions);
            MediaFile mediaFile = null;
            try
            {
                if (action == global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"))
                {
                    // Returns at once. The chosen photos arrive through OnMediaPickedCompleted,
                    // not through mediaFile.
                    SelectMultipleImages();
                }
                else if (action == global::Prometheus.Resources.Strings.Get("PhotoFromCamera"))
                {
                    // The file name is the current UTC time in yyyyMMdd_HHmmss form, with a .jpg
                    // extension.
                    var mediaOptions = new StoreCameraMediaOptions
                    {
                        Directory = "Receipts",
                        Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}.jpg",
                        CompressionQuality = 92,
                        PhotoSize = PhotoSize.Medium,
                        SaveMetaData = true,
                    };
                    mediaFile = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                }
                else if (action == global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"))
                {
                    mediaFile = await CrossMedia.Current.PickVideoAsync();
                }
                else if (action == global::Prometheus.Resources.Strings.Get("VideoFromCamera"))
                {
                    var mediaOptions = new StoreVideoOptions
                    {
                        Directory = "Videos",
                        Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}.mp4",
                        Quality = VideoQuality.Low,
                    };
                    mediaFile = await CrossMedia.Current.TakeVideoAsync(mediaOptions);
                }
                else if (action == global::Prometheus.Resources.Strings.Get("GenericFile"))
                {
                    mediaFile = null;
                    try
                    {
                        // Handlers left from earlier picks on this instance are dropped first, so
                        // one selection triggers one upload.
                        mediaPicker.OnMediaSelected = null;
                        mediaPicker.OnMediaSelected += (sender, args) =>
                        {
                            var file = args.MediaFile;
                            // Wraps the picked file in a MediaFile whose stream comes from the
                            // picker's Source, so it can go through the same HandleFileSelection
                            // path as camera files.
                            var selectedMedia = new MediaFile(file.Path, () =>
                            {
                                return file.Source;
                            }, null, null);
                            HandleFileSelection(selectedMedia.GetStream(), selectedMedia.Path);
                        };
                        mediaPicker.OnError += (sender, args) =>
                        {
                            Prometheus.DisplayError("Accesso al file selezionato non riuscito, perova con un altro file.");
                        };
                        // Not awaited. The result arrives through the OnMediaSelected handler
                        // above, and GetHashCode() is passed as the second argument.
                        mediaPicker.SelectFileAsync(new Valsaria.Services.Media.Core.FilePickerOptions(), GetHashCode());
                    }
                    catch (Exception ex)
                    {
                        await Prometheus.DisplayError("Questa funzionalità non è ancora supportata per questo dispositivo.", ex);
                    }
                }

                if (mediaFile != null)
                {
                    HandleFileSelection(mediaFile.GetStream(), mediaFile.Path);
                }
            }
            catch (System.Exception ex)
            {
                await Prometheus.DisplayUnknownError(ex);
            }
        }

        /// <summary>
        /// Returns without doing anything when the path is null or empty. Otherwise the stream is
        /// read fully on the main thread and handed to UploadImage.
        /// </summary>
        void HandleFileSelection(System.IO.Stream mediaFileStream, string mediaFilePath)
        {
            if (string.IsNullOrEmpty(mediaFilePath))
                return;

            // ImageSource is not thread safe. Ensure we are invoking it in the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                byte[] mediaFileBytes;
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    mediaFileStream.CopyTo(memoryStream);
                    mediaFileBytes = memoryStream.ToArray();
                }

                // An empty file is reported as an error and not uploaded.
                if (mediaFileBytes == null || mediaFileBytes.Length == 0)
                {
                    Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
                    return;
                }

                // Files over 20,000,000 bytes are refused. A 25,000,000-byte video shows the "too
                // large" message, while one of exactly 20,000,000 bytes is uploaded.
                if (mediaFileBytes.Length > 20000000)
                {
                    Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
                    return;
                }

                UploadImage(mediaFileBytes, GetFileNameFromPath(mediaFilePath));
            });
        }

        /// <summary>
        /// Sends the bytes as a multipart "media" part, named after the file, with a fixed "testo"
        /// part. The routing parameters go URL-encoded in the query string, built the same way as
        /// in SendMessage.
        /// </summary>
        public void UploadImage(byte[] upfilebytes, string filename)
        {
            // ImageSource is not thread safe. Ensure we are invoking it in the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The media button is locked and its spinner is shown while the upload runs.
                    // Both are restored after the try block, even after an exception.
                    ChatPage.MediaButtonEneabled = false;
                    ChatPage.ShowHideSpinnigWheelMedia();

                    await Task.Delay(100);

                    HttpClient client = new HttpClient();
                    var formcontent = new MultipartFormDataContent();
                    var datacontent = new ByteArrayContent(upfilebytes);
                    var msgcontent = new StringContent("prova");
                    formcontent.Add(datacontent, "media", filename);
                    formcontent.Add(msgcontent, "testo");

                    var parametri = new Dictionary<string, string>()
                    {
                        { "action", "send_media" },
                        { "indice_sede", IndiceSede },
                        { "last_message", LastMessage },
                    };

                    if (!string.IsNullOrWhiteSpace(IdDestinatario))
                    {
                        parametri["destinatario_id"] = IdDestinatario;
                    }
                    parametri = global::Prometheus.Core.Configs.AddStaticHttpQueryParams(parametri, false);
                    if (parametri.ContainsKey("activity_id"))
                    {
                        parametri["attivita_selezionate"] = parametri["activity_id"] + "." + IndiceSede;
                    }
                    if (!string.IsNullOrWhiteSpace(IdAttivita))
                    {
                        parametri["attivita_selezionate"] = IdAttivita + "." + IndiceSede;
                    }

                    string urlEncodedContent = "";

                    var paramList = new List<KeyValuePair<string, string>>();
                    // Copies the parameters into key-value pairs so FormUrlEncodedContent can
                    // escape them for the query string.
                    foreach (var parametro in parametri)
                    {
                        paramList.Add(new KeyValuePair<string, string>(parametro.Key, parametro.Value));
                    }

                    urlEncodedContent = new FormUrlEncodedContent(paramList).ReadAsStringAsync().Result;

                    // The request is sent to Configs.BaseUrl plus "/api_chat.php?" and the encoded
                    // parameters, with the multipart form as the body.
                    HttpResponseMessage response = await client.PostAsync(global::Prometheus.Core.Configs.BaseUrl + "/api_chat.php?" + urlEncodedContent, formcontent);

                    var jsonString = response.Content.ReadAsStringAsync().Result;
                    var result = JsonConvert.DeserializeObject<Core.Entities.SendResponse>(jsonString);

                    // On success the list is reloaded to show the new media. On failure or an
                    // exception an error is shown, and the button and spinner are still restored
                    // below.
                    if (result.Success == 1)
                    {
                        LoadMessages();
                        OutGoingText = null;
                    }
                    else
                    {
                        await Prometheus.DisplayError("Invio dell'allegato non riuscito.");
                    }
                }
                catch (Exception ex)
                {
                    await Prometheus.DisplayUnknownError(ex);
                }

                ChatPage.MediaButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheelMedia();
            });

        }
        /// <summary>
        /// Each read of the returned source creates a new MemoryStream over the same array, so the
        /// image can be loaded more than once.
        /// </summary>
        public static ImageSource ByteToImageSource(byte[] imageData)
        {
            return ImageSource.FromStream(() => new System.IO.MemoryStream(imageData));
        }

        /// <summary>
        /// Returns the text after the last '/': "a/b/c.jpg" gives "c.jpg", a path with no slash is
        /// returned whole, and a trailing slash gives an empty string.
        /// </summary>
        string GetFileNameFromPath(string path)
        {
            var parts = path.Split('/');
            return parts.Last();
        }

        /// <summary>
        /// Single picks need no handling here; all processing waits for OnMediaPickedCompleted.
        /// </summary>
        public void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {
        }

        /// <summary>
        /// After one confirmation from the user, each picked file is opened from its path and
        /// uploaded separately, so five files lead to five uploads and five reloads.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {
            // ImageSource is not thread safe. Ensure we are invoking it in the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("SendinFileTitle"), global::Prometheus.Resources.Strings.Get("SendinFileConfirm"), global::Prometheus.FirstTheme.Resources.Strings.Get("Send"), Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Undefined))
                {
                    foreach (var item in pickerMediaFiles)
                    {
                        var filePath = item.Path;
                        HandleFileSelection(new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read), filePath);
                    }
                }
            });
        }
    }
}
