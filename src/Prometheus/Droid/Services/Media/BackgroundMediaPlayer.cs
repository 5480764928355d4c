/*
 * Extends the Android media player to meet the shared media player interface. Setting DataSource
 * resets the player and then loads the new source, and the completion listener override passes
 * straight through to the base.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Prometheus.Droid.Services.Media
{
    public class BackgroundMediaPlayer : Android.Media.MediaPlayer, Valsaria.Services.Media.IMediaPlayer
    {

        private string _dataSource;

        public bool PlayInBackground { get; set; }

        public event EventHandler OnCompletion;

        public BackgroundMediaPlayer() { }

        public override void SetOnCompletionListener(Android.Media.MediaPlayer.IOnCompletionListener listener)
        {
            base.SetOnCompletionListener(listener);
        }

        public string DataSource
        {

            get { return _dataSource; }

            set
            {
                _dataSource = value;
                // Android only accepts a new data source from the idle state, and Reset puts the
                // player back there.
                Reset();
                SetDataSource(value);
            }

        }

        public void DidEndedPlay(Action action) { }

    }
}
