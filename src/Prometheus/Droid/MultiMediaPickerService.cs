/*
 * Starts Android's get-content picker for images or videos and turns the activity result into a
 * list of PickerMediaFile. PickMediaAsync stores the requested media type and a fresh
 * TaskCompletionSource, subscribes to MainActivity's result event and starts the picker.
 * OnActivityResult matches the request code, unsubscribes, reports the file to the delegate and
 * completes the task. The type and the completion source are shared fields, so one pick is tracked
 * at a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Prometheus.Utils;
using Valsaria.Droid.Services.Media;

namespace Prometheus.Droid
{
    /// <summary>
    /// Opens the phone's gallery for photos or videos; the files chosen come back through
    /// MainActivity.ActivityResult, go to the delegate one by one, and complete the pick.
    /// </summary>
    public class MultiMediaPickerService : IMultiMediaPickerService
    {
        /// <summary>
        /// One shared instance, so the subscription and the pending task live in one place.
        /// </summary>
        public static MultiMediaPickerService SharedInstance = new MultiMediaPickerService();

        /// <summary>
        /// Ties the result to this picker; results with any other request code are ignored by
        /// OnActivityResult.
        /// </summary>
        const int MultiPickerResultCode = 9793;

        IMultiMediaPickerServiceDelegate _delegate;
        TaskCompletionSource<IList<PickerMediaFile>> _mediaPickedTcs;
        PickerMediaFileType _type;

        public void SetMultiMediaPickerServiceDelegate(IMultiMediaPickerServiceDelegate del)
        {
            _delegate = del;
        }

        public Task<IList<PickerMediaFile>> PickPhotosAsync()
        {
            return PickMediaAsync("image/*", PickerMediaFileType.Image);
        }

        public Task<IList<PickerMediaFile>> PickVideosAsync()
        {
            return PickMediaAsync("video/*", PickerMediaFileType.Video);
        }

        Task<IList<PickerMediaFile>> PickMediaAsync(string type, PickerMediaFileType fileType)
        {
            _type = fileType;
            // Each pick gets a new completion source, which is the one OnActivityResult completes.
            _mediaPickedTcs = new TaskCompletionSource<IList<PickerMediaFile>>();

            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType(type);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);

            // Removing before adding keeps the handler subscribed only once, even if an earlier
            // pick never returned.
            MainActivity.Instance.ActivityResult -= OnActivityResult;
            MainActivity.Instance.ActivityResult += OnActivityResult;
            MainActivity.Instance.StartActivityForResult(intent, MultiPickerResultCode);

            return _mediaPickedTcs.Task;
        }

        void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != MultiPickerResultCode)
                return;
            // Unsubscribes as soon as its own result arrives, so later activity results no longer
            // reach it.
            MainActivity.Instance.ActivityResult -= OnActivityResult;

            var files = new List<PickerMediaFile>();
            // A cancelled pick or missing data still completes the task, with an empty list.
            if (resultCode == Result.Ok && data?.Data != null)
            {
                // Only data.Data is read, so the list holds at most one file.
                var path = FileHelper.getPath(MainActivity.Instance, data.Data);
                if (path != null)
                {
                    var file = new PickerMediaFile { Path = path, Type = _type };
                    files.Add(file);
                    _delegate?.OnMediaPicked(file);
                }
            }

            // The delegate hears of completion before the awaiting task is completed; TrySetResult
            // does nothing if the source has already been completed.
            _delegate?.OnMediaPickedCompleted(files);
            _mediaPickedTcs?.TrySetResult(files);
        }

        /// <summary>
        /// The files are the gallery's own, so nothing was copied that needs removing.
        /// </summary>
        public void Clean()
        {
        }
    }
}
