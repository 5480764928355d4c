/*
 * Repeating tick driver built on Device.StartTimer, which keeps calling the callback at the
 * interval in milliseconds until it returns false. RequestStart records a start stamp and raises
 * Start. Each tick increments a counter and passes it, with the stamp difference since start, to
 * TickAction; a false result or a pending RequestStop ends the cycle and raises Stop. A stop
 * request takes effect only at the next tick.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.Utils
{
    public class Timer
    {
        public const int DefaultInterval = 1000;

        private readonly int _interval;
        private int _tick;
        private int _startingTimestamp;

        public bool IsRunning { get; private set; }
        public bool HaveToStop { get; private set; }

        public TimerTick TickAction { get; set; }

        public event EventHandler<DateTime> Start;
        public event EventHandler<DateTime> Stop;

        public Timer(int interval = DefaultInterval)
        {
            _tick = 0;
            _interval = interval;
            IsRunning = false;
            HaveToStop = false;
        }

        private bool _tickCallback()
        {
            bool tickResult = false;
            DateTime time = DateTime.UtcNow;

            // Without a TickAction, the first tick stops the timer.
            if (TickAction != null)
            {
                _tick += 1;
                tickResult = TickAction(_tick, time.TimeStamp() - _startingTimestamp);
            }

            IsRunning = tickResult && !HaveToStop;
            if (!IsRunning)
            {
                Stop?.Invoke(this, time);
            }

            return IsRunning;
        }

        public void RequestStart()
        {
            if (!IsRunning)
            {
                DateTime time = DateTime.UtcNow;
                IsRunning = true;
                HaveToStop = false;
                _startingTimestamp = time.TimeStamp();
                Device.StartTimer(TimeSpan.FromMilliseconds(_interval), _tickCallback);
                Start?.Invoke(this, time);
            }
        }

        public void RequestStop()
        {
            HaveToStop = true;
        }
    }
}
