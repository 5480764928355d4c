/*
 * Event data carrying one date; the constructor stores it in both DateSelected and GiornoSelected,
 * and either can later be set on its own.
 */
using System;
namespace Prometheus.Core.EventsArgs
{
    public class CalendarEventArgs : System.EventArgs
    {
        public DateTime DateSelected{get;set;}
        public DateTime GiornoSelected { get; set; }

        public CalendarEventArgs(DateTime dateSelected)
        {
            DateSelected = dateSelected;
            GiornoSelected = dateSelected;
        }
    }
}
