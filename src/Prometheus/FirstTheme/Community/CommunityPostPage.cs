/*
 * Shows the community board and a hidden form for writing a new post. Photos come either from the
 * camera through CrossMedia or from a multi-picker service that answers through
 * OnMediaPickedCompleted. Both routes end in AddPhoto, which keeps the bytes in photos and a
 * thumbnail in photosStack. SendPost uploads the text and photos as multipart form data; on
 * success it clears the form and reloads the posts through Refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prometheus.Utils;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Valsaria.Utils;
using Strings = Prometheus.Resources.Strings;
using Image = Prometheus.Core.Entities.Image;
using UserEntity = Prometheus.Core.Entities.User;

namespace Prometheus.FirstTheme.Community
{
    /// <summary>
    /// The community board: the members' posts and the form to write a new one (text and up to
    /// Configs.MaxCommunityPhotoNumber photos).
    /// </summary>
    public class CommunityPostPage : LoadingPage, IRefreshablePage, IMultiMediaPickerServiceDelegate
    {
        /// <summary>
        /// The relative endpoint is shared by the HttpHelper GET in Refresh and the direct POST in
        /// SendPost.
        /// </summary>
        const string Api = "api_community.php";
        readonly StackLayout postsStack = new StackLayout { Spacing = 15 };
        readonly StackLayout formStack = new StackLayout { IsVisible = false };
        readonly StackLayout photosStack = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly Editor testoEditor = new Editor { HeightRequest = 100, StyleId = "testoEditor" };
        /// <summary>
        /// Holds the pending attachments as file name and bytes, in picking order. Its Count is
        /// checked against the photo limit, and each entry becomes a media[] part of the upload.
        /// </summary>
        readonly List<KeyValuePair<string, byte[]>> photos = new List<KeyValuePair<string, byte[]>>();
        readonly IMultiMediaPickerService multiMediaPickerService;

        public CommunityPostPage()
        {
            Title = Strings.Get("bacheca");
            // The picker service may be missing, so both the lookup and the delegate registration
            // are null-conditional and the page still builds without it.
            multiMediaPickerService = DependencyService.Get<IMultiMediaPickerInstanceService>()?.GetMultiMediaPickerService();
            multiMediaPickerService?.SetMultiMediaPickerServiceDelegate(this);

            var newButton = new RoundButton { Text = Strings.Get("bacheca_nuovo"), MainColor = Configs.MainColors[0] };
            newButton.Clicked += (sender, e) => formStack.IsVisible = !formStack.IsVisible;
            var photoButton = new Button { Text = Strings.Get("bacheca_foto"), IsVisible = Configs.MaxCommunityPhotoNumber > 0 };
            photoButton.Clicked += (sender, e) => ChoosePic();
            var saveButton = new RoundButton { Text = Strings.Get("bacheca_salva"), MainColor = Configs.MainColors[0] };
            saveButton.Clicked += (sender, e) => SendPost();
            formStack.Children.Add(testoEditor);
            formStack.Children.Add(photoButton);
            formStack.Children.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = photosStack });
            formStack.Children.Add(saveButton);

            InnerContent = new ScrollView
            {
                Content = new StackLayout { Padding = 15, Spacing = 15, Children = { newButton, formStack, postsStack } }
            };
            Refresh();
        }

        /// <summary>
        /// Reloads the board, and also runs after a successful post. Each result clears postsStack
        /// before adding cards, so a reload replaces the posts instead of appending to them.
        /// </summary>
        public void Refresh()
        {
            IsLoading = true;
            var httpHelper = new HttpHelper();
            httpHelper.Get<CommunityPostsHttpResponse>(Api, new Dictionary<string, string> { { "action", "get_posts" } });
            httpHelper.OnResult += (sender, e) =>
            {
                IsLoading = false;
                var response = ((HttpHelperEventArgs<CommunityPostsHttpResponse>)e).response;
                if (response.Success != 1)
                {
                    global::Prometheus.Prometheus.DisplayError(response.Error);
                    return;
                }
                postsStack.Children.Clear();
                // A missing posts list is treated as empty, which leaves the board blank instead
                // of failing.
                foreach (var post in response.posts ?? new List<CommunityPost>())
                    postsStack.Children.Add(PostView(post));
                // The server marks the board as read: the badge counts are reloaded.
                global::Prometheus.Core.Utils.NotificationManager.UpdateBadge(false, 0);
            };
            httpHelper.OnError += (sender, e) =>
            {
                IsLoading = false;
                global::Prometheus.Prometheus.DisplayUnknownError(e);
            };
        }

        /// <summary>
        /// Builds one post card: avatar, community name and date, then the text and each image. A
        /// null utente leaves the avatar and name empty, and a null immagini adds no images.
        /// </summary>
        static View PostView(CommunityPost post)
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new CircleImage { Source = post.utente?.DynamicProfilePicture.Preview, HeightRequest = 45, WidthRequest = 45 },
                    new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children =
                    {
                        new global::Prometheus.UI.Widgets.PLabelBold { Text = post.utente?.nome_community },
                        new Label { Text = post.data, FontSize = 12 }
                    } }
                }
            };
            var stack = new StackLayout { Children = { header, new Label { Text = post.testo } } };
            foreach (var image in post.immagini ?? new List<Image>())
                stack.Children.Add(new Xamarin.Forms.Image { Source = image.Preview, Aspect = Aspect.AspectFill, HeightRequest = 200 });
            return new Frame { Padding = 10, CornerRadius = 10, HasShadow = false, Content = stack };
        }

        async void ChoosePic()
        {
            // The limit is checked here before offering a source. AddPhoto checks it again because
            // one picker call can return several files.
            if (photos.Count >= Configs.MaxCommunityPhotoNumber)
                return;
            // Only the sources the device supports are offered. The chosen string is later
            // compared with these same texts to tell which source was picked.
            var actions = new List<string>();
            if (CrossMedia.Current.IsPickPhotoSupported)
                actions.Add(Strings.Get("PhotoFromCameraRoll"));
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                actions.Add(Strings.Get("PhotoFromCamera"));
            if (actions.Count == 0)
            {
                global::Prometheus.Prometheus.DisplayError(Strings.Get("MediaPickError"));
                return;
            }
            var action = await DisplayActionSheet(Strings.Get("MediaActionSheetTitle"), Valsaria.Resources.Strings.Get("Close"), null, actions.ToArray());
            try
            {
                if (action == Strings.Get("PhotoFromCameraRoll"))
                {
                    // Gallery picking is asynchronous through the delegate: the chosen files
                    // arrive later in OnMediaPickedCompleted, not here.
                    if (await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>() == PermissionStatus.Granted)
                        await multiMediaPickerService.PickPhotosAsync();
                }
                else if (action == Strings.Get("PhotoFromCamera"))
                {
                    // The file name uses the current UTC ticks, so each shot gets a distinct name
                    // inside the Community directory.
                    var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "Community",
                        Name = $"{DateTime.UtcNow.Ticks}.jpg",
                        CompressionQuality = 92,
                        PhotoSize = PhotoSize.Medium,
                    }, default(CancellationToken));
                    if (mediaFile != null)
                        AddPhoto(mediaFile.GetStream(), mediaFile.Path);
                }
            }
            catch (Exception ex)
            {
                await global::Prometheus.Prometheus.DisplayUnknownError(ex);
            }
        }

        /// <summary>
        /// Takes over the stream and disposes it after copying it whole into memory. Files over
        /// 20,000,000 bytes show an error, empty files are dropped silently, and once photos holds
        /// MaxCommunityPhotoNumber entries further files are ignored. For example, with a limit of
        /// 3 and two photos already kept, a picker returning three files keeps only the first.
        /// </summary>
        void AddPhoto(Stream stream, string path)
        {
            byte[] bytesFile;
            using (stream)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                bytesFile = ms.ToArray();
            }
            if (bytesFile.Length > 20000000)
            {
                global::Prometheus.Prometheus.DisplayError(Strings.Get("bacheca_error"));
                return;
            }
            if (bytesFile.Length == 0 || photos.Count >= Configs.MaxCommunityPhotoNumber)
                return;
            // Only the last '/'-separated segment of the path is kept as the upload file name, so
            // a path ending in Community/123.jpg sends 123.jpg.
            photos.Add(new KeyValuePair<string, byte[]>(path.Split('/').Last(), bytesFile));
            // The image source opens a new MemoryStream over the same byte array each time it is
            // read, so one array serves both the preview and the upload.
            photosStack.Children.Add(new Xamarin.Forms.Image { Source = ImageSource.FromStream(() => new MemoryStream(bytesFile)), HeightRequest = 80, WidthRequest = 80, Aspect = Aspect.AspectFill });
        }

        public void OnMediaPicked(PickerMediaFile pickerMediaFile)
        {
        }

        public void OnMediaPickedCompleted(IList<PickerMediaFile> pickerMediaFiles)
        {
            // The callback may arrive off the UI thread. AddPhoto changes the photos list and the
            // children of photosStack, so the work is moved to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var media in pickerMediaFiles)
                    AddPhoto(new FileStream(media.Path, FileMode.Open, FileAccess.Read), media.Path);
            });
        }

        /// <summary>
        /// Nothing is sent when the text is blank and no photo is attached; text alone or photos
        /// alone are enough.
        /// </summary>
        async void SendPost()
        {
            if (string.IsNullOrWhiteSpace(testoEditor.Text) && photos.Count == 0)
                return;
            IsLoading = true;
            try
            {
                var content = new MultipartFormDataContent();
                content.Add(new StringContent(testoEditor.Text ?? ""), "testo");
                foreach (var photo in photos)
                    content.Add(new ByteArrayContent(photo.Value), "media[]", photo.Key);
                // The action and Configs' static query parameters travel URL-encoded in the query
                // string, while the text and photos go in the multipart body.
                var queryParams = Configs.AddStaticHttpQueryParams(new Dictionary<string, string> { { "action", "new_post" } });
                var queryString = await new FormUrlEncodedContent(queryParams).ReadAsStringAsync();
                var response = await new HttpClient().PostAsync(Configs.BaseUrl + "/" + Api + "?" + queryString, content);
                var _response = JsonConvert.DeserializeObject<HttpResponse>(await response.Content.ReadAsStringAsync());
                // On success the form is emptied and hidden, and Refresh takes over the loading
                // indicator, turning it off when the list arrives. That is why IsLoading is not
                // cleared in this branch.
                if (_response.Success == 1)
                {
                    testoEditor.Text = "";
                    photos.Clear();
                    photosStack.Children.Clear();
                    formStack.IsVisible = false;
                    Refresh();
                }
                else
                {
                    IsLoading = false;
                    global::Prometheus.Prometheus.DisplayError(_response.Error);
                }
            }
            catch (Exception ex)
            {
                // Network, HTTP and parsing failures end here, and the form keeps its text and
                // photos so it can be sent again.
                IsLoading = false;
                await global::Prometheus.Prometheus.DisplayUnknownError(ex);
            }
        }
    }

    /// <summary>
    /// The shape of one post in the get_posts response; its properties are filled by name from the
    /// server JSON.
    /// </summary>
    public class CommunityPost
    {
        public string id { get; set; }
        public UserEntity utente { get; set; }
        public string data { get; set; }
        public string testo { get; set; }
        public List<Image> immagini { get; set; }
    }

    public class CommunityPostsHttpResponse : HttpResponse
    {
        public List<CommunityPost> posts { get; set; }
    }
}
