/*
 * Runs a chat screen for one conversation: it fetches messages from a server endpoint, keeps them
 * in an observable list with a loader row, and sends text and media attachments. LoadMessages
 * builds query values from shared state (LastMessage, OldestMessageId, FirstLoad and the loading
 * flags), and its HttpHelper callback writes the results into Messages. SendMessage and
 * UploadImage call LoadMessages again after the server accepts a post. Media flows from ChoosePic,
 * the multi-photo picker or a file picker through HandleFileSelection into UploadImage. ChatPage
 * must be set before any load or send, so only the two-argument constructor leaves the model ready
 * to use. MyDataTemplateSelector then picks a cell layout for each Messaggio.
 */
namespace Prometheus.FirstTheme.Product.Chat
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using global::Prometheus.Core;
    using global::Prometheus.Core.Entities;
    using global::Prometheus.Core.Utils;
    using global::Prometheus.Utils;
    using Xamarin.Forms;
    using Valsaria.Services.Media;
    using Valsaria.Services.Media.Core;
    using Strings = Valsaria.Resources.Strings;
    using Xamarin.Essentials;
    using Newtonsoft.Json;
    using global::Prometheus.FirstTheme.Resources;
    using Plugin.Media;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using Valsaria.Utils;
    using HttpHelper = global::Prometheus.Core.Utils.HttpHelper;

    /// <summary>
    /// Also serves as the multi-photo picker's delegate, so photos picked through PickPhotosAsync
    /// come back through OnMediaPickedCompleted.
    /// </summary>
    public class MainPageViewModel : BaseViewModel, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// Holds the `_data` of the newest non-disclaimer message added by a non-paging load, and
        /// is sent back as last_message by every fetch, send and upload request.
        /// </summary>
        public string LastMessage { get; set; }
        public QuatarelChatPage ChatPage { get; set; }


        /// <summary>
        /// Replacing the whole collection raises PropertyChanged so bindings switch to the new
        /// list, while adds and removes are reported by the ObservableCollection itself.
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
        public string OutGoingText
        {
            get { return outgoingText; }
            set
            {
                outgoingText = value;
                RaisePropertyChanged("OutGoingText");
            }
        }
        /// <summary>
        /// Stays true until the first successful response. While it is true, requests carry
        /// first_load=1 and the response is handled as a page load.
        /// </summary>
        public bool FirstLoad { get; set; } = true;

        public ICommand SendCommand { get; set; }
        public ICommand SendMediaCommand { get; set; }

        public ObservableCollection<PickerMediaFile> Media { set; get; }


        /// <summary>
        /// Only seeds the loader row. Commands, the picker delegate and ChatPage stay unset, and
        /// messages are loaded only by the two-argument constructor.
        /// </summary>
        public MainPageViewModel()
        {
            Messages = new ObservableCollection<Messaggio>();
            Messages.Add(new Messaggio() { isLoader = true });
        }

        /// <summary>
        /// The chat id sent with every request is read from ChatPage.IdQuatarel.
        /// </summary>
        public MainPageViewModel(string id_progetto, QuatarelChatPage chatPage)
        {
            ChatPage = chatPage;

            Messages = new ObservableCollection<Messaggio>();
            // The placeholder row makes the list show a loading cell until the first successful
            // response removes it.
            Messages.Add(new Messaggio() { isLoader = true });
            OutGoingText = null;

            // Whitespace-only text is ignored. The check reads the backing field, which holds the
            // same value as OutGoingText.
            SendCommand = new Command(() => 
            {
                if (!string.IsNullOrWhiteSpace(outgoingText))
                {
                    SendMessage(OutGoingText);
                }
            });

            SendMediaCommand = new Command(() =>
            {
                ChoosePic();
            });

            var multiMediaPickerInstanceService = 
                DependencyService.Get<IMultiMediaPickerInstanceService>();

            //Create an instance of multimediapickerservice in caller, pass it to diff. controls
            //You can pass this to different controls/pages or same page where you want to 
            //implement single/multiple/video/photo picker functionality
            _multiMediaPickerService = multiMediaPickerInstanceService.GetMultiMediaPickerService();

            // Registering this instance routes the picker's results to OnMediaPicked and
            // OnMediaPickedCompleted.
            _multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);

            // LoadMessages is async void, so the constructor returns before any message arrives.
            LoadMessages();
        }
        /// <summary>
        /// Returns silently when storage permission is not granted. Otherwise the picked photos
        /// arrive later in OnMediaPickedCompleted rather than through this method's result.
        /// </summary>
        private async void SelectMultipleImages()
        {
            var permissionGranted = await CheckPermissionsAsync();

            if (!permissionGranted)
            {
                return;
            }

            Media = new ObservableCollection<PickerMediaFile>();
            //picking photos sends results to OnMediaPickedCompleted method
            await _multiMediaPickerService.PickPhotosAsync();
        }

        /// <summary>
        /// Returns true only when the storage permission ends up Granted. It checks the status,
        /// optionally shows a rationale, requests the permission and re-reads the status from the
        /// request result. A denied status shows an alert, Unknown returns false without an alert,
        /// and an exception is logged, shown as an error alert and returns false.
        /// </summary>
        private async Task<bool> CheckPermissionsAsync()
        {
            var retVal = false;

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The rationale alert's answer is not read, so the permission request follows
                    // whether the user taps Ok or Cancel.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        await Prometheus.DisplayAlert("Alert",
                                        "Need Storage permission to access to your photos.",
                                        "Ok",
                                        "Cancel",
                                        AlertKind.Undefined);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                    status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }


                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    retVal = true;
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await Prometheus.DisplayAlert("Alert",
                                        "Permission Denied. Can not continue, try again.",
                                        "Ok",
                                        "Cancel",
                                        AlertKind.Undefined);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                
                await Prometheus.DisplayAlert("Alert",
                                        "Error. Can not continue, try again.",
                                        "Ok",
                                        "Cancel",
                                        AlertKind.Undefined);
            }


            return retVal;
        }
        /// <summary>
        /// Relative endpoint name. UploadImage joins it to Configs.BaseUrl with a '/' between them.
        /// </summary>
        public string Api = "api_chat_quatarel.php";

        /// <summary>
        /// Set on every successful response to the `_data` of the first message in that response.
        /// </summary>
        public string _savedoldestid { get; set; }
        // Determine what the oldest message in the chat room is, and use this to retrieve the next batch of chats when lazy loading
        public string OldestMessageId { get; set; }
        /// <summary>
        /// When true, the next load sends oldest_id instead of last_message and appends results at
        /// the bottom. Each successful response clears it.
        /// </summary>
        public bool _isLoadingMore { get; set; }
        // a boolean that registers it has more results
        public bool _canLoadMore { get; set; }
        /// <summary>
        /// Keeps two fetches from running at once. It is cleared on a result, on an error, or when
        /// an exception is thrown while the request is built.
        /// </summary>
        bool _isLoading { get; set; }

        /// <summary>
        /// Supplies the screen height sent as device_height.
        /// </summary>
        private IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();

        IMultiMediaPickerService _multiMediaPickerService;

        /// <summary>
        /// Builds the query for either an incremental refresh or a page of older messages, then
        /// starts HttpHelper.Get. All changes to Messages happen in the OnResult handler.
        /// </summary>
        public async void LoadMessages()
        {


            try
            {
                // Use this method to avoid concurrency
                for(int count = 0; count <15 && _isLoading; count++)
                {
                    // Wait a second to try and load it again
                    await Task.Delay(1000);

                }

                // The loop above polls once a second up to 15 times while another load runs. If
                // that load is still running after those waits, this call is dropped without a
                // request. For example, if the earlier load finishes after 3.2 seconds, the fourth
                // check exits the loop and this load goes ahead.
                if (_isLoading)
                    return;



                _isLoading = true;

                var values = new Dictionary<string, string> { };
                values["action"] = "get_messages";

                // A refresh asks only for messages after LastMessage. Paging leaves this out and
                // uses oldest_id further down.
                if (!string.IsNullOrWhiteSpace(LastMessage) && !_isLoadingMore)
                {
                    values["last_message"] = LastMessage;
                }

               

                if (FirstLoad)
                {
                    values["first_load"] = "1";
                }
                values["id_quatarel"] = ChatPage.IdQuatarel;
                values["lazy_loading_enabled"] = "1";

                if (!string.IsNullOrWhiteSpace(OldestMessageId) && _isLoadingMore)
                {
                    values["oldest_id"] = OldestMessageId;
                }

                values["device_height"] = deviceInfo.ScreenHeight.ToString();

                // Cleared after being copied into the request, so each oldest id is sent at most
                // once.
                OldestMessageId = null;


                HttpHelper h = new HttpHelper();

                h.Get<Messaggi>(Api, values, null, true);
                h.OnResult += delegate (object sender, EventArgs e)
                 {
                     // The cast assumes the helper raised a Messaggi result for this Get call.
                     var response = e as HttpHelperEventArgs<Messaggi>;

                    var res = response.response;
                    if (res.Success == 1)
                    {
                        // Captured before FirstLoad is reset. It is true for the first load and
                        // for paging, and false for the refresh that follows a send or upload.
                        bool pageLoad = FirstLoad || _isLoadingMore;
                        FirstLoad = false;
                        ChatPage.Title = res.project_name;

                        // On the first load or while paging, drops the loader placeholder at the
                        // end of the list before new rows are added. A new one is appended below
                        // only if another page may exist.
                        if (pageLoad && Messages.Count > 0 && Messages[Messages.Count - 1].isLoader)
                        {
                            Messages.Remove(Messages[Messages.Count - 1]);
                        }



                        // In a refresh, each message is inserted at index 0, so the response
                        // [a,b,c] ends up as [c,b,a,...] at the top of the list. When paging,
                        // indexMessage walks the response backwards: with Count 3 the index goes
                        // 2,1,0, so c,b,a are appended after the existing rows.
                        for (int i = 0; i < res.messages.Count; i++)
                        {
                            if (res.messages.Count > 0)
                            {
                                // This takes the same first element of the response on every pass.
                                _savedoldestid = res.messages[0]._data;
                                }
                            if (!_isLoadingMore)
                            {
                                    Messages.Insert(0, res.messages[i]);
                                // Disclaimer rows are skipped so that last_message always points
                                // at a real chat message. With several messages in one response,
                                // it ends on the last non-disclaimer one in response order.
                                if (res.messages[i].Recipient != "disclaimer")
                                    {
                                        LastMessage = res.messages[i]._data;
                                    }
                                    
                            }
                            else
                            {
                                    int indexMessage = res.messages.Count - 1 - i;
                                    Messages.Add(res.messages[indexMessage]);
                            }
                        }

                        // A page shorter than limit_number means no older messages remain. For
                        // example, with a limit of 20 and 12 rows returned, _canLoadMore becomes
                        // false and no loader row is added. A refresh leaves _canLoadMore as it
                        // was.
                        if(pageLoad && res.messages.Count < res.limit_number)
                        {
                            _canLoadMore = false;
                        }
                        else if (pageLoad)
                        {
                            _canLoadMore = true;
                        }
                    
                        
                        if (pageLoad && _canLoadMore)
                        {
                            // This will add a loader tag to the bottom of the messages and display it only if the load limit is reached, to ensure the loader doesn't simply keep appearing
                            Messaggio msg = new Messaggio() { isLoader = true };
                            Messages.Add(msg);
                        }

                        _isLoadingMore = false;

                        // messaggi_letti is read into a local, and the badge is updated with
                        // false.
                        int updatedLastMessage = res.messaggi_letti;

                        NotificationManager.UpdateBadge(false);
                    }
                    // Cleared even when Success is not 1, so a rejected response does not block
                    // later loads.
                    _isLoading = false;
                };

                // On a transport error only the flag is reset. Messages, including any loader row,
                // stay as they were.
                h.OnError += delegate (object sender, Exception e)
                {
                    _isLoading = false;
                };




            }
            catch (Exception e)
            {
                // Only covers exceptions thrown while the request is being set up, before the
                // asynchronous callbacks run.
                Prometheus.DisplayUnknownError(e);
                _isLoading = false;
            }


        }
        /// <summary>
        /// Locks the input while the post runs: it clears the text box, shows a sending
        /// placeholder, toggles the spinner and disables Send. Task.Delay gives the UI a moment to
        /// render those changes. ShowHideSpinnigWheel is called once here and once in each outcome
        /// handler, so the calls stay paired. On success the outgoing text is cleared and a refresh
        /// loads the new message. On rejection or error the typed text is put back into the text
        /// view.
        /// </summary>
        public async void SendMessage(string text)
        {
            ChatPage.TextViewText = "";
            ChatPage.TextViewPlaceHolder = "Invio in corso...";
            ChatPage.ShowHideSpinnigWheel();
            ChatPage.SendButtonEneabled = false;

            await Task.Delay(100);


            var values = new Dictionary<string, string>();
            values["action"] = "send_message";
            values["indice_sede"] = "0";
            // Sent with the post, next to the message text and chat id.
            values["last_message"] = LastMessage;
            values["testo"] = text;
            values["id_quatarel"] = ChatPage.IdQuatarel;
            HttpHelper h = new HttpHelper();
            h.Post<SendResponse>(Api, null, values);
            h.OnResult += delegate (object sender, EventArgs e)
            {
                var response = e as HttpHelperEventArgs<SendResponse>;

                var res = response.response;

                if (res.Success == 1)
                {

                    OutGoingText = null;

                    LoadMessages();
                }
                else
                {
                    ChatPage.TextViewText = text;
                }
                ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                ChatPage.SendButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheel();
            };

            h.OnError += delegate (object sender, Exception e)
            {
                ChatPage.TextViewText = text;
                ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
                ChatPage.SendButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheel();
            };

        }

        /// <summary>
        /// Offers only the sources the device reports as supported, plus a generic file option when
        /// an IMediaPicker is registered. With no options it shows a warning and stops. The chosen
        /// label is compared with the same localized strings, and Close or a dismissed sheet falls
        /// through to the final return. Camera and video branches yield a MediaFile for
        /// HandleFileSelection. The roll-photo branch and the generic-file branch deliver their
        /// files through callbacks instead.
        /// </summary>
        public async void ChoosePic()
        {
            var actionSheetTitle = global::Prometheus.Resources.Strings.Get("MediaActionSheetTitle");

            var o = new List<String>();

            if (CrossMedia.Current.IsPickPhotoSupported)
                o.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"));

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                o.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCamera"));

            if (CrossMedia.Current.IsPickVideoSupported)
                o.Add(global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"));

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported)
                o.Add(global::Prometheus.Resources.Strings.Get("VideoFromCamera"));

            // NewInstance gives each pick a fresh picker. OnMediaSelected is also reset before
            // subscribing, so handlers from earlier picks do not fire again.
            IMediaPicker _mediaPicker = DependencyService.Get<IMediaPicker>(DependencyFetchTarget.NewInstance);
            if (_mediaPicker != null)
                o.Add(global::Prometheus.Resources.Strings.Get("GenericFile"));


            if (o.Count == 0)
            {
                await Prometheus.DisplayAlert(
                    Valsaria.Resources.Strings.Get("Warning"),
                    global::Prometheus.Resources.Strings.Get("MediaPickError"),
                    Valsaria.Resources.Strings.Get("Close"),
                    AlertKind.Generic);
                return;
            }

            var actions = o.ToArray();

            var action = await ChatPage.DisplayActionSheet(
                actionSheetTitle,
                Valsaria.Resources.Strings.Get("Close"), null,
                actions);

            var actionList = new List<string>();
            actionList.AddRange(actions);


            Plugin.Media.Abstractions.MediaFile mediaFile = null;
            try
            {
                if (action == global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"))
                {
                    // Not awaited. Its photos reach HandleFileSelection through
                    // OnMediaPickedCompleted, and mediaFile stays null here.
                    SelectMultipleImages();
                }
                else if (action == global::Prometheus.Resources.Strings.Get("PhotoFromCamera"))
                {
                    // Saves into a Receipts directory with a yyyyMMdd_HHmmss.jpg name built from
                    // UTC time, at medium size and quality 92.
                    Plugin.Media.Abstractions.StoreCameraMediaOptions storeCameraMediaOptions =
                            new Plugin.Media.Abstractions.StoreCameraMediaOptions { Directory = "Receipts", Name = string.Format("{0:yyyyMMdd_HHmmss}.jpg", DateTime.UtcNow), CompressionQuality = 92, PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium, SaveMetaData = true };

                    mediaFile = await CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions);
                }
                else if (action == global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"))
                {
                    mediaFile = await CrossMedia.Current.PickVideoAsync();
                }
                else if (action == global::Prometheus.Resources.Strings.Get("VideoFromCamera"))
                {
                    // Recorded video uses low quality and a timestamped .mp4 name in a Videos
                    // directory.
                    Plugin.Media.Abstractions.StoreVideoOptions storeVideoOptions =
                            new Plugin.Media.Abstractions.StoreVideoOptions { Directory = "Videos", Name = string.Format("{0:yyyyMMdd_HHmmss}.mp4", DateTime.UtcNow), Quality = Plugin.Media.Abstractions.VideoQuality.Low };

                    mediaFile = await CrossMedia.Current.TakeVideoAsync(storeVideoOptions);
                }
                else if (action == global::Prometheus.Resources.Strings.Get("GenericFile"))
                {
                    mediaFile = null;
                    try
                    {
                        _mediaPicker.OnMediaSelected = null;
                        _mediaPicker.OnMediaSelected += (sender, args) =>
                        {
                            MediaFile file = args.MediaFile;

                            // Wraps the picker's file in a Plugin.Media MediaFile whose stream
                            // factory returns file.Source, so HandleFileSelection gets a stream
                            // and a path just as in the camera branches.
                            Plugin.Media.Abstractions.MediaFile pickedFile = new Plugin.Media.Abstractions.MediaFile(file.Path, () =>
                            {
                                return file.Source;
                            });

                            HandleFileSelection(pickedFile.GetStream(), pickedFile.Path);
                        };

                        _mediaPicker.OnError += (sender, args) =>
                        {
                            // Reports a failure to read the selected file.
                            Prometheus.DisplayError("Accesso al file selezionato non riuscito, perova con un altro file.");
                        };
                        // Not awaited. The result arrives later through OnMediaSelected, and the
                        // outer null check below skips this branch.
                        _mediaPicker.SelectFileAsync(new FilePickerOptions(), GetHashCode());
                    }
                    catch (Exception ex)
                    {
                        await Prometheus.DisplayError("Questa funzionalità non è ancora supportata per questo dispositivo.", ex);
                    }
                }
                else
                {
                    return;
                }

                // mediaFile is null after a cancelled capture and in the two callback-based
                // branches, so nothing is uploaded from here in those cases.
                if (mediaFile != null)
                {
                    HandleFileSelection(mediaFile.GetStream(), mediaFile.Path);
                }
            }
            catch (Exception ex)
            {
                await Prometheus.DisplayUnknownError(ex);
            }
        }

        private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
        {
            // Runs on the main thread. It reads the whole stream into memory, checks the size and
            // passes the bytes to UploadImage under the file name taken from the path.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Stream oStream = mediaFileStream;
                byte[] file;

                using (var memoryStream = new MemoryStream())
                {
                    oStream.CopyTo(memoryStream);
                    file = memoryStream.ToArray();
                }

                if (file == null || file.Length == 0)
                {
                    Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
                    return;
                }

                // The limit is 20,000,000 bytes, about 19 MB. A file of exactly that size is still
                // accepted.
                if (file.Length > 20000000)
                {
                    Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
                    return;
                }
                UploadImage(file, GetFileNameFromPath(mediaFilePath));
            });
        }

        /// <summary>
        /// Asks for an attachment name, and a blank name cancels the upload. It then asks whether
        /// to publish: PUBBLICA sends pubblica_allegato=true, and SOLO CHAT sends false. The file
        /// travels as the "media" part of a multipart body, and action, ids and name go in the
        /// query string. Success triggers a refresh. The media button and spinner are restored
        /// afterwards, including after an exception.
        /// </summary>
        public void UploadImage(byte[] upfilebytes, string filename)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                var userfname = await (
                    (Prometheus)(Xamarin.Forms.Application.Current))
                        .DislayInputTextAlert("Nome Allegato", "Dai un nome all'allegato", "inserisci");

                if (string.IsNullOrWhiteSpace(userfname))
                {
                    await Prometheus.DisplayError("Per poter inviare l'allegato inserire un nome.");
                    return;
                }


                bool answer = await Prometheus.DisplayAlert("Pubblica Allegato", "Vuoi pubblicare l'allegato " + userfname + "?", "PUBBLICA", "SOLO CHAT", Valsaria.Utils.AlertKind.Undefined);

                try
                {
                    ChatPage.MediaButtonEneabled = false;
                    ChatPage.ShowHideSpinnigWheelMedia();
                    await Task.Delay(100);


                    HttpClient client = new HttpClient();
                    var multipartContent = new MultipartFormDataContent();

                    ByteArrayContent baContent = new ByteArrayContent(upfilebytes);
                    StringContent baStringContent = new StringContent("prova");


                    // The third argument sets the part's file name, which comes from the end of
                    // the picked path.
                    multipartContent.Add(baContent, "media", filename);
                    multipartContent.Add(baStringContent, "testo");

                    var values = new Dictionary<string, string>();
                    values["action"] = "send_media";
                    values["indice_sede"] = "0";
                    values["last_message"] = LastMessage;
                    values["id_quatarel"] = ChatPage.IdQuatarel;

                    values["nome_allegato"] = userfname;
                    values["pubblica_allegato"] = answer ? "true" : "false";

                    // Merges the app-wide parameters from Configs into the same query.
                    values = Configs.AddStaticHttpQueryParams(values);


                    string s = "";

                    List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

                    foreach (var param in values)
                    {
                        list.Add(new KeyValuePair<string, string>(param.Key, param.Value));
                    }

                    // FormUrlEncodedContent is used only to encode the pairs into a query string.
                    // For example, action=send_media with nome_allegato "a b" becomes
                    // "action=send_media&nome_allegato=a+b".
                    s = new FormUrlEncodedContent(list).ReadAsStringAsync().Result;



                    var response = await client.PostAsync(Configs.BaseUrl + "/" + Api + "?" + s, multipartContent);

                    var result = response.Content.ReadAsStringAsync().Result;
                    var sendResponse = JsonConvert.DeserializeObject<SendResponse>(result);
                    // Success is checked the same way as for text sends, using the SendResponse
                    // shape.
                    if (sendResponse.Success == 1)
                    {
                        OutGoingText = null;
                        LoadMessages();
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

                // Reached after success, rejection or an exception, but not after an early return
                // for a blank name. That is fine, because the button was not yet disabled at that
                // point.
                ChatPage.MediaButtonEneabled = true;
                ChatPage.ShowHideSpinnigWheelMedia();
            });
        }


        /// <summary>
        /// The factory creates a new MemoryStream each time the image is opened, so the same byte
        /// array can be read again and again.
        /// </summary>
        public static ImageSource ByteToImageSource(byte[] imageData)
        {
            return ImageSource.FromStream(() => new MemoryStream(imageData));
        }

        /// <summary>
        /// Splits on '/' only. For example, "/a/b/photo.jpg" gives "photo.jpg", a path with no '/'
        /// comes back whole, and a trailing '/' gives an empty name.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            var pathArray = path.Split('/');
            return pathArray.Last();
        }

        /// <summary>
        /// Files are handled together in OnMediaPickedCompleted, so the per-file callback does
        /// nothing.
        /// </summary>
        public void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {
        }

        /// <summary>
        /// One confirmation covers the whole batch. After that, each file is opened read-only and
        /// goes through HandleFileSelection, so every file gets its own name prompt, publish
        /// question and upload.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                var isValidSelection = await Prometheus
                .DisplayAlert(global::Prometheus.Resources.Strings.Get("SendinFileTitle"),
                                global::Prometheus.Resources.Strings.Get("SendinFileConfirm"),
                                global::Prometheus.FirstTheme.Resources.Strings.Get("Send"),
                                Valsaria.Resources.Strings.Get("Cancel"),
                                AlertKind.Undefined);

                if (!isValidSelection)
                {
                    return;
                }

                foreach (var path in pickerMediaFiles)
                {
                    var filePath = path.Path;

                    HandleFileSelection(new FileStream(filePath, FileMode.Open, FileAccess.Read), filePath);
                }



            });
        }

        /// <summary>
        /// Backing field for Messages, read and replaced only through the property.
        /// </summary>
        private ObservableCollection<Messaggio> messagesList;
        private string outgoingText;


    }

    /// <summary>
    /// Picks the cell layout for each list item from isLoader, Recipient and Tipo. The ten
    /// templates are created once in the constructor and reused for every row.
    /// </summary>
    internal class MyDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate incomingDataTemplate;
        private readonly DataTemplate outgoingDataTemplate;
        private readonly DataTemplate outgoingImageDataTemplate;
        private readonly DataTemplate incomingImageDataTemplate;
        private readonly DataTemplate incomingAudioDataTemplate;
        private readonly DataTemplate outgoingAudioDataTemplate;
        private readonly DataTemplate outgoingMediaDataTemplate;
        private readonly DataTemplate incomingMediaDataTemplate;
        private readonly DataTemplate disclaimerDataTemplate;
        private readonly DataTemplate loaderDataTemplate;


        public MyDataTemplateSelector()
        {
            // Retain instances!
            incomingDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.IncomingViewCell));
            outgoingDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.OutgoingViewCell));
            outgoingImageDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.OutgoingImageCell));

            incomingImageDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.IncomingImageCell));

            incomingAudioDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.IncomingAudioCell));
            outgoingAudioDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.OutgoingAudioCell));

            outgoingMediaDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.OutgoingMediaCell));
            incomingMediaDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.IncomingMediaCell));
            disclaimerDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.DisclaimerViewCell));

            loaderDataTemplate = new DataTemplate(typeof(global::Prometheus.Admin.Chat.BraviroChatWD.CustomCells.LoaderCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var incoming = item as Messaggio;

            // Items that are not Messaggio get no template.
            if (incoming == null)
            {
                return null;
            }

            // The loader check comes first, since placeholder rows carry no recipient or type.
            if (incoming.isLoader)
            {
                return loaderDataTemplate;
            }

            if (incoming.Recipient == "disclaimer")
            {
                return disclaimerDataTemplate;
            }

            // Any recipient other than "iscritto" or "disclaimer" gets the outgoing layouts, and
            // "iscritto" gets the incoming ones. Tipo is matched by substring in the order image,
            // audio, testo, and anything else uses the generic media cell. For example, a Tipo of
            // "image/png" selects the image cell.
            if (incoming.Recipient != "iscritto")
            {
                if (incoming.Tipo.Contains("image"))
                {
                    return outgoingImageDataTemplate;
                }
                else if (incoming.Tipo.Contains("audio"))
                {
                    return outgoingAudioDataTemplate;
                }
                else if (incoming.Tipo.Contains("testo"))
                {
                    return outgoingDataTemplate;
                }
                else
                {
                    return outgoingMediaDataTemplate;
                }
            }

            // Same substring order as the outgoing branch, but with the incoming cells.
            if (incoming.Tipo.Contains("image"))
            {
                return incomingImageDataTemplate;
            }
            else if (incoming.Tipo.Contains("audio"))
            {
                return incomingAudioDataTemplate;
            }
            else if (incoming.Tipo.Contains("testo"))
            {
                return incomingDataTemplate;
            }
            else
            {
                return incomingMediaDataTemplate;
            }
            
        }
    }
}
