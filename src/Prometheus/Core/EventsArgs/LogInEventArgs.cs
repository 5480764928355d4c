/*
 * Event data carrying a UserFB, set through the property after construction.
 */
using System;
using Prometheus.Core.Entities;

namespace Prometheus.Core.EventsArgs
{
    public class LogInEventArgs : System.EventArgs
    {
        public UserFB User { get; set; }
    }
}
