/*
 * Signature-pad view whose drawing is read through a platform renderer assigned to its renderer
 * property. It takes part in form validation and upload as a field of type File. Validation and
 * file retrieval share a one-slot queue: IsValueValid captures the image bytes and marks them as
 * captured. The next getFirstFile or getIndexFile call then hands those bytes out as signature.jpg
 * and empties the slot.
 */
using System;
using System.Collections.Generic;
using Valsaria.UI.Widgets.Core;
using Valsaria.UI.Forms;
using Valsaria.Resources;
using Valsaria.Utils;

namespace Valsaria.UI.Widgets
{
    public class DrowPad : Xamarin.Forms.View, ITaggedField, Lorvara.Core.Models.Interfaces.ILorvaraValidableView, ITaggedFileField
    {
        public string Title { get; set; } = Strings.Get("SignHere");

        public string CancelText = Strings.Get("Delete");
        public IDrowPad renderer { get; set; }

        public byte[] GetImageByteArray()
        {
            return renderer.GetImageByteArray();
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
        public bool IsRequired { get; set; }
        public string Tag { get; set; }
        public FieldType Type => FieldType.File;

        private byte[] queuedFile { get; set; }

        private bool _setted { get; set; }
        public KeyValuePair<string, FileByteStream> getFirstFile()
        {
            // Captures only when nothing is queued and no capture has happened yet. Once _setted
            // is true, a consumed queue stays empty, so a call made after IsValueValid and one
            // earlier retrieval returns the pair ("media", null).
            if (queuedFile==null && !_setted)
            {
                _setted = true;
				queuedFile = GetImageByteArray();
            }
			var aux = queuedFile is null ? null : new FileByteStream
            {
                FileName = "signature.jpg",
                ByteStream = queuedFile
            };
			var res = new KeyValuePair<string, FileByteStream>("media", aux);
            queuedFile = null;
			return res;
        }

        /// <summary>
        /// lastIndex is not used; this returns the same file as getFirstFile, without the key.
        /// </summary>
        public FileByteStream getIndexFile(int lastIndex)
        {
            if (queuedFile == null && !_setted)
            {
                _setted = true;
                queuedFile = GetImageByteArray();
            }
            var aux = queuedFile is null ? null : new FileByteStream
            {
                FileName = "signature.jpg",
                ByteStream = queuedFile
            };
            queuedFile = null;
            return aux;
        }

        public bool IsValueValid()
        {
            queuedFile = GetImageByteArray();
            _setted = true;
            return queuedFile != null;
		}

        public string Value { get; set; }

        bool ITaggedField.IsEnabled { get => base.IsEnabled; set => base.IsEnabled = value; }
		Xamarin.Forms.Color ITaggedField.BackgroundColor { get => base.BackgroundColor; set => base.BackgroundColor = value; }

		public string GetDeletedFields()
        {
            return null;
        }
    }
}
