/*
 * Drives a project chat screen: it fetches messages from one server endpoint into an observable
 * list, sends text, and lets the user pick or capture photos, videos or files and upload them as
 * attachments. LoadMessages is the only method that fills the list, and SendMessage and
 * UploadImage both call it after a successful send. It uses LastMessage, OldestMessageId and the
 * loading flags to choose between fetching newer messages and an older page, and a trailing loader
 * item in Messages marks that more history can be requested. Picked media goes from ChoosePic or
 * OnMediaPickedCompleted to HandleFileSelection for size checks, then to UploadImage. The page
 * given to the constructor supplies the project id and receives title, text, placeholder, button
 * and spinner changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Prometheus.Core.Entities;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prometheus.Core;
using Prometheus.Resources;
using System.Threading.Tasks;
using System.Linq;
using Plugin.Media;
using Prometheus.Core.Utils;
using Plugin.Media.Abstractions;
using System.IO;
using Valsaria.Utils;
using Valsaria.Services.Media.Core;
using Prometheus.Utils;
using MediaFile = Plugin.Media.Abstractions.MediaFile;
using VideoQuality = Plugin.Media.Abstractions.VideoQuality;

namespace Prometheus.Documents.Chat
{
    public class MainPageViewModel : BaseViewModel, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// Relative endpoint used for every request here; UploadImage joins it to Configs.BaseUrl,
        /// while the HttpHelper calls receive it as is.
        /// </summary>
        public string Api = "api_chat_progetto.php";
        /// <summary>
        /// The _data value of the last non-disclaimer message handled by a newer-messages load; it
        /// is sent as last_message so refreshes ask only for later messages, and it is also sent
        /// with every text and media post.
        /// </summary>
        public string LastMessage { get; set; }
        /// <summary>
        /// Supplies IdProgetto and receives UI state changes; methods that touch it rely on the
        /// two-argument constructor having set it.
        /// </summary>
        public ProjectChatPage ChatPage { get; set; }

        /// <summary>
        /// Resolved once per instance; only its ScreenHeight is used, as the device_height
        /// parameter of LoadMessages.
        /// </summary>
        IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();

        private ObservableCollection<Messaggio> messagesList;
        /// <summary>
        /// The setter raises a change notification so that replacing the whole collection refreshes
        /// the view; item changes are reported by the collection itself.
        /// </summary>
        public ObservableCollection<Messaggio> Messages
        {
            get
            {
                return messagesList;
            }
            set
            {
                messagesList = value;
                RaisePropertyChanged("Messages");
            }
        }

        private string outgoingText;
        /// <summary>
        /// Text being typed; SendCommand reads it and a successful send resets it to null.
        /// </summary>
        public string OutGoingText
        {
            get
            {
                return outgoingText;
            }
            set
            {
                outgoingText = value;
                RaisePropertyChanged("OutGoingText");
            }
        }
        public ICommand SendCommand { get; set; }
        public ICommand SendMediaCommand { get; set; }

       public ObservableCollection<PickerMediaFile> Media { get; set; }

       /// <summary>
       /// Multi-photo picker resolved in the constructor; picked photos are delivered through the
       /// IMultiMediaPickerServiceDelegate methods at the end of this class.
       /// </summary>
       private IMultiMediaPickerService _multiMediaPickerService;

        /// <summary>
        /// Creates only the list holding a loader item; it wires no commands, page or picker and
        /// starts no load.
        /// </summary>
        public MainPageViewModel()
        {
            Messages = new ObservableCollection<Messaggio>();
            Messages.Add(new Messaggio() { isLoader = true });
        }
        /// <summary>
        /// The loader item is added before LoadMessages runs because a successful load removes a
        /// trailing loader before adding results.
        /// </summary>
        public MainPageViewModel(string id_progetto, ProjectChatPage chatPage)
        {
            ChatPage = chatPage;

            Messages = new ObservableCollection<Messaggio>();
            Messages.Add(new Messaggio() { isLoader = true });


			OutGoingText = null;
			SendCommand = new Command(() =>
			{
				// Whitespace-only input is ignored, so nothing is sent and the page is left
				// untouched.
				if (!string.IsNullOrWhiteSpace(outgoingText))
				{
					SendMessage(OutGoingText);
				}
			});

		    SendMediaCommand = new Command(() =>
			{
			    ChoosePic();
			});


            // This instance is registered as the picker's delegate so that photos picked through
            // SelectMultipleImages can be reported to OnMediaPickedCompleted.
            var dependency = DependencyService.Get<IMultiMediaPickerInstanceService> ();
            this._multiMediaPickerService = dependency.GetMultiMediaPickerService ();
            this._multiMediaPickerService.SetMultiMediaPickerServiceDelegate (this);

            // Starts the first fetch without awaiting it, so the constructor returns before any
            // messages arrive.
            LoadMessages();
        }

        /// <summary>
        /// Called without awaiting from ChoosePic; nothing is picked unless permission is granted,
        /// and the chosen files come back later through OnMediaPickedCompleted, not from this
        /// method.
        /// </summary>
        private async void SelectMultipleImages()
        {
            if (await CheckPermissionsAsync())
            {
                Media = new ObservableCollection<PickerMediaFile>();

                await this._multiMediaPickerService.PickPhotosAsync();
            }
        }

        // this will check permisson for camera, read & write and request permissions if not granted
        private async Task<bool> CheckPermissionsAsync()
        {
            // Only the Photos permission is checked; it is requested when not granted, after an
            // alert if the platform says a rationale should be shown.
            var retVal = false;
            try
            {

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
                    {
                        await Prometheus.DisplayAlert("Alert", "Need Storage permission to access to your photos.", "Ok", "Cancel", AlertKind.Undefined);
                    }
                    status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                }

                // Granted returns true; Unknown returns false with no alert; any other status
                // shows a denial alert and returns false. An exception shows a generic alert and
                // also returns false.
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
                Console.WriteLine(ex);
                await Prometheus.DisplayAlert("Alert", "Error. Can not continue, try again.", "Ok", "Cancel", AlertKind.Undefined);
            }

            return retVal;
        }

	    /// <summary>
	    /// Set by LoadMessages to the _data of the first message in each received batch; this class
	    /// only writes it.
	    /// </summary>
	    public string _savedoldestid { get; set; }
	    /// <summary>
	    /// Cursor for an older page: sent as oldest_id only while _isLoadingMore is true, and
	    /// cleared by every LoadMessages call once the parameters are built, so it must be set
	    /// again before each older-page request.
	    /// </summary>
	    public string OldestMessageId { get; set; }
	    /// <summary>
	    /// True makes LoadMessages ask for an older page instead of newer messages; a successful
	    /// load resets it to false.
	    /// </summary>
	    public bool _isLoadingMore { get; set; }
	    /// <summary>
	    /// Decides whether a loader item is appended after a load; only loads sent without
	    /// last_message recompute it.
	    /// </summary>
	    public bool _canLoadMore { get; set; }
	    /// <summary>
	    /// Keeps LoadMessages requests from overlapping; it is cleared on result, on error and on
	    /// exception.
	    /// </summary>
	    private bool _isLoading { get; set; }

	    public async void LoadMessages()
		{
			try
			{
				// see if we are currently loading
				for (int count = 0; count < 15 && _isLoading; count++)
					await Task.Delay(1000);

				// A call arriving during another load waits up to 15 one-second steps; if the
				// earlier load is still running after about 15 seconds, this call returns without
				// fetching.
				if (_isLoading)
					return;

				// set the loader
				_isLoading = true;

				var parameters = new Dictionary<string, string>();

				parameters["action"] = "get_messages";

				// last_message asks for messages after the newest known one; it is left out on an
				// older-page request and on the first load, while LastMessage is still empty.
				if (!string.IsNullOrWhiteSpace(LastMessage) && !_isLoadingMore)
				{
					parameters["last_message"] = LastMessage;
				}

				parameters["id_progetto"] = ChatPage.IdProgetto;
				parameters["lazy_loading_enabled"] = "1";

				if (!string.IsNullOrWhiteSpace(OldestMessageId) && _isLoadingMore)
				{
					parameters["oldest_id"] = OldestMessageId;
				}

				parameters["device_height"] = deviceInfo.ScreenHeight.ToString();

				// Cleared right after being copied into the parameters, so a later call does not
				// reuse the same cursor.
				OldestMessageId = null;

			
				var requestManager = new HttpHelper();

			    // Result and error arrive through the OnResult and OnError handlers below; this
			    // method returns without waiting for them.
			    requestManager.Get<Messaggi>(Api, parameters, null, true);

			    requestManager.OnResult += (sender, e) =>
			    {

			        var wrappedResponse = (HttpHelperEventArgs<Messaggi>)e;
					var messaggi = wrappedResponse.response;
					// A Success value other than 1 leaves the list unchanged, but _isLoading is
					// still cleared afterwards.
					if (messaggi.Success == 1)
					{

					  // set page title
					  ChatPage.Title = messaggi.project_name;

						// see if we need to delete a last item
						if(Messages.Count > 0 && Messages[Messages.Count - 1].isLoader)
						     Messages.Remove(Messages[Messages.Count - 1]);

						// add to the messages to the end / top depending on the technique
						for (var i = 0; i < messaggi.messages.Count; i++)
						{

							if (messaggi.messages.Count > 0)
							{
								// Each pass stores the _data of the batch's first message, so
								// after the loop _savedoldestid holds that value.
								_savedoldestid = messaggi.messages[0]._data;
							}

							// if not loading more, just add to the end
							// otherwise add them at the beginning
							if (!_isLoadingMore)
							{
								// Newer messages are each inserted at index 0, so the batch ends
								// up reversed at the top: server order a, b, c gives a list
								// starting c, b, a. LastMessage ends as the _data of the last
								// non-disclaimer item in server order.
								Messages.Insert(0, messaggi.messages[i]);
								if (messaggi.messages[i].Recipient != "disclaimer") { LastMessage = messaggi.messages[i]._data; }
							}
							else
							{
								// Older page: with count 3, i = 0, 1, 2 gives indexes 2, 1, 0, so
								// server order a, b, c is appended as c, b, a after the existing
								// items, the same reversed order used for newer ones.
								var newIndex = messaggi.messages.Count - 1 - i;
								Messages.Add(messaggi.messages[newIndex]);
							}
						}



						// see if we need to load more
						if (messaggi.messages.Count < messaggi.limit_number && !parameters.ContainsKey("last_message"))
						{
							// Only loads without last_message decide paging: with limit_number 20,
							// receiving 12 turns it off and receiving 20 turns it on. A refresh
							// with last_message leaves _canLoadMore as it was.
							_canLoadMore = false;
						}
						else if (!parameters.ContainsKey("last_message"))
						{
							_canLoadMore = true;

							
						}

						// add loader if needed
						if (_canLoadMore)
						{
							// The loader goes back at the end, where the removal step expects to
							// find it on the next load.
							Messaggio loader = new Messaggio() { isLoader = true };
							Messages.Add(loader as Messaggio);

						}

						// set control
						_isLoadingMore = false;

						var messages_read = messaggi.messaggi_letti;

						// update notifications
						NotificationManager.UpdateBadge(false, 0);
					}
					// set the loader
					_isLoading = false;
			    };

			    // On a failed request only the guard is cleared; the list, paging flags and
			    // _isLoadingMore stay as they were.
			    requestManager.OnError += (sender, e) =>
			    {
			        _isLoading = false;
			    };
			   
				
			}
			catch(Exception ex)
			{
                // An exception while building or starting the request reports an error and clears
                // the guard so later loads are not blocked.
                Prometheus.DisplayUnknownError(ex);
				_isLoading = false;
			}
		}

		/// <summary>
		/// Disables input and shows the spinner, posts the text with the current LastMessage, and
		/// on success clears the draft and calls LoadMessages to pull the new message; on failure
		/// or error the text is put back into the box.
		/// </summary>
		public async void SendMessage(string text)
		{
			// disable not needed UI elements during sending
			ChatPage.TextViewText = "";
			ChatPage.TextViewPlaceHolder = "Invio in corso...";
			ChatPage.ShowHideSpinnigWheel();
			ChatPage.SendButtonEneabled = false;

            // Yields for 100 ms after the page changes, before the request is prepared.
            await Task.Delay(100);

			var parameters = new Dictionary<string, string>();
			parameters["action"] = "send_message";
		    parameters["indice_sede"] = "0";
			parameters["last_message"] = LastMessage;
			parameters["testo"] = text;
			parameters["id_progetto"] = ChatPage.IdProgetto;

			var requestManager = new HttpHelper();
		    requestManager.Post<SendResponse>(Api, null, parameters, null);

		    requestManager.OnResult += (sender, e) =>
		    {
                var wrappedResponse = (HttpHelperEventArgs<SendResponse>)e;
		        var sendResponse = wrappedResponse.response;
		        if (sendResponse.Success == 1)
		        {
		            OutGoingText = null;
		            LoadMessages();
		        }
		        else
		        {
		            ChatPage.TextViewText = text;
		        }

		        // Both outcomes re-enable sending and call ShowHideSpinnigWheel a second time,
		        // pairing with the call made before the request.
		        ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
		        ChatPage.SendButtonEneabled = true;
		        ChatPage.ShowHideSpinnigWheel();
		    };

		    requestManager.OnError += (sender, e) =>
		    {
		        // Same restore as a failed send: the text is returned to the box so it can be sent
		        // again.
		        ChatPage.TextViewText = text;
		        ChatPage.TextViewPlaceHolder = "Nuovo Messaggio";
		        ChatPage.SendButtonEneabled = true;
		        ChatPage.ShowHideSpinnigWheel();
		    };
		}

	    /// <summary>
	    /// Offers only the sources this device supports and matches the chosen entry by its
	    /// localized text. Camera-roll photos go to the multi-picker and generic files to the file
	    /// picker, and both report back later; a camera photo, a picked video or a recorded video
	    /// produces a MediaFile that is passed to HandleFileSelection at the end.
	    /// </summary>
	    public async void ChoosePic()
	    {
		    string mediaActionSheetTitle = global::Prometheus.Resources.Strings.Get("MediaActionSheetTitle");

	        List<string> options = new List<string>();

            if (CrossMedia.Current.IsPickPhotoSupported)
	            options.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"));

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                options.Add(global::Prometheus.Resources.Strings.Get("PhotoFromCamera"));

            if (CrossMedia.Current.IsPickVideoSupported)
                options.Add(global::Prometheus.Resources.Strings.Get("VideoFromCameraRoll"));

            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported)
                options.Add(global::Prometheus.Resources.Strings.Get("VideoFromCamera"));

		    // A new picker instance is fetched each time; when none is registered the generic-file
		    // option is not offered.
		    var _mediaPicker = DependencyService.Get<Valsaria.Services.Media.IMediaPicker>(DependencyFetchTarget.NewInstance);
		    if (null != _mediaPicker)
		        options.Add(global::Prometheus.Resources.Strings.Get("GenericFile"));

            // With no options at all a warning is shown and no sheet opens.
            if (options.Count == 0)
            {
			    await Prometheus.DisplayAlert( Valsaria.Resources.Strings.Get("Warning"),
			             global::Prometheus.Resources.Strings.Get("MediaPickError"),
			             Valsaria.Resources.Strings.Get ("Close"),
			             AlertKind.Generic);

			    return;
            }
           
				var actions = options.ToArray();
				// The cancel text, or no choice, matches none of the options and ends in the
				// cancel branch.
				var action = await ChatPage.DisplayActionSheet(mediaActionSheetTitle, Valsaria.Resources.Strings.Get ("Close"), null, actions);

				var acts = new List<string>();
				acts.AddRange (actions);
				MediaFile mediaFile = null;

	        try
	        {
				if (action == global::Prometheus.Resources.Strings.Get("PhotoFromCameraRoll"))
				{
						SelectMultipleImages();
				}
				else if (action == global::Prometheus.Resources.Strings.Get("PhotoFromCamera"))
				{

					// Camera photos get a UTC timestamp name in the yyyyMMdd_HHmmss.jpg form,
					// medium size at quality 92, with metadata kept.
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
					// Recorded videos use the same timestamp naming with .mp4, at low quality.
					var mediaOptions = new StoreVideoOptions
					{
						Directory = "Videos",
						Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}.mp4",
						Quality = VideoQuality.Low
					};
					mediaFile = await CrossMedia.Current.TakeVideoAsync(mediaOptions);
				} else if (action == global::Prometheus.Resources.Strings.Get("GenericFile"))
                {
                      // mediaFile stays null on this branch, so the shared step below is skipped;
                      // the file arrives through OnMediaSelected instead.
                      mediaFile = null;
                      try
                      {
                          // Clearing the event first drops handlers from earlier picks, so one
                          // selection starts only one upload.
                          _mediaPicker.OnMediaSelected = null;
                          _mediaPicker.OnMediaSelected += (sender, args) =>
                          {
                              var mediaFilev2 = args.MediaFile;

                              // The selected file is wrapped as a plugin MediaFile whose stream
                              // factory returns the picker's Source, so it goes through the same
                              // handling as camera media.
                              var mediaFileX = new Plugin.Media.Abstractions.MediaFile(mediaFilev2.Path,
                                  () =>
                                  { return mediaFilev2.Source; });

                              HandleFileSelection(mediaFileX.GetStream(), mediaFileX.Path);
                      
                          };

                          _mediaPicker.OnError += (sender, args) =>
                          {
                              Prometheus.DisplayError("Accesso al file selezionato non riuscito, perova con un altro file.", null);
                          };
                      
                          _mediaPicker.SelectFileAsync(new FilePickerOptions(), GetHashCode());

                      }

                      catch (Exception ex)
                      {
                          await Prometheus.DisplayError("Questa funzionalità non è ancora supportata per questo dispositivo.", ex);
                      }               
                            
				}
				else
				{
					return; //cancel
				}

	            // if null there was an error 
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


        /// <summary>
        /// On the main thread, reads the whole stream into memory, rejects empty content and
        /// anything above 20,000,000 bytes, then hands the bytes and the file name to UploadImage;
        /// 25,000,000 bytes is rejected, 19,500,000 passes.
        /// </summary>
        private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Stream stream = mediaFileStream;


                byte[] bytes;
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();

                }

                if (bytes == null || bytes.Length == 0)
                {
                    Prometheus.DisplayError("Si è verificato un errore con il file selezionato", null);
                    return;
                }
                // File size limit 20 MByte

                if (bytes.Length > 20 * 1000000)
                {
                    Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.", null);
                    return;
                }

                // The name is the text after the last '/', so /storage/x/photo.jpg gives
                // photo.jpg, and a path with no '/' is used whole.
                UploadImage(bytes, GetFileNameFromPath(mediaFilePath));

            });
        }

        /// <summary>
        /// A blank name stops before anything is sent or disabled. Otherwise it asks whether to
        /// publish and posts a multipart body, with action and parameters in the query string.
        /// A failed send or an exception shows an error, and the media button and spinner are
        /// restored afterwards in every case.
        /// </summary>
        public void UploadImage(byte[] upfilebytes, string filename)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {

                string userfname = await ((Prometheus) Application.Current).DislayInputTextAlert("Nome Allegato", "Dai un nome all'allegato", "inserisci");

                if (string.IsNullOrWhiteSpace(userfname))
                {
                    await Prometheus.DisplayError("Per poter inviare l'allegato inserire un nome.", null);
                    return;
                }

                // ask whether the attachment should be published
                bool answer = await Prometheus.DisplayAlert("Pubblica Allegato", "Vuoi pubblicare l'allegato " + userfname + "?",  "PUBBLICA", "SOLO CHAT", AlertKind.Undefined);



                try
                {
                   ChatPage.MediaButtonEneabled = false;
                   ChatPage.ShowHideSpinnigWheelMedia();
                    await Task.Delay(100);


                    var client = new System.Net.Http.HttpClient();
                    var content = new System.Net.Http.MultipartFormDataContent();
				
                    var file = new System.Net.Http.ByteArrayContent(upfilebytes);

                    var stringArrayContext = new System.Net.Http.StringContent("prova");

                 
                    // The file goes in the multipart part named media under its local file name;
                    // the typed name travels separately as nome_allegato.
                    content.Add(file, "media", filename);
                    content.Add(stringArrayContext, "testo");

                    //--- Setup params ---
                    var parameters = new Dictionary<string, string>();

                    parameters["action"] = "send_media";
                    parameters["indice_sede"] = "0";

                    parameters["last_message"] = LastMessage;

                    parameters["id_progetto"] = ChatPage.IdProgetto;
                    parameters["nome_allegato"] = userfname;
                    // The affirmative button maps to true and the other button to false.
                    parameters["pubblica_allegato"] = answer ? "true" : "false";

                    // Static query parameters from Configs are merged in before encoding.
                    parameters = Configs.AddStaticHttpQueryParams(parameters, false);

                    //--- parameters ---
                    string _params = "";
                    var content_list = new List<KeyValuePair<string, string>>();

                    foreach (var param in parameters)
                        content_list.Add(new KeyValuePair<string, string>(param.Key, param.Value));

                    // FormUrlEncodedContent only percent-encodes the pairs into a query string
                    // such as action=send_media&indice_sede=0.
                    _params = new System.Net.Http.FormUrlEncodedContent(content_list).ReadAsStringAsync().Result;


                    var requestUri = Configs.BaseUrl + "/" + Api + "?" + _params;

                
                    var response = await client.PostAsync(requestUri, content);
                    string jsonresponse = response.Content.ReadAsStringAsync().Result;


                    var sendResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SendResponse>(jsonresponse);

                    // On success LoadMessages runs with LastMessage set, so it asks only for
                    // messages newer than the last one known.
                    if (sendResponse.Success == 1)
                    {
                        OutGoingText = null;
                        LoadMessages();
                    }
                    else
                    {
                        await Prometheus.DisplayError("Invio dell'allegato non riuscito.", null);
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

	    public static ImageSource ByteToImageSource(byte[] imageData)
	    {
	        // Each read of the returned source gets a fresh MemoryStream over the same array, so
	        // the image can be loaded more than once.
	        return ImageSource.FromStream(() => new MemoryStream(imageData));
	    }

        private string GetFileNameFromPath(string path)
        {
            var entries = path.Split('/');
            return entries.Last();
        }

        /// <summary>
        /// The per-file callback does nothing; picked photos are handled together in
        /// OnMediaPickedCompleted.
        /// </summary>
        public  void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {
        }
        /// <summary>
        /// One confirmation covers the whole set, and declining drops every file. Each accepted
        /// file is opened by its path and sent through HandleFileSelection, so each gets its own
        /// size check and its own name prompt in UploadImage.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {
       
                Device.BeginInvokeOnMainThread(async () =>
                {

                    bool answer = await Prometheus.DisplayAlert( global::Prometheus.Resources.Strings.Get("SendinFileTitle"),
                        global::Prometheus.Resources.Strings.Get("SendinFileConfirm"),		             
                         global::Prometheus.FirstTheme.Resources.Strings.Get("Send") ,Valsaria.Resources.Strings.Get("Cancel"), AlertKind.Undefined);


                    if (!answer)
                        return;


                    foreach(var image in pickerMediaFiles)
                    {
                        var path = image.Path;
                        HandleFileSelection(new FileStream(path, FileMode.Open, FileAccess.Read), path);

                    }
                    


                });
                            
        }

    }




}
