/*
 * A calendar view that exposes a DaySelected event with a plain EventHandler.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public interface ICalendarView
    {
		event EventHandler DaySelected;
    }
}
