/*
 * Adapts the Android media player to the shared media player interface, either playing in-process
 * or handing the media to another app. With PlayInBackground set, the overridden lifecycle calls
 * go to the base player. Without it, Prepare, Pause, Stop, Reset and Release do nothing, and Start
 * opens DataSource through a view intent. The constructor forwards the native Completion event to
 * OnCompletion.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Prometheus.Droid.Services.Media
{
    public class MediaPlayer : Android.Media.MediaPlayer, Valsaria.Services.Media.IMediaPlayer
    {

        string _dataSource;

        public bool PlayInBackground { get; set; }

        public string DataSource
        {

            get { return _dataSource; }

            set
            {

                _dataSource = value;
                // Calls base.Reset directly, so the player is reset even when PlayInBackground is
                // false and the override would skip the call.
                base.Reset();
                SetDataSource(value);

            }

        }

        public override void Prepare()
        {
            if (PlayInBackground) { base.Prepare(); }
        }

        public override void Pause()
        {
            if (PlayInBackground) { base.Pause(); }
        }

        public override void Stop()
        {
            if (PlayInBackground) { base.Stop(); }
        }

        public override void Reset()
        {
            if (PlayInBackground) { base.Reset(); }
        }

        public override void Release()
        {
            if (PlayInBackground) { base.Release(); }
        }

        public override void Start()
        {

            if (PlayInBackground) { base.Start(); return; }

            Intent intent = new Intent(Intent.ActionView);
            // NewTask is required because the intent is started from the application context
            // rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);

            intent.SetData(Android.Net.Uri.Parse(DataSource));
            Android.App.Application.Context.StartActivity(intent);

        }

        public event EventHandler OnCompletion;

        public MediaPlayer() : base()
        {

            Completion += (sender, args) =>
            {
                if (OnCompletion != null)
                {
                    OnCompletion(this, new EventArgs());
                }
            };

        }

    }
}
