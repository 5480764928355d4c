/*
 * Signature pad form field that hands its drawing to the form as a file named signature.jpg. The
 * renderer supplies the image bytes. IsValueValid captures them, and each file getter returns the
 * captured image and then clears it. A getter reads the renderer itself only if no capture has
 * happened yet.
 */
using System.Collections.Generic;

using Lorvara.Core.Models.Interfaces;

using Valsaria.Utils;
using Valsaria.UI.Forms;
using Valsaria.UI.Widgets.Core;
using Valsaria.Resources;

using Xamarin.Forms;

namespace Prometheus.FirstTheme.User.Core
{
    public class PDrowPad : View, ITaggedField, ILorvaraValidableView, ITaggedFileField
    {
        /// <summary>
        /// It must be assigned before any image is requested, because every capture goes through
        /// it.
        /// </summary>
        public IDrowPad renderer { get; set; }
        public bool IsRequired { get; set; }
        public string Title { get; set; } = Strings.Get("SignHere");
        public string Tag { get; set; }
        public string CancelText = Strings.Get("Delete");
        public FieldType Type => FieldType.File;
        public string Value { get; set; }

        public event System.EventHandler<OnValueChangedEventArgs> OnValueChanged;

        public byte[] GetImageByteArray()
        {
            return renderer.GetImageByteArray();
        }

        bool ITaggedField.IsEnabled
        {
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; }
        }

        Color ITaggedField.BackgroundColor
        {
            get { return base.BackgroundColor; }
            set { base.BackgroundColor = value; }
        }

        /// <summary>
        /// queuedFile holds the pending image. _setted records that a capture has happened, so
        /// after the first capture the getters no longer read the renderer, and they return null
        /// once the queue is cleared.
        /// </summary>
        byte[] queuedFile { get; set; } = null;
        bool _setted { get; set; } = false;
        public KeyValuePair<string, FileByteStream> getFirstFile()
        {
            if (queuedFile == null && !_setted)
            {
                _setted = true;
                queuedFile = this.GetImageByteArray();
            }
            var temp = queuedFile != null ? new Valsaria.Utils.FileByteStream
            {
                FileName = "signature.jpg",
                ByteStream = queuedFile
            } : null;
            // The image is keyed as "media"; the value is null when no image is queued.
            var returnable = new KeyValuePair<string, FileByteStream>("media", temp);
            queuedFile = null;
            return returnable;
        }
        public FileByteStream getIndexFile(int lastIndex)
        {
            if (queuedFile == null && !_setted)
            {
                _setted = true;
                queuedFile = this.GetImageByteArray();
            }
            var temp = queuedFile != null ? new Valsaria.Utils.FileByteStream
            {
                FileName = "signature.jpg",
                ByteStream = queuedFile
            } : null;
            queuedFile = null;
            return temp;
        }
        public bool IsValueValid()
        {
            // Validation captures again each time, refreshing the queued image. A null array means
            // no signature and makes the field invalid.
            queuedFile = this.GetImageByteArray();
            _setted = true;
            return queuedFile != null;
        }

        public string GetDeletedFields()
        {
            return null;
        }
    }
}
