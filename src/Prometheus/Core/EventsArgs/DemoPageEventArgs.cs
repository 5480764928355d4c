/*
 * Event data holding one int Index, set by the constructor and writable afterward.
 */
using System;
namespace Prometheus.Core.EventsArgs
{
    public class DemoPageEventArgs : System.EventArgs
    {
        public int Index { get; set; }

        public DemoPageEventArgs(int index)
        {
            this.Index = index;
        }
    }
}
