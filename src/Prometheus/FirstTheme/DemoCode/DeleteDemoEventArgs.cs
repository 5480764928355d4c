using System;
using Prometheus.Core.HttpResponses;

namespace Prometheus.FirstTheme.DemoCode
{
    /// <summary>
    /// The demo whose delete button was tapped.
    /// </summary>
    public class DeleteDemoEventArgs : EventArgs
    {
        public AppDemo Demo { get; set; }

        public DeleteDemoEventArgs(AppDemo demo)
        {
            Demo = demo;
        }
    }
}
