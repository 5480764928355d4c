/*
 * Event data carrying one Exception in Error, set through the property.
 */
using System;

namespace Prometheus.Core.EventsArgs
{
    public class ErrorEventArgs : System.EventArgs
    {
        public Exception Error { get; set; }
    }
}
