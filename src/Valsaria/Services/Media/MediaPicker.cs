/*
 * Event argument types for media picking. A success carries a MediaFile and an int PickerHashCode,
 * and a failure carries the exception; both are fixed at construction.
 */
using System;

using Valsaria.Services.Media.Core;

namespace Valsaria.Services.Media
{
    public class MediaPickerArgs : EventArgs
    {
        public MediaPickerArgs(MediaFile mf, int pickerHashCode)
        {
            MediaFile = mf;
            PickerHashCode = pickerHashCode;
        }

        public MediaFile MediaFile { get; private set; }

        public int PickerHashCode { get; private set; }
    }

    public class MediaPickerErrorArgs : EventArgs
    {
        public MediaPickerErrorArgs(Exception ex)
        {
            Error = ex;
        }

        public Exception Error { get; private set; }
    }
}
