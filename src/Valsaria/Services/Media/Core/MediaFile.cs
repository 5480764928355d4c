using System;
using System.IO;
using ExifLib;

namespace Valsaria.Services.Media.Core
{
    /// <summary>
    /// Media file.
    /// </summary>
    public sealed class MediaFile : IDisposable
    {
        /// <summary>
        /// Optional callback that runs once on dispose; it gets true from Dispose() and false from
        /// the finalizer.
        /// </summary>
        private readonly Action<bool> _dispose;
        private readonly string _path;
        private readonly Func<Stream> _streamGetter;
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Valsaria.Services.Media.Core.MediaFile"/> class.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="streamGetter">Stream getter.</param>
        /// <param name="dispose">Dispose.</param>
        public MediaFile(string path, Func<Stream> streamGetter, Action<bool> dispose = null)
        {
            _dispose = dispose;
            _streamGetter = streamGetter;
            _path = path;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MediaFile"/> class.
        /// </summary>
        ~MediaFile()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets the path to the file that has been taken.
        /// </summary>
        /// <value>The file path.</value>
        /// <exception cref="ObjectDisposedException">MediaFile</exception>
        public string Path
        {
            get
            {
                if (_isDisposed)
                {
                    // Path, Source and Exif all throw once the file is disposed.
                    throw new ObjectDisposedException(null);
                }
                return _path;
            }
        }

        /// <summary>
        /// Gets the stream of the file that has been taken.
        /// </summary>
        /// <value>The source.</value>
        /// <exception cref="ObjectDisposedException">MediaFile</exception>
        public Stream Source
        {
            get
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(null);
                }
                // The getter runs on every read, so each access may hand back a different stream.
                return _streamGetter();
            }
        }

        /// <summary>
        /// Returns the jpeg exif information
        /// </summary>
        public JpegInfo Exif
        {
            get
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(null);
                }
                // Reading Source again calls the getter a second time. The rewind reaches the
                // stream just read only when the getter returns the same instance, and it needs a
                // seekable stream.
                var info = ExifReader.ReadJpeg(Source);
                Source.Seek(0, SeekOrigin.Begin);
                return info;
            }
        }

        /// <summary>
        /// Dispose the specified object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The callback has already run here, so finalization is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before the callback, so a second Dispose or the finalizer returns
            // early and the callback never runs twice.
            _isDisposed = true;

            if (_dispose != null)
            {
                _dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Media file not found exception.
    /// </summary>
    public class MediaFileNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Valsaria.Services.Media.Core.MediaFileNotFoundException"/> class.
        /// </summary>
        /// <param name="path">Path.</param>
        public MediaFileNotFoundException(string path)
                : base($"Unable to locate media file at {path}")
        {
            // The path is kept alongside the message so handlers can read it without parsing the
            // text.
            this.Path = path;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaFileNotFoundException"/> class.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="innerException">Inner exception.</param>
        public MediaFileNotFoundException(string path, Exception innerException)
                : base($"Unable to locate media file at {path}", innerException)
        {
            this.Path = path;
        }

        /// <summary>
        /// Path to the file that could not be located.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; private set; }
    }
}
