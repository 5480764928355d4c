/*
 * Captures a business-card photo with the camera, or takes files handed back by the multi-media
 * picker, and uploads the image bytes in a multipart post so the server can read the card. Both
 * sources meet in HandleFileSelection. It reads the stream on the main thread, enforces a size
 * ceiling and passes the bytes and a file name to UploadImage. If a successful reply has a first
 * name, a last name and at least one phone, the parsed card opens in a modal ScanCardEdit inside
 * its own navigation page; otherwise an alert is shown. RefreshFlag limits the automatic camera
 * launch to the page's first appearance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Prometheus.Navigation;
using Prometheus.Utils;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.Helpers;
using Prometheus.Resources;
using Valsaria.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.Utils;
using Strings = Valsaria.Resources.Strings;

namespace Prometheus.UtilityPages
{
	[XamlCompilation ( XamlCompilationOptions.Skip )]
	public partial class ScanCardPage : BaseContentPage, IMultiMediaPickerServiceDelegate
	{
        bool _loaded;
        private string idPrenotazioneProdotto { get; set; }
        /// <summary>
        /// Obtained from the platform picker instance in the constructor, with this page registered
        /// as its delegate so that completed picks arrive in OnMediaPickedCompleted.
        /// </summary>
        IMultiMediaPickerService _multiMediaPickerService;

        public IList<global::Prometheus.Core.Entities.Image> immagini { get; set; }

        public ObservableCollection<PickerMediaFile> Media { get; set; }
        public bool RefreshFlag { get; set; } = true;

        public ScanCardPage ()
		{
            InitializeComponent();

            var instance = DependencyService.Get<IMultiMediaPickerInstanceService>();
            _multiMediaPickerService = instance.GetMultiMediaPickerService();
            _multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);

            Title = "SCAN CARD";

            // Tapping the upload stack opens the camera again on demand, separately from the
            // automatic first capture.
            TapGestureRecognizer tapGestureRecognizerCarica = new TapGestureRecognizer();
            tapGestureRecognizerCarica.Tapped += (s, e) =>
            {
                ChoosePic();
            };
            CaricaStk.GestureRecognizers.Add(tapGestureRecognizerCarica);
            FaUpload.Text = "\uF2BB";


            // DidAppear can fire each time the page comes back into view; clearing RefreshFlag
            // before LoadView means the automatic capture runs only once unless the flag is set
            // back to true.
            this.DidAppear += (sender, e) =>
            {
                if (RefreshFlag)
                {
                    RefreshFlag = false;
                    this.LoadView();
                }
            };
        }

        private void LoadView()
        {
            ChoosePic();
        }

        public void ChoosePic()
        {
            // The whole capture-and-upload sequence runs inside the callback given to
            // GenericHelpers.CheckLogin, together with the flag true.
            GenericHelpers.CheckLogin(async () =>
            {
                MediaFile result = null;

                try
                {
                    // The file is named after the current UTC time in yyyyMMdd_HHmmss form and
                    // stored under a Receipts directory at medium size and quality 92.
                    var storeOptions = new StoreCameraMediaOptions()
                    {
                        Directory = "Receipts",
                        Name = string.Format("{0:yyyyMMdd_HHmmss}.jpg", DateTime.UtcNow),
                        CompressionQuality = 92,
                        PhotoSize = PhotoSize.Medium,
                        SaveMetaData = true

                    };
                    result = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(storeOptions);



                    // TakePhotoAsync gives null when the user cancels the camera, and then nothing
                    // is uploaded.
                    if (result != null)
                    {
                        HandleFileSelection(result.GetStream(), result.Path);
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the camera plugin or the file handling are shown as a generic
                    // error instead of escaping the login callback.
                    await Prometheus.DisplayUnknownError(ex);
                }
            }, true);
        }


        /// <summary>
        /// Common entry for camera shots and picker files: reads the whole stream on the main
        /// thread and decides whether the bytes can be uploaded.
        /// </summary>
        private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var upfilebytes = mediaFileStream.GetAllBytes();




                if (upfilebytes != null && upfilebytes.Length > 0)
                {
                    // Files over 20,000,000 bytes are rejected before any request, so a
                    // 25,000,000-byte image shows the too-large message and stops here.
                    if (upfilebytes.Length > 20000000)
                    {
                        Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.", null);
                        return;
                    }

                    // Only the last path segment is sent as the upload's file name.
                    UploadImage(upfilebytes, GetFileNameFromPath(mediaFilePath));
                }
                else
                {
                    // Reached when reading gave null or zero bytes.
                    Prometheus.DisplayError("Si è verificato un errore con il file selezionato", null);
                }
            });
        }

        public void UploadImage(byte[] upfilebytes, string filename)
        {
            // Set before the work is queued so the loading state shows at once; the result
            // handler, the error handler and the catch each clear it again.
            IsLoading = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Task.Delay(100);

                    // The request carries the form field action=send_foto plus the image as a file
                    // part named media, posted to api_scancard.php.
                    var parameters = new Dictionary<string, string> {

                    { "action", "send_foto" }


                    };

                    var upfileimage = new KeyValuePair<string, FileByteStream>(
                        "media",
                        new FileByteStream
                        {
                            FileName = filename,
                            ByteStream = upfilebytes,
                        }
                        );



                    var helper = new HttpHelper();
                    // The outcome arrives through the helper's OnResult and OnError events, not as
                    // a return value.
                    helper.MultipartPost<ScanCardHttpResponse>("api_scancard.php", parameters, upfileimage, null);
                    helper.OnResult += async (sender, e) =>
                    {
                        IsLoading = false;
                        var evento = (HttpHelperEventArgs<ScanCardHttpResponse>)e;
                        var response = evento.response;
                        // Success equal to 1 means the image was processed; any other value shows
                        // the server's Error text.
                        if (response.Success == 1)
                        {
                            // The card is offered for saving only if first name, last name and at
                            // least one phone were recognised; a card with both names but an empty
                            // phones list gets the could-not-read alert.
                            if (response.card_data != null && !String.IsNullOrEmpty(response.card_data.firstName) && !String.IsNullOrEmpty(response.card_data.lastName) && response.card_data.phones != null && response.card_data.phones.Count > 0)
                            {
                                var title = "Salva contatto";
                                var sce_page = new ScanCardEdit(response.card_data, "edit",response.image, null);
                                sce_page.Title = title;
                                sce_page.isModal = true;
                                sce_page.OnModalClosed += (sender1, e1) =>
                                {
                                };
                                sce_page.OnNewOne += (sender1, e1) => {
                                };
                                // The editor is wrapped in its own navigation page so it has a
                                // themed bar and a Close item that resets the custom controller
                                // page and closes the modal.
                                var navpage = new Valsaria.UI.Pages.NavigationPage(sce_page);
                                navpage.BarBackgroundColor = global::Prometheus.Core.Configs.MainColors[0];
                                navpage.BarTextColor = global::Prometheus.Core.Configs.TextColors[0];
                                navpage.ToolbarItems.Add(new ToolbarItem("Chiudi", "Close.png", () =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ControllerPage.ResetCustomControllerPage();
                                        ControllerPage.CloseModalPage();
                                    });
                                }, ToolbarItemOrder.Default, 0));

                                await ControllerPage.OpenModalPageAsync(navpage);
                                // Registered as the custom controller page after opening, which is
                                // what the Close action resets.
                                ControllerPage.SetCustomControllerPage(navpage);
                                navpage = null;


                            }
                            else
                            {
                                await Prometheus.DisplayAlert(Strings.Get("Error"), "Non sono riuscito a leggere il biglietto da visita", Strings.Get("Close"), AlertKind.Error);

                            }

                        }
                        else
                        {
                            await Prometheus.DisplayAlert(Strings.Get("Error"), response.Error, Strings.Get("Close"), AlertKind.Error);

                        }
                    };
                    helper.OnError += async (sender, e) =>
                    {
                        IsLoading = false;
                        //mostra errore
                        await Prometheus.DisplayUnknownError(e);
                    };

                }
                catch (Exception)
                {
                    // Covers only exceptions thrown while the request is built and sent, and
                    // clears the loading state without showing a message.
                    IsLoading = false;
                }
            });
        }


        /// <summary>
        /// The factory creates a fresh MemoryStream on every read, so the same byte array can back
        /// the image source more than once.
        /// </summary>
        public static ImageSource ByteToImageSource( byte[] imageData) {



            return ImageSource.FromStream (() =>
            {
                return new MemoryStream (imageData);
            });
        }

        /// <summary>
        /// Splits on '/' and keeps the last piece: ".../Receipts/photo.jpg" gives "photo.jpg", a
        /// path without '/' is returned whole, and a path ending in '/' gives an empty name.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            var pathComponents = path.Split('/');
            return pathComponents.Last();
        }

        #region IMultiMediaPickerServiceDelegate

        public void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {

        }

        /// <summary>
        /// Asks for confirmation once for the whole batch; if accepted, each picked path is opened
        /// read-only and sent through HandleFileSelection, giving one upload per file.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {


            Device.BeginInvokeOnMainThread(async () => {

                var result = await Prometheus.DisplayAlert(global::Prometheus.Resources.Strings.Get("SendinFileTitle"), global::Prometheus.Resources.Strings.Get("SendinFileConfirm"), global::Prometheus.FirstTheme.Resources.Strings.Get("Send"), Strings.Get("Cancel"), AlertKind.Undefined);

                if (!result)
                    return;

                foreach (var pickerMediaFile in pickerMediaFiles)
                {
                    var mediaFilePath = pickerMediaFile.Path;

                    HandleFileSelection(new FileStream(mediaFilePath, FileMode.Open, FileAccess.Read), mediaFilePath);
                }
            });

        }

        #endregion
    }

}
