/*
 * A media player contract with a DataSource string, a playing state, a background-play flag,
 * lifecycle methods and an OnCompletion event.
 */
using System;

namespace Valsaria.Services.Media
{
    public interface IMediaPlayer
    {
        bool IsPlaying { get; }
        bool PlayInBackground { get; set; }
        string DataSource { get; set; }

        event EventHandler OnCompletion;

        void Prepare();

        void Start();

        void Pause();

        void Stop();

        void Reset();

        void Release();
    }
}
