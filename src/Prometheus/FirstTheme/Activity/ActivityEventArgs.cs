using System;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// Carries the activity the showcase has just loaded.
    /// </summary>
    public class ActivityEventArgs : EventArgs
    {
        public global::Prometheus.Core.Entities.Activity Activity { get; set; }

        public ActivityEventArgs(global::Prometheus.Core.Entities.Activity activity)
        {
            Activity = activity;
        }
    }
}
