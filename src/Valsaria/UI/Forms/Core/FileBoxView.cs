/*
 * Implements a frame that lets the user attach one file from the camera, photo gallery, video
 * sources or a generic file picker, and clear it again. A tap on the picker button does one of two
 * things: it clears the stored attachment, or it builds a map of action labels to handlers,
 * filtered by device capability and SoloFoto, and runs the one the user chooses. Every source ends
 * in HandleFileSelection, which reads the stream into bytes and checks their size. It then hands
 * them to UploadImage, which stores fileByteArray, FileName and FilePath, restyles the view and
 * raises FileChoosen. Gallery results arrive later through OnMediaPickedCompleted, because the
 * control registers itself as the picker delegate before showing options.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Plugin.Media.Abstractions;
using Prometheus.Utils;
using Xamarin.Forms;
using Valsaria.Services.Media;
using Plugin.Media;
using Valsaria.UI.Widgets;

namespace Valsaria.UI.Forms.Core
{
    public partial class FileBoxView : Frame, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// Fetched in the constructor; its delegate is set to this control right before the options
        /// are built, so gallery picks are delivered to OnMediaPickedCompleted.
        /// </summary>
        private IMultiMediaPickerService _multiMediaPickerService;

        /// <summary>
        /// Assigned this control each time the options are opened.
        /// </summary>
        public FileBoxView Istanza { get; set; }

        /// <summary>
        /// Bytes of the current attachment; a non-null value makes the next button tap clear the
        /// attachment instead of opening the picker.
        /// </summary>
        public byte[] fileByteArray { get; set; }
        public string FileName { get; set; } = "";
        public string FilePath { get; set; } = "";
        public string FileNameFromServer { get; set; }
        public string OriginalFileName { get; set; }
        /// <summary>
        /// True while the view shows a file known only by FileNameFromServer; set by the
        /// constructor only when both val and filename are non-blank, and turned off by SetValue or
        /// by a clearing tap.
        /// </summary>
        public bool isModifyng { get; set; }

        public bool EnableSelectPhoto { get; set; } = true;
        public bool EnableTakePhoto { get; set; } = true;
        public bool EnableSelectVideo { get; set; } = true;
        public bool EnableTakeVideo { get; set; } = true;
        public bool EnableSelectFile { get; set; } = true;
        /// <summary>
        /// When true, only the take-photo and pick-photo options are offered; video recording,
        /// video picking and generic file picking are left out.
        /// </summary>
        public bool SoloFoto { get; set; }

        /// <summary>
        /// Count of files in the last selection: 1 for camera, video and generic-file sources, or
        /// the list size for a non-empty gallery result.
        /// </summary>
        public int NumberFiles { get; set; }
        public ObservableCollection<PickerMediaFile> Media { get; set; }

        /// <summary>
        /// val serves twice: as the server file name when filename is also given, and as FileName
        /// when filebytes is given. With val "a.pdf", filename "b.pdf" and no bytes, the control
        /// enters modify mode. With bytes and no filename, it stores the bytes under FileName
        /// "a.pdf" but leaves isModifyng false.
        /// </summary>
        public FileBoxView (string val = null, string filename = null, bool ShowLorvaraGraphic = false, byte[] filebytes = null)
        {
            InitializeComponent();
            var multiMediaPickerServceInstance = DependencyService.Get<IMultiMediaPickerInstanceService>();
			// Fetched before any tap can happen, since both _pickerButtonClicked and
			// SelectMultipleImages call this service.
			_multiMediaPickerService = multiMediaPickerServceInstance.GetMultiMediaPickerService();

            if (Device.OS == TargetPlatform.Android)
            {
                this.BackgroundColor = Color.FromHex("#FAFAFA");
            }

            if (!string.IsNullOrWhiteSpace(val) && !string.IsNullOrWhiteSpace(filename))
            {
                this.FileNameFromServer = val;
                this.OriginalFileName = filename;
                this.isModifyng = true;
            }
            if (filebytes != null)
            {
                this.FileName = val;
                this.fileByteArray = filebytes;
            }
            // Switches to a flat white look with no outline or padding.
            if (ShowLorvaraGraphic)
            {
                this.OutlineColor = Color.Transparent;
                content.BackgroundColor = Color.White;
                this.Padding = new Thickness(0);
                this.BackgroundColor = Color.White;
            }

            fileImage.imageColor = Color.FromHex("#4d97be");

            pickerButton.HeightRequest = 25;
            pickerButton.WidthRequest = 25;
            pickerButton.Image = "attach.png";
            pickerButton.ImageColor = Color.FromHex("#4d97be");

            // Runs last so the label and button reflect the modify state just derived from the
            // arguments.
            SetValue();
        }

        /// <summary>
        /// Returns the text after the last '/', so "/storage/pics/a.jpg" gives "a.jpg"; a path with
        /// no '/' comes back whole.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            var fileNameComponents = path.Split('/');
            return fileNameComponents.Last();
        }

        public void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {
        }

        /// <summary>
        /// Work is queued on the main thread because it changes UI-bound state. A null list is
        /// treated as empty, so NumberFiles keeps its old value and nothing is stored. Each path is
        /// opened read-only and passed through HandleFileSelection, so with several files each one
        /// overwrites the stored attachment in turn.
        /// </summary>
        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (pickerMediaFiles != null && pickerMediaFiles.Count > 0)
                {
					NumberFiles = pickerMediaFiles.Count;
                }

                foreach (var file in pickerMediaFiles ?? Enumerable.Empty<PickerMediaFile>())
				{
					var path = file.Path;
					var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
					HandleFileSelection(fileStream, path);
				}
            });

        }

        /// <summary>
        /// The whole stream is copied into memory on the main thread before validation, so the size
        /// check below sees the full byte count. Valid bytes go to UploadImage along with both the
        /// name after the last '/' and the full path.
        /// </summary>
        private void HandleFileSelection(Stream mediaFileStream, string mediaFilePath)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                byte[] mediaFileByteArray;
                using (var memoryStream = new MemoryStream())
                {
                    mediaFileStream.CopyTo(memoryStream);
                    mediaFileByteArray = memoryStream.ToArray();
                }

                if (mediaFileByteArray == null || mediaFileByteArray.Length == 0)
                {
                    // Nil picture choosen
                    Prometheus.Prometheus.DisplayError("Si è verificato un errore con il file selezionato");
                    return;
                }

                // The limit is in bytes: a 20,000,000-byte file passes, while a 20,000,001-byte
                // file shows an error and leaves the current attachment unchanged.
                if (mediaFileByteArray.Length > 20000000)
                {
                    Prometheus.Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.");
                    return;
                }

                UploadImage(mediaFileByteArray, GetFileNameFromPath(mediaFilePath), mediaFilePath);
            });
        }

        /// <summary>
        /// FileName is derived with Path.GetFileName(path), so "/tmp/x/report.pdf" yields
        /// "report.pdf". The trash icon and maroon color signal that the next tap clears the file.
        /// FileChoosen fires only after all three properties are set, so handlers can read them.
        /// </summary>
        public void UploadImage(byte[] upfilebytes, string filename, string path)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                fileByteArray = upfilebytes;
                FileName = Path.GetFileName(path);
                FilePath = path;

                fileName.Text = FileName;
                fileName.TextColor = Color.Black;
                pickerButton.ImageSource = "trashMedium.png";
                pickerButton.ImageColor = Color.Maroon;
                fileImage.imageColor = Color.FromHex("#4d97be");
                FileChoosen?.Invoke(this, new System.EventArgs());
            });
        }

        /// <summary>
        /// Resets Media and opens the gallery picker only when permission is granted. The call
        /// itself returns nothing useful; picked files come back through OnMediaPickedCompleted.
        /// </summary>
        async void SelectMultipleImages()
        {

            var access = await CheckPermissionsAsync();

            if (access)
            {
                Media = new ObservableCollection<PickerMediaFile>();

                await _multiMediaPickerService.PickPhotosAsync();
            }
        }

        /// <summary>
        /// Returns true only when the photos permission ends up Granted. If it is not already
        /// granted, the method may first show a rationale alert, then requests the permission. Any
        /// other final status except Unknown shows a denial alert, while Unknown returns false
        /// silently. Any exception is written to the console, alerted, and also yields false.
        /// </summary>
        private async Task<bool> CheckPermissionsAsync()
        {

            var retVal = false;
            try
            {

                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.PhotosPermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Photos))
                    {
                        await Prometheus.Prometheus.DisplayAlert("Alert", "Need Storage permission to access to your photos.", "Ok", "Cancel");
                    }

                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.PhotosPermission>();
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    retVal = true;
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await Prometheus.Prometheus.DisplayAlert("Alert", "Permission Denied. Can not continue, try again.", "Ok", "Cancel");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                await Prometheus.Prometheus.DisplayAlert("Alert", "Error. Can not continue, try again.", "Ok", "Cancel");
            }

            return retVal;
        }

        /// <summary>
        /// Adds options in this order: take photo, pick photo, record video, pick video, generic
        /// file. Each is added only when the device reports support, and the last three also
        /// require SoloFoto to be false. An empty result means the button tap does nothing.
        /// </summary>
        Dictionary<string, Action> _getSelectableOptions()
        {
            var selectableOptions = new Dictionary<string, Action>();

            // ----- Take photo

            // Verify if has camera and can take photo
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                selectableOptions.Add("Scatta una foto...", new Action(async () => 
                {
                    try
                    {
                        // Photos go under "Receipts", named from the current UTC time in
                        // yyyyMMdd_HHmmss form with a .jpg extension, at medium size and quality
                        // 92.
                        var bcs = new StoreCameraMediaOptions
                        {
                            Directory = "Receipts",
                            Name = String.Format("{0:yyyyMMdd_HHmmss}.jpg", DateTime.UtcNow),
                            CompressionQuality = 92,
                            PhotoSize = PhotoSize.Medium,
                            SaveMetaData = true,
                        };

                        var file = await CrossMedia.Current.TakePhotoAsync(bcs);
                        // A null file, as when the capture is cancelled, leaves the current
                        // attachment and NumberFiles untouched.
                        if (file != null)
						{
							NumberFiles = 1;
							HandleFileSelection(file.GetStream(), file.Path);
						}
                    }
                    catch(Exception)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Si è verificato un errore nel compiere questa operazione", "Chiudi");
                    }
                }));
            }

            // ----- Pick from library

            // Verify if can pick photo
            if (Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                selectableOptions.Add("Seleziona una foto dalla galleria...", new Action(async () => {

                    try {

                        // The call returns at its first await; the selection itself is handled in
                        // OnMediaPickedCompleted.
                        SelectMultipleImages();

                    }
                    catch (Exception)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Si è verificato un errore nel compiere questa operazione", "Chiudi");
                    }

                }));
            }

            // ----- Record Video

            // Verify if has camera and can take video
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported && !SoloFoto)
            {
                selectableOptions.Add("Registra un video...", new Action(async () =>
                {
                    try
                    {
                        // Videos go under "Videos" at low quality, named from the UTC time in
                        // yyyyMMdd_HHmmss form with a .mp4 extension.
                        var bcs = new StoreVideoOptions
                        {
                            Directory = "Videos",
                            Name = String.Format("{0:yyyyMMdd_HHmmss}.mp4", DateTime.UtcNow),
                            Quality = VideoQuality.Low
                        };
                        var video = await CrossMedia.Current.TakeVideoAsync(bcs);

                        if (video != null)
						{
							NumberFiles = 1;
							HandleFileSelection(video.GetStream(), video.Path);
						}
                    }
                    catch (Exception)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Si è verificato un errore nel compiere questa operazione", "Chiudi");
                    }
                }));
            }

            // ----- Pick Video

            // Verify if can pick video
            if (CrossMedia.Current.IsPickVideoSupported && !SoloFoto)
            {
                selectableOptions.Add("Seleziona un video dalla galleria...", new Action(async () =>
                {
                    try
                    {
                        var video = await CrossMedia.Current.PickVideoAsync();

                        if (video != null)
						{
							NumberFiles = 1;
							HandleFileSelection(video.GetStream(), video.Path);
						}
                    }
                    catch (Exception)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Errore", "Si è verificato un errore nel compiere questa operazione", "Chiudi");
                    }
                }));
            }

            // ----- Pick File

            var _mediaPicker = Xamarin.Forms.DependencyService.Get<IMediaPicker>(DependencyFetchTarget.NewInstance);

            if (_mediaPicker != null && !SoloFoto)
            {

                // Wraps the picked file's path and stream source in a MediaFile so it follows the
                // same HandleFileSelection path as camera and gallery media.
                void EventHandler(object sender, MediaPickerArgs args)
                {
                    var file = args.MediaFile;

                    Plugin.Media.Abstractions.MediaFile custommedFile = new Plugin.Media.Abstractions.MediaFile(file.Path, () => file.Source, null, null);

                    NumberFiles = 1;

                    HandleFileSelection(custommedFile.GetStream(), custommedFile.Path);
                }

                selectableOptions.Add("Seleziona un file generico...", new Action(async () =>
                {

                    try
                    {
                        // Clearing OnMediaSelected before subscribing leaves EventHandler as its
                        // only subscriber, so one selection is handled once.
                        _mediaPicker.OnMediaSelected = null;
                        _mediaPicker.OnMediaSelected += EventHandler;
                        _mediaPicker.OnError += delegate (object sender, MediaPickerErrorArgs args)
                        {
                            Prometheus.Prometheus.DisplayError("Accesso al file selezionato non riuscito, perova con un altro file.");
                        };

                        // Not awaited, so the action returns at once; the chosen file arrives
                        // through OnMediaSelected.
                        _mediaPicker.SelectFileAsync(new Valsaria.Services.Media.Core.FilePickerOptions(), this.GetHashCode());

                    }
                    catch (Exception)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Ops...", "Questa funzionalità non è ancora supportata per questo dispositivo.", "Chiudi");
                    }
                }));
            }

            return selectableOptions;
        }

        /// <summary>
        /// If an attachment exists, as bytes or in modify mode, the tap clears it: the bytes are
        /// nulled, FileName is emptied, the placeholder and attach icon come back, and FileDeleted
        /// is raised. Otherwise the tap registers this control as the gallery delegate and either
        /// runs the single option directly or asks through an action sheet.
        /// </summary>
        private async void _pickerButtonClicked (object sender, EventArgs e)
        {
            if (this.fileByteArray != null || this.isModifyng)
            {
                this.fileByteArray = null;
                this.FileName = "";

                fileName.TextColor = Color.Silver;
                fileName.Text = "Allega un file...";
                pickerButton.Image = "attach.png";
                pickerButton.ImageColor = Color.FromHex("#4d97be");
                fileImage.imageColor = Color.FromHex("#4d97be");
                FileDeleted?.Invoke(this, new System.EventArgs());
                this.isModifyng = false;
            }
            else
            {
                // Acts as a gate: when no IMediaPicker is registered, no option is offered at all,
                // not even the camera ones.
                var filePickerService = Xamarin.Forms.DependencyService.Get<IMediaPicker>(DependencyFetchTarget.NewInstance);

                if (filePickerService != null)
                {
                    Istanza = this;
                    _multiMediaPickerService.SetMultiMediaPickerServiceDelegate(this);
                    var selectableOptions = _getSelectableOptions();

                    if (selectableOptions.Count > 0)
                    {
                        if (selectableOptions.Count > 1)
                        {
                            var options = selectableOptions.Keys.ToArray();
                            var selectedOption = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Seleziona un'azione...", "Annulla", null, options);
                            // Dismissing the sheet returns the cancel text or null, neither of
                            // which is a key, so nothing runs.
                            if (selectedOption != null && selectableOptions.ContainsKey(selectedOption))
                            {
                                selectableOptions[selectedOption]();
                            }
                        }
                        else
                        {
                            // With exactly one option the sheet is skipped and that option runs
                            // immediately.
                            selectableOptions.First().Value();
                        }
                    }
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Ops...", "Questa funzionalità non è ancora supportata per questo dispositivo.", "Chiudi");
                }
            }
        }

        /// <summary>
        /// Shows FileNameFromServer with the trash styling when in modify mode with a non-blank
        /// name. Otherwise it forces isModifyng to false, so the next tap opens the picker instead
        /// of clearing.
        /// </summary>
        public void SetValue()
        {
            if (this.isModifyng && !string.IsNullOrWhiteSpace(FileNameFromServer))
            {
                fileName.Text = FileNameFromServer;

                fileName.TextColor = Color.Black;
                pickerButton.Image = "trashMedium.png";
                pickerButton.ImageColor = Color.Maroon;
                fileImage.imageColor = Color.FromHex("#4d97be");
            }
            else
            {
                this.isModifyng = false;
            }
        }

        /// <summary>
        /// Raised by UploadImage after the new bytes, name and path are stored.
        /// </summary>
        public EventHandler FileChoosen { get; set; }
        /// <summary>
        /// Raised by _pickerButtonClicked after the attachment is cleared and before isModifyng is
        /// reset to false.
        /// </summary>
        public EventHandler FileDeleted { get; set; }
    }


}
