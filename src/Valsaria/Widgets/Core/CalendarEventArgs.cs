/*
 * Event data carrying one selected date, which stays settable after construction.
 */
using System;

namespace Valsaria.Widgets.Core
{
    public class CalendarEventArgs : EventArgs
    {
        public DateTime DateSelected { get; set; }

        public CalendarEventArgs(DateTime dateSelected)
        {
            DateSelected = dateSelected;
        }
    }
}
