/*
 * Event data that carries an exception for error notifications.
 */
using System;

namespace Valsaria.EventsArgs
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }
    }
}
