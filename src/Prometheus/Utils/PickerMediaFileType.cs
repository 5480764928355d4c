using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using Acr.UserDialogs;
using Android.OS;
using Prometheus.Utils.Loggers;

namespace Prometheus.Utils
{
    public enum PickerMediaFileType
    {
        /// <summary>
        /// Image is 0, the value an unset field holds. Video is 1.
        /// </summary>
        Image,
        Video
    }

}
