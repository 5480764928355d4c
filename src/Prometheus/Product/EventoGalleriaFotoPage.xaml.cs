/*
 * Shows the photo gallery of one product reservation and lets the user upload new photos to it. On
 * first appearance the page calls the `get_galleria_foto` action of `api_evento.php` and stores
 * the returned images in `immagini`. `LoadView` then rebuilds a `GallerySlider` from that list on
 * the main thread. An upload starts in `ChoosePic`, either from the camera or from the
 * multi-picker service, whose completion callback comes back to this page. Every chosen file goes
 * through `HandleFileSelection` for size checks, then `UploadImage` posts it as multipart data,
 * and a successful upload triggers `Refresh` so the gallery reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

using Prometheus.Core;
using Prometheus.Navigation;
using Valsaria.Resources;
using Valsaria.UI.Pages;
using Valsaria.Utils;

using Prometheus.FirstTheme.Resources;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Admin.Reservation;
using Newtonsoft.Json;

using Prometheus.UtilityPages.Core;
using Prometheus.Utils;
using System.Security.AccessControl;
using Strings = Prometheus.Resources.Strings;
using Image = Prometheus.Core.Entities.Image;

namespace Prometheus.Product {
    public partial class EventoGalleriaFotoPage : Valsaria.UI.Pages.BaseContentPage, Valsaria.UI.Pages.IRefreshablePage, IMultiMediaPickerServiceDelegate {
        
        /// <summary>
        /// Set on the first `DidAppear`, so only the first appearance loads automatically; later
        /// reloads come through `Refresh`.
        /// </summary>
        private bool _loaded;
        
        private IMultiMediaPickerService _multiMediaPickerService;
        
        /// <summary>
        /// Reservation key sent as `id_prenotazione_prodotto` in both the gallery request and the
        /// upload request.
        /// </summary>
        private string idPrenotazioneProdotto { get; set; }
        private EventoP evento { get; set; }

        /// <summary>
        /// Filled only by a successful gallery response; `LoadView` reads it and expects it to be
        /// non-null.
        /// </summary>
        public System.Collections.Generic.IList<Image> immagini { get; set; }

        public ObservableCollection<PickerMediaFile> Media { get; set; }

 
        /// <summary>
        /// Registers this page as the picker delegate, which is how the selected photos reach
        /// `OnMediaPickedCompleted`. The network load is deferred to the first appearance.
        /// </summary>
        public EventoGalleriaFotoPage (string id_prenotazione_prodotto, EventoP evento) {
            this.InitializeComponent();
            this.idPrenotazioneProdotto = id_prenotazione_prodotto;
            var multiMediaPickerInstanceProvider = DependencyService.Get<IMultiMediaPickerInstanceService>();
            this._multiMediaPickerService = multiMediaPickerInstanceProvider.GetMultiMediaPickerService();
            this._multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);
            Title = "Galleria Foto";
            DidAppear += (sender, e) => {
                if (!this._loaded) {
                    this._loaded = true;
                    this.Refresh();
                }
            };
        }

        public void Refresh() {
            this.Refresh(true, false);
        }

        /// <summary>
        /// The callback runs only when the request succeeds. It moves `LoadView` to the main thread
        /// because `LoadView` rebuilds UI elements.
        /// </summary>
        public void Refresh(bool ShowLoader, bool fromPush = false) {
            Action<EventoGalleriaFotoHttpResponse> LoadContent = (response) => {
                Device.BeginInvokeOnMainThread(() => {
                    this.LoadView();
                });
            };
            this.LoadRequest(LoadContent, ShowLoader);
        }

        /// <summary>
        /// Load Request from API end-point
        /// </summary>
        private void LoadRequest(Action<EventoGalleriaFotoHttpResponse> completionCallBack = null, bool showLoader = true) {

            // The loader flag is cleared again in both the result handler and the error handler.
            IsLoading = showLoader;
            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params["action"] = "get_galleria_foto";
            Params["id_prenotazione_prodotto"] = this.idPrenotazioneProdotto;

            HttpHelper httpHelper = new HttpHelper();
            httpHelper.Get<EventoGalleriaFotoHttpResponse>("api_evento.php", Params);
            // When `Success` is 1, the images are replaced and the view is rebuilt. Otherwise the
            // server's `Error` text is shown, and both `immagini` and the current view stay as
            // they were.
            httpHelper.OnResult += async (sender, e) => {
                IsLoading = false;
                var args = (HttpHelperEventArgs<EventoGalleriaFotoHttpResponse>)e;
                EventoGalleriaFotoHttpResponse _response = args.response;
                if (_response.Success == 1) {
                    this.immagini = _response.immagini;
                    completionCallBack?.Invoke(_response);
                } else {
                    await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Error", null), _response.Error, Valsaria.Resources.Strings.Get("Close", null), AlertKind.Error);
                    return;
                }
            };
            // Transport or parsing failures end up here and are shown as a generic error.
            httpHelper.OnError += async (sender, e) => {
                IsLoading = false;
                await Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Clearing first keeps repeated refreshes from stacking several sliders in `GalleriaStk`.
        /// </summary>
        private void LoadView() {
            this.GalleriaStk.Children.Clear();
            // With zero images the stack stays empty and no slider is added.
            if (this.immagini.Count > 0) {
                var count = this.immagini.Count.ToString();
                var gallery = new GallerySlider {
                    VerticalOptions = LayoutOptions.Start,
                    GalleryDataSource = null,
                };

                List<GalleryElement> slideimages = new List<GalleryElement>();
                // Builds one slide per image; only `Immagine` carries data, taken from the image's
                // `RelativePath`.
                foreach (var image in this.immagini) {
                    var _element = new GalleryElement {
                            Autore = "",
                            Frase = "",
                            Immagine = image.RelativePath,
                            Url = "",
                        };
                    slideimages.Add( _element );
                }
                gallery.GalleryDataSource = slideimages ;

                this.GalleriaStk.Children.Add(gallery);
            }
            this.FALabel.Text = "\uF093";

        }

        /// <summary>
        /// Tap handler for the upload area; it only opens the source chooser.
        /// </summary>
        void CaricaStkTapped(object sender, EventArgs args) {
            ChoosePic();
        }

        /// <summary>
        /// Offers only the sources the device supports, so the action sheet may show one option,
        /// two, or none.
        /// </summary>
        public async void ChoosePic() {
            var actionSheetTitle = Strings.Get("MediaActionSheetTitle", null);
            var actions = new List<string>();

            if ( CrossMedia.Current.IsPickPhotoSupported) {
                actions.Add(Strings.Get("PhotoFromCameraRoll", null));
            }
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported) {
                actions.Add(Strings.Get("PhotoFromCamera", null));
            }

            // With no usable source a warning is shown and nothing else happens.
            if (actions.Count == 0) {
                await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Warning", null), Strings.Get("MediaPickError", null), Valsaria.Resources.Strings.Get("Close", null), AlertKind.Generic);
                return;
            }

            // The result is the chosen label, the Close label, or null. It is matched below
            // against the same localized strings.
            var action = await DisplayActionSheet(actionSheetTitle, Valsaria.Resources.Strings.Get("Close", null), null,actions.ToArray());
            var actionsStr = actions.ToArray();

            MediaFile mediaFile = null;
            try {
                if (action == Strings.Get("PhotoFromCameraRoll", null)) {
                    // Gallery picking continues asynchronously through the picker service, so this
                    // path returns at once. The files arrive later in `OnMediaPickedCompleted`.
                    this.SelectMultipleImages();
                    return;
                }
                else if (action == Strings.Get("PhotoFromCamera", null)) {
                    // Takes a medium-size JPEG at quality 92, named from the current UTC time in
                    // `yyyyMMdd_HHmmss` form.
                    var options = new StoreCameraMediaOptions {
                        Directory = "Receipts",
                        Name = $"{DateTime.UtcNow:yyyyMMdd_HHmmss}.jpg",
                        CompressionQuality = 92,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                        SaveMetaData = true,
                    };
                    mediaFile = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(options, default(CancellationToken));
                } else {
                    return;
                }

                // `mediaFile` is null when the user leaves the camera without taking a photo; then
                // nothing is uploaded.
                if (mediaFile != null)
                    this.HandleFileSelection(mediaFile.GetStream(), mediaFile.Path);
            } catch (Exception ex) {

                // Exceptions from the camera plugin are shown as a generic error instead of
                // propagating out of the async void method.
                await Prometheus.DisplayUnknownError(ex);
            }
        }

        /// <summary>
        /// Reads the whole stream into memory on the main thread, checks it, then hands the bytes
        /// to `UploadImage`.
        /// </summary>
        void HandleFileSelection(Stream mediaFileStream, string mediaFilePath) {
            Device.BeginInvokeOnMainThread(() =>
            {
                var stream = mediaFileStream;
                byte[] bytesFile;
                using (MemoryStream ms = new MemoryStream()) {
                    stream.CopyTo(ms);
                    bytesFile = ms.ToArray();
                }

                // An empty read is rejected before any request is made.
                if (bytesFile == null || bytesFile.Length == 0) {
                    Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
                    return;
                }

                // The limit is 20,000,000 bytes: a 25,000,000-byte photo is rejected, while one of
                // 19,999,999 bytes goes on to upload.
                if (bytesFile.Length > 20000000) {
                    Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
                    return;
                }

                // The upload name is the last path segment of the original file.
                UploadImage(bytesFile, GetFileNameFromPath(mediaFilePath));
            });

        }

        /// <summary>
        /// Posts the bytes as multipart form data. The action and reservation id travel in the
        /// query string rather than in the form body.
        /// </summary>
        public void UploadImage(byte[] upfilebytes, string filename) {
            this.IsLoading = true;
            Device.BeginInvokeOnMainThread(async () => {

                try {
                    await Task.Delay(100);
                    var _client = new HttpClient();

                    var multifilecontent = new MultipartFormDataContent();

                    //add bytearraycontent assigning as first parameter img.bytefile, as second the property name of the object you need  to upload
                    var fileContent = new ByteArrayContent(upfilebytes);
                    var obTesto = new StringContent("prova");
                    // The file part is named `media` and carries the original file name; a text
                    // part named `testo` goes with it.
                    multifilecontent.Add(fileContent, "media", filename);
                    multifilecontent.Add(obTesto, "testo");
                    
                    //add all needed parameters to the querystring 
                    Dictionary<string, string> Params = new Dictionary<string, string>();
                    Params["action"] = "send_foto";
                    Params["id_prenotazione_prodotto"] = this.idPrenotazioneProdotto;
                    
                    //finally, add global parameters to the query string
                    Params = Configs.AddStaticHttpQueryParams(Params);

                    //transform tge paramentes dictionary to a valid querystring
                    var queryString = "";

                    System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> pairs =
                                    new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                    
                    //add parameters one by one
                    foreach (System.Collections.Generic.KeyValuePair<string, string> kvp in Params) {
                        pairs.Add(new System.Collections.Generic.KeyValuePair<string, string>(kvp.Key, kvp.Value));
                    }
                    // `FormUrlEncodedContent` escapes and joins the pairs, e.g.
                    // `action=send_foto&id_prenotazione_prodotto=42` followed by the static
                    // parameters.
                    queryString = new System.Net.Http.FormUrlEncodedContent(pairs).ReadAsStringAsync().Result;

                    //invoke the service to upload the file, passing the qs and the multifile
                    var response = await _client.PostAsync(Configs.BaseUrl + @"/api_evento.php?" + queryString,
                            multifilecontent);
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    // The reply is read as a `SendResponse`, which carries the `Success` flag and
                    // the `Error` text.
                    var _response = JsonConvert.DeserializeObject<SendResponse>(responseString);
                    if (_response.Success == 1) {
                        // On success the gallery is reloaded; `LoadRequest` clears the loader when
                        // that reload finishes.
                        this.Refresh();
                        
                    } else {
                        // On a server-side refusal the loader is hidden and the server's `Error`
                        // text is shown.
                        this.IsLoading = false;
                        await DisplayAlert(Valsaria.Resources.Strings.Get("Warning", null), _response.Error, Valsaria.Resources.Strings.Get("Close", null) );
                    }
                 
                } catch (Exception ex) {
                    // Any exception during the upload only hides the loader, so the user gets no
                    // message.
                    this.IsLoading = false;
                }
            });
        }

        /// <summary>
        /// The lambda opens a fresh `MemoryStream` over the same array each time the image source
        /// is read.
        /// </summary>
        public static ImageSource ByteToImageSource(byte[] imageData) {
            return ImageSource.FromStream(() => new MemoryStream(imageData));
        }

        /// <summary>
        /// Splits on `/` and keeps the last piece, e.g. `/storage/DCIM/IMG_1.jpg` gives
        /// `IMG_1.jpg`; a path without `/` is returned whole.
        /// </summary>
        private string GetFileNameFromPath(string path) {
            var splittedPath = path.Split('/');
            return splittedPath.Last();
        }
        /// <summary>
        /// Opens the multi-picker only after photo permission is confirmed; without permission the
        /// call ends silently.
        /// </summary>
        private async void SelectMultipleImages() {
            bool isPermitted = await CheckPermissionsAsync().ConfigureAwait(true);
            if (isPermitted) {
                Media = new ObservableCollection<PickerMediaFile>();
                await _multiMediaPickerService.PickPhotosAsync();
            }
        }

        /// <summary>
        /// Returns true only when the final status is Granted, asking the user first if the
        /// permission is not yet granted.
        /// </summary>
        private async Task<bool> CheckPermissionsAsync() {
            bool retVal = false;
            try {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync
                                                       <PhotosPermission>();
                if (status != PermissionStatus.Granted) {
                    // When the platform says an explanation is due, it is shown before the system
                    // prompt appears.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos).ConfigureAwait(true)) {
                        await 
                        Prometheus.DisplayAlert("Alert",
                        "Need Storage permission to access to your photos.", "Ok", "Cancel").ConfigureAwait(true);
                    }

                    status = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>().ConfigureAwait(true);
                }

                // A status of Unknown returns false without an alert; any other denied status
                // shows the denial message.
                if (status == PermissionStatus.Granted) {
                    retVal = true;
                } else if (status != PermissionStatus.Unknown) {
                    await
                    Prometheus.DisplayAlert("Alert",
                              "Permission Denied. Can not continue, try again.",
                              "Ok", "Cancel").ConfigureAwait(true);
                }
            } catch (Exception ex) {
                // Any exception from the permission plugin is logged and reported, and the method
                // returns false.
                Console.WriteLine(ex.ToString());

                await 
                Prometheus.DisplayAlert("Alert",
                          "Error. Can not continue, try again.",
                          "Ok", "Cancel").ConfigureAwait(true);
            }
            return retVal;
        }

        /// <summary>
        /// Single picks are ignored; the whole selection is handled in `OnMediaPickedCompleted`.
        /// </summary>
        public void OnMediaPicked(PickerMediaFile pickerMediaFile) {
        }

        /// <summary>
        /// Asks for confirmation once for the whole selection; if the user declines, no file is
        /// read.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles) {
            Device.BeginInvokeOnMainThread(async () => {
                bool sendResult = await Prometheus.DisplayAlert(Strings.Get("SendinFileTitle", null), Strings.Get("SendinFileConfirm", null), global::Prometheus.FirstTheme.Resources.Strings.Get("Send", null), Valsaria.Resources.Strings.Get("Cancel", null));

                if (!sendResult)
                    return;

                // Each file is opened from its path and checked and uploaded on its own, so every
                // successful upload triggers a separate gallery refresh.
                foreach (var media in pickerMediaFiles) {
                    var filePath = media.Path;
                    HandleFileSelection(new FileStream(filePath, FileMode.Open, FileAccess.Read), filePath);
                }
            });
        }
    }

    /// <summary>
    /// Adds the image list to the base response, whose `Success` and `Error` fields `LoadRequest`
    /// checks.
    /// </summary>
    public class EventoGalleriaFotoHttpResponse : Valsaria.Utils.HttpResponse {
        public System.Collections.Generic.IList<Image> immagini { get; set; }
    }
}
