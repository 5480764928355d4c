/*
 * Event data that carries the User involved in a log-in.
 */
using System;
using Valsaria.Entities;

namespace Valsaria.EventsArgs
{
    public class LogInEventArgs : EventArgs
    {
        public User User { get; set; }
    }
}
