/*
 * Lets the user name an attachment, pick a file or take a photo, and post it to the server as a
 * multipart request. The pick and camera buttons both go through SetFile, which reads the whole
 * stream into memory. Upload then checks the name, that a file is present and its size before it
 * sends. The file and its name travel in the request body, and the action parameters travel in the
 * query string. On success the page either closes as a modal and raises OnModalClosed, or pops
 * back, depending on isModal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.Utils;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Prometheus.Documents
{
    /// <summary>
    /// Uploads a file or a photo to a project as a published attachment (api_chat_progetto.php
    /// send_media with pubblica_allegato). In a modal, a successful upload closes it and raises
    /// OnModalClosed.
    /// </summary>
    public class UploadDocument : LoadingPage
    {
        public string IdProgetto { get; set; }
        /// <summary>
        /// Set by the caller after construction; it chooses how Upload leaves the page after a
        /// successful upload.
        /// </summary>
        public bool isModal { get; set; }
        /// <summary>
        /// Raised only after a successful upload in modal mode, and only after the modal has
        /// closed.
        /// </summary>
        public EventHandler OnModalClosed { get; set; }

        readonly Entry nomeEntry;
        readonly Label fileLabel;
        /// <summary>
        /// Null until a file is chosen; a later pick or photo replaces the previous bytes and name.
        /// </summary>
        byte[] fileBytes;
        string fileName;

        public UploadDocument(string nomeAllegato, string idProgetto)
        {
            IdProgetto = idProgetto;

            // nomeAllegato only pre-fills the entry; Upload reads whatever text the entry holds
            // when it runs.
            nomeEntry = new Entry { Placeholder = "Nome allegato", Text = nomeAllegato };
            fileLabel = new Label { TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center };

            var pickButton = new Xamarin.Forms.Button { Text = "Scegli file", TextColor = Configs.MainColors[0], BackgroundColor = Color.Transparent };
            pickButton.Clicked += async (sender, e) =>
            {
                // A cancelled pick returns null and leaves any previously chosen file in place.
                var result = await FilePicker.PickAsync();
                if (result != null)
                    SetFile(await result.OpenReadAsync(), result.FileName);
            };

            var layout = new StackLayout { Padding = 20, Spacing = 15, Children = { nomeEntry, pickButton } };

            // The camera button is added only where the device has a camera and supports taking
            // photos.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                var cameraButton = new Xamarin.Forms.Button { Text = "Scatta foto", TextColor = Configs.MainColors[0], BackgroundColor = Color.Transparent };
                cameraButton.Clicked += async (sender, e) =>
                {
                    // A null photo, as when the camera is cancelled, keeps the earlier file.
                    var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { CompressionQuality = 80 });
                    if (photo != null)
                        SetFile(photo.GetStream(), Path.GetFileName(photo.Path));
                };
                layout.Children.Add(cameraButton);
            }

            var sendButton = new RoundButton { Text = "Carica", MainColor = Configs.MainColors[0] };
            sendButton.Clicked += (sender, e) => Upload();

            layout.Children.Add(fileLabel);
            layout.Children.Add(sendButton);
            InnerContent = new ScrollView { Content = layout };
        }

        void SetFile(Stream stream, string name)
        {
            // The whole stream is held in memory; the size limit is checked only later, in Upload.
            fileBytes = stream.GetAllBytes();
            fileName = name;
            fileLabel.Text = name;
        }

        async void Upload()
        {
            if (string.IsNullOrWhiteSpace(nomeEntry.Text))
            {
                await Prometheus.DisplayError("Per poter inviare l'allegato inserire un nome.", null);
                return;
            }
            if (fileBytes == null || fileBytes.Length == 0)
            {
                await Prometheus.DisplayError("Si è verificato un errore con il file selezionato", null);
                return;
            }
            // The limit is 20 * 1000000 = 20,000,000 bytes, so a 20,000,001-byte file is refused,
            // and so is a 20 MiB (20,971,520-byte) one.
            if (fileBytes.Length > 20 * 1000000)
            {
                await Prometheus.DisplayError("Il file selezionato è troppo grande. Selezionane uno più piccolo per continuare.", null);
                return;
            }

            IsLoading = true;
            try
            {
                var content = new MultipartFormDataContent();
                // The bytes go under the form field "media", with the picked file name as the
                // part's file name.
                content.Add(new ByteArrayContent(fileBytes), "media", fileName);
                content.Add(new StringContent(nomeEntry.Text), "testo");

                var parameters = Configs.AddStaticHttpQueryParams(new Dictionary<string, string>
                {
                    { "action", "send_media" },
                    { "indice_sede", "0" },
                    { "id_progetto", IdProgetto },
                    { "nome_allegato", nomeEntry.Text },
                    { "pubblica_allegato", "true" }
                }, false);
                // FormUrlEncodedContent is used only to produce the encoded query text, such as
                // "action=send_media&indice_sede=0&…"; a space in the name becomes "+".
                var query = await new FormUrlEncodedContent(parameters).ReadAsStringAsync();

                // The response body is parsed as JSON whatever the HTTP status code is.
                var response = await new HttpClient().PostAsync(Configs.BaseUrl + "/api_chat_progetto.php?" + query, content);
                var sendResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SendResponse>(await response.Content.ReadAsStringAsync());
                IsLoading = false;

                // Any Success value other than 1 shows the server's Error and keeps the page open,
                // with the file still loaded, so the user can retry.
                if (sendResponse.Success != 1)
                {
                    await Prometheus.DisplayError(sendResponse.Error, null);
                    return;
                }
                await Prometheus.DisplayAlert(Valsaria.Resources.Strings.Get("Great"), "Allegato caricato", Valsaria.Resources.Strings.Get("Close"), AlertKind.Success);
                if (isModal)
                {
                    // The controller is reset before the modal closes, and listeners are told only
                    // once the close has completed.
                    ControllerPage.ResetCustomControllerPage();
                    await ControllerPage.CloseModalPage();
                    OnModalClosed?.Invoke(this, EventArgs.Empty);
                }
                else
                    ControllerPage.PopBack(true);
            }
            catch (Exception ex)
            {
                // A failed request or an unreadable response ends here; the loading state, which
                // the normal path clears before its checks, is cleared here too.
                IsLoading = false;
                await Prometheus.DisplayUnknownError(ex);
            }
        }
    }
}
