/*
 * Carries the outcome of one media pick request, tagged by RequestId: an error, a cancellation or
 * a picked MediaFile. Each constructor refuses an incomplete outcome, and ToTask wraps whichever
 * outcome was stored in an already finished task that callers can await.
 */
using System;
using System.Threading.Tasks;
using Prometheus.FirstTheme.Messages.ChatWD.Media;
using Valsaria.Services.Media.Core;

namespace Prometheus.Droid.Chat.Media
{
    internal class MediaPickedEventArgs : EventArgs
    {
        public MediaPickedEventArgs(int id, Exception error)
        {
            // An error outcome must carry its exception, so null is rejected rather than stored.
            if (error == null)
            {
                throw new ArgumentNullException("error");
            }
            RequestId = id;
            Error = error;
        }

        public MediaPickedEventArgs(int id, bool isCanceled, MediaFile media = null)
        {
            RequestId = id;
            IsCanceled = isCanceled;

            // A completed pick must carry media, while a canceled pick may pass null.
            if (!IsCanceled && media == null)
            {
                throw new ArgumentNullException("media");
            }

            this.Media = media;
        }

        public int RequestId { get; private set; }

        public bool IsCanceled { get; private set; }

        public Exception Error { get; private set; }

        public MediaFile Media { get; private set; }

        public Task<MediaFile> ToTask()
        {
            TaskCompletionSource<MediaFile> tcs = new TaskCompletionSource<MediaFile>();
            // The task comes back already complete, so awaiting a canceled one throws
            // TaskCanceledException at once.
            if (IsCanceled)
            {
                tcs.SetCanceled();
            }
            else if (Error != null)
            {
                tcs.SetException(this.Error);
            }
            else
            {
                tcs.SetResult(this.Media);
            }
            return tcs.Task;
        }
    }
}
