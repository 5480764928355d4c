// Stand-in of package Xam.Plugin.Media (not served here) for the headless host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        readonly Func<Stream> _streamGetter;

        /// <summary>
        /// The external storage getter and the album path are dropped in this stub, so only the
        /// main stream is ever given.
        /// </summary>
        public MediaFile(string path, Func<Stream> streamGetter, Func<Stream> streamGetterForExternalStorage = null, string albumPath = null)
        {
            Path = path;
            _streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => _streamGetter();
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default);
        Task<MediaFile> PickVideoAsync(CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public enum MediaRequestKind { TakePhoto, TakeVideo, PickVideo }

    // A camera or gallery screen waiting for the user; the host answers with the path of a file, or null to cancel.
    public class MediaRequest
    {
        readonly TaskCompletionSource<MediaFile> _tcs = new TaskCompletionSource<MediaFile>();
        internal MediaRequest(MediaRequestKind kind, StoreCameraMediaOptions options) { Kind = kind; Options = options; }
        public MediaRequestKind Kind { get; }
        public StoreCameraMediaOptions Options { get; }
        internal Task<MediaFile> Task => _tcs.Task;

        public bool Complete(string path)
        {
            var file = path == null ? null : new MediaFile(path, () => File.OpenRead(path));
            if (!_tcs.TrySetResult(file)) return false;
            MediaImplementation.Headless.Remove(this);
            return true;
        }

        internal void Cancel() { if (_tcs.TrySetResult(null)) MediaImplementation.Headless.Remove(this); }
    }

    public class MediaImplementation : IMedia
    {
        internal static readonly MediaImplementation Headless = new MediaImplementation();
        readonly List<MediaRequest> _pending = new List<MediaRequest>();

        public IReadOnlyList<MediaRequest> Pending { get { lock (_pending) return _pending.ToArray(); } }

        /// <summary>
        /// All five capability checks are always true in this stub, unlike the plugin, which asks
        /// the device.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        internal void Remove(MediaRequest r) { lock (_pending) _pending.Remove(r); }

        /// <summary>
        /// Shows no camera or gallery: it queues a request in Pending, and the task finishes only
        /// when the host calls Complete, or with null once the token is cancelled.
        /// </summary>
        Task<MediaFile> Open(MediaRequestKind kind, StoreCameraMediaOptions options, CancellationToken token)
        {
            var request = new MediaRequest(kind, options);
            lock (_pending) _pending.Add(request);
            if (token.CanBeCanceled) token.Register(request.Cancel);
            return request.Task;
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) => Open(MediaRequestKind.TakePhoto, options, token);
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default) => Open(MediaRequestKind.TakeVideo, options, token);
        public Task<MediaFile> PickVideoAsync(CancellationToken token = default) => Open(MediaRequestKind.PickVideo, null, token);
    }

    public static class CrossMedia
    {
        public static IMedia Current => MediaImplementation.Headless;
    }
}
