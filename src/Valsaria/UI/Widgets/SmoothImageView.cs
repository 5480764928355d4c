/*
 * Shows an image from a URL, a local file or a placeholder, keeping downloaded bytes on disk
 * through IPictureManager. Assigning Source picks the path: web addresses go to
 * LoadImageWithLoader, anything else to LoadLocalFile. The load methods first show any copy
 * already on disk. LoadImage then revalidates on a background task by comparing the server's ETag
 * with one stored in UserPreferences, downloading and saving when they differ. SetImage switches
 * Content on the main thread and raises ImageLoaded. Two preference-backed maps, URL to file name
 * and URL to ETag, are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class SmoothImageView : ContentView
    {
        Image _imgView { get; set; }
        /// <summary>
        /// Created in the constructor so AddTapAction can hook it before any zoomed content is
        /// shown.
        /// </summary>
        TransparentWebView _webView { get; set; }
        static object locker = new object();

        /// <summary>
        /// Resolved once, when the type is first used, so an IPictureManager must be registered
        /// with DependencyService before then; every disk read, write and delete goes through it.
        /// </summary>
        private static IPictureManager manager { get; set; } = DependencyService.Get<IPictureManager>();
        private ActivityIndicator _loader { get; set; }

        /// <summary>
        /// Created only on Android, where it wraps the 70 by 70 spinner to center it; it stays null
        /// on other platforms and is shown only on Android.
        /// </summary>
        private StackLayout _androidLoader { get; set; }

        /// <summary>
        /// Once filled from disk this buffer is kept for later loads of the same URL and cleared
        /// when a load asks for a different URL.
        /// </summary>
        byte[] _imageByteArray { get; set; }

        /// <summary>
        /// Starts with the spinner as Content until a load replaces it.
        /// </summary>
        public SmoothImageView()
        {
            _imgView = new Image();
            _webView = new TransparentWebView();

            _loader = new ActivityIndicator();
            _loader.Color = Color.Gray;
            _loader.IsRunning = true;

            if (Device.OS == TargetPlatform.Android)
            {
                _androidLoader = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                _loader.HeightRequest = 70;
                _loader.WidthRequest = 70;
                _loader.HorizontalOptions = LayoutOptions.CenterAndExpand;
                _loader.VerticalOptions = LayoutOptions.CenterAndExpand;

                _androidLoader.Children.Add(_loader);

                this.Content = _androidLoader;
            }
            else
            {
                this.Content = _loader;
            }



            // Copies to this view whatever Behaviors the new Image already holds.
            foreach (var b in _imgView.Behaviors)
            {
                this.Behaviors.Add(b);
            }
        }
         /// <summary>
         /// URL of the last load request; when a different URL arrives the byte buffer is dropped
         /// so the previous image's bytes are not reused.
         /// </summary>
         string _source { get; set; }
        /// <summary>
        /// Setting it runs SourceProperty's change callback, which chooses the load path.
        /// </summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Colorize indicator
        /// </summary>
        public Xamarin.Forms.Color LoaderColor
        {
            set { _loader.Color = value; }
            get => _loader.Color;
        }

        /// <summary>
        /// Image aspect
        /// </summary>
        public Aspect Aspect
        {
            get => _imgView.Aspect;
            set { _imgView.Aspect = value; }
        }

        /// <summary>
        /// The string becomes an ImageSource through its implicit conversion; neither the disk
        /// cache nor the ETag check is involved.
        /// </summary>
        public void LoadLocalFile(string imageSource)
        {
            Content = _imgView;

            _imgView.Source = imageSource;
        }

        /// <summary>
        /// Shows the disk copy if one exists, otherwise the placeholder, and then always
        /// revalidates through LoadImage.
        /// </summary>
        public void LoadImageWithPlaceHolder(string imageUrl, string placeholderFileName, string errorImageFileName = null)
        {
            try
            {
                if (_source != imageUrl)
                {
                    _imageByteArray = null;
                    _source = imageUrl;
                }
                // For an unseen URL this creates and saves a new file name mapping before anything
                // is written to disk.
                var filename = GetFilenameFromUrl(imageUrl);

                if(_imageByteArray == null)
                {
                    // A null result is treated as no copy on disk.
                    _imageByteArray = manager.GetPictureFromDisk(filename);
                }

                var imgFile = _imageByteArray;
                if (imgFile != null) //exists
                {
                    SetImage(imgFile, errorImageFileName);
                }
                else //placeholder
                {
                    Content = _imgView;
                    _imgView.Source = placeholderFileName;
                }

                // Runs even after the disk copy was shown, so a changed image replaces it when the
                // download completes.
                LoadImage(imageUrl, errorImageFileName);
            }
            catch
            {
                // Unlike LoadImageWithLoader, this path sets the error image without switching
                // Content or raising ImageLoaded.
                if (!string.IsNullOrWhiteSpace(errorImageFileName))
                {
                    _imgView.Source = errorImageFileName;
                }
            }
        }

        /// <summary>
        /// Same flow as LoadImageWithPlaceHolder, but with no disk copy it shows the spinner,
        /// inside its Android wrapper where one exists.
        /// </summary>
        public void LoadImageWithLoader(string imageUrl, string errorImageFileName = null)
        {
            try
            {
                if (_source != imageUrl)
                {
                    _imageByteArray = null;
                    _source = imageUrl;
                }
                var filename = GetFilenameFromUrl(imageUrl);

                if(_imageByteArray == null)
                {
                    _imageByteArray = manager.GetPictureFromDisk(filename);
                }

                var imgFile = _imageByteArray;
                if (imgFile != null) //exists
                {
                    SetImage(imgFile, errorImageFileName);
                }
                else
                {
                    if(Device.OS == TargetPlatform.Android)
                    {
                        Content = _androidLoader;
                    }
                    else
                    {
                        Content = _loader;
                    }
                    _loader.IsRunning = true;
                }

                LoadImage(imageUrl, errorImageFileName);
            }
            catch (Exception)
            {
                // Without an error image file name, the previous Content stays and ImageLoaded is
                // not raised.
                if (!string.IsNullOrWhiteSpace(errorImageFileName))
                {
                    _imgView.Source = errorImageFileName;
                    Content = _imgView;
                    if (ImageLoaded != null)
                    {
                        ImageLoaded(this, new EventArgs());
                    }
                }
            }
        }

        private void LoadImage(string imageUrl, string errorImageFileName = null)
        {
            // Runs on the thread pool, so views are touched only through main-thread dispatches.
            // If the task faults, for example on a failed request, the continuation calls SetImage
            // with the buffer, which shows the disk copy or, when the buffer is null or empty, the
            // error image.
            Task.Run(async () =>
            {
                byte[] imageByte = null;

                // Blocks this worker thread, because CheckIfCached waits on its HTTP request
                // before returning.
                var isCached = await CheckIfCached(imageUrl);
                // When cached, the bytes are only read into the buffer; the calling load method
                // already displayed them, so no SetImage follows.
                if (isCached)
                {
                    var filename = GetFilenameFromUrl(imageUrl);

                    if(_imageByteArray == null)
                    {
                        _imageByteArray = manager.GetPictureFromDisk(filename);
                    }

                    imageByte = _imageByteArray;
                }
                else
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        imageByte = await client.GetByteArrayAsync(imageUrl);
                        var fname = GetFilenameFromUrl(imageUrl);
                        // The download is written under the URL's mapped file name, and
                        // _imageByteArray is left as it was.
                        manager.SavePictureToDisk(fname, imageByte);
                        await Task.Delay(100);
                    }
                }

                // Only a fresh download reaches SetImage here; an empty download with an error
                // file name shows that file instead.
                if (imageByte != null && imageByte.Length > 0 && !isCached)
                {
                    SetImage(imageByte, errorImageFileName);
                }
                else if (!isCached && !string.IsNullOrWhiteSpace(errorImageFileName))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _imgView.Source = errorImageFileName;
                        Content = _imgView;
                        if (ImageLoaded != null)
                        {
                            ImageLoaded(this, new EventArgs());
                        }
                    });
                }

            }).ContinueWith(t => SetImage(_imageByteArray, errorImageFileName), TaskContinuationOptions.OnlyOnFaulted);
        }

        public EventHandler ImageLoaded { get; set; }

        /// <summary>
        /// Each path switches Content on the main thread and raises ImageLoaded there; null or
        /// empty bytes show the error file, which may itself be null.
        /// </summary>
        private void SetImage(byte[] byteArray, string errorImageFileName)
        {
            if ( byteArray == null || byteArray.Length == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _imgView.Source = errorImageFileName;
                    Content = _imgView;
                    if (ImageLoaded != null)
                    {
                        ImageLoaded(this, new EventArgs());
                    }
                }
                );

                return;
            }

            // Read at display time, so ZoomEnabled must be set before the bytes arrive for the
            // zoomable web view to be used.
            if (ZoomEnabled)

            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_webView == null)
                    {
                        _webView = new TransparentWebView();
                    }

                    var htmlImage = GetHtmlSource(byteArray);

                    Content = _webView;
                    _webView.Source = htmlImage;
                    // Forwards the web view's ScrollDismiss to this view's ScrollDismiss delegate
                    // with fresh EventArgs.
                    _webView.ScrollDismiss += (sender, e) =>
                    {
                        if (ScrollDismiss != null)
                        {
                            ScrollDismiss(sender, new EventArgs());
                        }
                    };

                    if (ImageLoaded != null)
                    {
                        ImageLoaded(this, new EventArgs());
                    }
                });

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_imgView == null)
                    {
                        _imgView = new Image();
                    }

                    // The factory builds a new MemoryStream over the same array on each call, so
                    // the source can be read more than once.
                    var img = ImageSource.FromStream(() => new System.IO.MemoryStream(byteArray));
                    _imgView.Source = img;
                    Content = _imgView;
                    if (ImageLoaded != null)
                    {
                        ImageLoaded(this, new EventArgs());
                    }
                });
            }

        }

        /// <summary>
        /// Embeds the bytes as a base64 data URL in a full-size div sized to contain the image; the
        /// viewport allows pinch zoom up to 3x. A tap on the div navigates to an https URL, which
        /// AddTapAction's Navigating handler intercepts.
        /// </summary>
        private HtmlWebViewSource GetHtmlSource(byte[] byteArray)
        {
            var imgBase64 = System.Convert.ToBase64String(byteArray);

            // html -> css for fullscreen image
            var html = "<html><head> <meta name=\"viewport\" content=\"width=device-width, initial-scale=1, maximum-scale=3.0, user-scalable=1\" /> <style> html,body,div { margin: 0; padding: 0; width: 100%; height: 100%; } div { background-image: url('data:image/jpeg;base64," + imgBase64 + "'); background-repeat: no-repeat; background-attachment: fixed; background-position: center; background-size: contain; } </style> </head> <body> <div id=\"div\"> </div> <script type=\"text/javascript\"> document.getElementById(\"div\").onclick = function(event) { window.location.href = \"https://www.google.com/\"; };</script> </body></html>";

            var htmlSource = new HtmlWebViewSource
            {
                Html = html
            };

            return htmlSource;
        }

        /// <summary>
        /// Attaches the action to the image, the web view and the spinner, so it fires whichever is
        /// showing; each call adds another recognizer and handler.
        /// </summary>
        public void AddTapAction(System.Action action)
        {
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (sender, e) =>
            {
                if (action != null)
                {
                    action();
                }
            };

            if (_imgView != null)
            {
                _imgView.GestureRecognizers.Add(gestureRecognizer);
            }
            if(_webView != null)
            {
                _webView.Navigating += (sender, e) => 
                {
                    if (action != null)
                    {
                        if(e.Url.StartsWith("http") || e.Url.StartsWith("www."))
                        {
                            action();
                            e.Cancel = true;
                        }
                    }
                };
            }
            if (_loader != null)
            {
                _loader.GestureRecognizers.Add(gestureRecognizer);
            }
        }

        /// <summary>
        /// Sends a GET that completes once the headers arrive, opens the content stream on another
        /// task, and turns the response ETag into a cached or not-cached answer, false when there
        /// is no ETag. It blocks until both tasks finish and returns an already completed task. A
        /// failed request makes task.Wait throw, which reaches LoadImage's fault fallback.
        /// </summary>
        public Task<bool> CheckIfCached(string imageUrl)
        {

            var client = new HttpClient();
            Task contentDownloadTask = null;
            var request = new HttpRequestMessage(HttpMethod.Get, imageUrl);
            var tcs = new TaskCompletionSource<bool>();
            var task = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                .ContinueWith((t) =>
                {
                    contentDownloadTask = Task.Run(() =>
                    {
                        var contentStream = t.Result.Content.ReadAsStreamAsync().Result;
                    });
                    var headers = t.Result.Headers;
                    if (headers != null && headers.ETag != null)
                    {
                        tcs.TrySetResult(CheckIfCached(imageUrl, headers.ETag.ToString()));
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                    client.CancelPendingRequests();
                });
            task.Wait();
            contentDownloadTask.Wait();
            return tcs.Task;

        }

        /// <summary>
        /// True only when the URL already has a stored ETag equal to this one and bytes exist in
        /// the buffer or on disk; otherwise the new ETag is stored and false triggers a download.
        /// Example: the first load stores tag A and downloads; a later load that sees A with the
        /// file present counts as cached; if the server then sends B, the store is updated and the
        /// image is downloaded again.
        /// </summary>
        private bool CheckIfCached(string imageUrl, string ETag)
        {
            // A fresh copy from preferences; edits persist only through the ETagCache assignment.
            var localCache = ETagCache;
            if (string.IsNullOrWhiteSpace(ETag))
            {
                return false;
            }
            var fileName = GetFilenameFromUrl(imageUrl);
            if(_imageByteArray == null)
            {
                _imageByteArray = manager.GetPictureFromDisk(fileName);
            }
            var file = _imageByteArray;

            if (localCache.ContainsKey(imageUrl) && file != null)
            {
                if (localCache[imageUrl] == ETag)
                {
                    return true;
                }
                else
                {
                    localCache[imageUrl] = ETag;
                    ETagCache = localCache;
                    return false;
                }
            }
            else
            {
                localCache[imageUrl] = ETag;
                ETagCache = localCache;
                return false;
            }
        }

        static object filenameslocker { get; set; } = new object();
        /// <summary>
        /// Persisted map from URL to generated disk file name; each get deserializes a new
        /// dictionary and each set saves the whole map, so changes must be assigned back.
        /// </summary>
        static Dictionary<string, string> filenamesDictionary
        {
            get
            {
                lock (filenameslocker)
                {
                    return UserPreferences.JsonGet<Dictionary<string, string>>("_filenames_dictionary_384780989", new Dictionary<string, string>());
                }
            }
            set
            {
                lock (filenameslocker)
                {
                    UserPreferences.JsonSave("_filenames_dictionary_384780989", value);
                }
            }
        }

        static object eglocker { get; set; } = new object();
        /// <summary>
        /// Persisted map from URL to the last ETag seen, read and saved the same way as
        /// filenamesDictionary.
        /// </summary>
        private static Dictionary<string, string> ETagCache
        {
            get
            {
                lock (eglocker)
                {
                    return UserPreferences.JsonGet("_cached_images_etag_553142951", new Dictionary<string, string>());
                }
            }
            set
            {
                lock (eglocker)
                {
                    UserPreferences.JsonSave("_cached_images_etag_553142951", value);
                }
            }
        }

        /// <summary>
        /// Deletes every mapped file and empties both maps; byte buffers already held by live
        /// instances are kept.
        /// </summary>
        public static void ClearImageCache()
        {
            var filenames = filenamesDictionary;
            foreach (var item in filenames.Values)
            {
                manager.DeletePictureFromDisk(item);
            }
            filenamesDictionary = new Dictionary<string, string>();
            ETagCache = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the stored file name for a URL, or builds one from the whole seconds since 1970,
        /// a new GUID and the URL's last '/' segment, then saves the mapping. A URL whose last
        /// segment is a.jpg yields a name ending in a.jpg; a query string stays in that segment, a
        /// trailing '/' adds nothing, and a URL without '/' is appended whole.
        /// </summary>
        public static string GetFilenameFromUrl(string Url)
        {
            var filenamesDictionary = SmoothImageView.filenamesDictionary;
            if (filenamesDictionary.ContainsKey(Url) && !string.IsNullOrWhiteSpace(filenamesDictionary[Url]))
            {
                return filenamesDictionary[Url];
            }
            else
            {
                var filename = ((int)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString() + Guid.NewGuid().ToString();
                var arr = Url.Split('/');
                if (arr.Length > 1)
                {
                    filename += arr[arr.Length - 1];
                }
                else
                {
                    filename += Url;
                }
                filenamesDictionary.Add(Url, filename);
                SmoothImageView.filenamesDictionary = filenamesDictionary;
                return filename;
            }
        }

        /// <summary>
        /// Read by SetImage to choose the web view display over the plain Image.
        /// </summary>
        public bool ZoomEnabled { get; set; }
        public EventHandler ScrollDismiss { set; get; }

        public static readonly BindableProperty SourceProperty =
                            BindableProperty.Create(
                                propertyName: "Source",
            returnType: typeof(string),
            declaringType: typeof(Image),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanging: OnSourcePropertyChanging,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                try
                {
                    var control = (SmoothImageView)bindable;
                    if (((string)newValue).StartsWith("http") || ((string)newValue).StartsWith("www."))
                    {
                        control.LoadImageWithLoader(((string)newValue).StartsWith("www.") ? "http://" + (string)newValue : (string)newValue);
                    }
                    else
                    {
                        control.LoadLocalFile((string)newValue);
                    }
                }
                catch (Exception)
                {

                }
            }
        );


        /// <summary>
        /// Forwards to the instance overload, whose body is empty, so nothing happens before the
        /// changed callback runs.
        /// </summary>
        private static void OnSourcePropertyChanging(BindableObject bindable, object oldvalue, object newvalue)
        {
            var s = (SmoothImageView)bindable;
            s.OnSourcePropertyChanging((string)oldvalue, (string)newvalue);
        }

        private async void OnSourcePropertyChanging(string oldvalue, string newvalue)
        {

        }
    }

}
