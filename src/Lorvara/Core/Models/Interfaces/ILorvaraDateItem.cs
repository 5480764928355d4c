/*
 * A date item with a nullable selected date, nullable minimum and maximum dates, and a format
 * string for the returned date.
 */
using System;
using System.ComponentModel;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraDateItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
        DateTime? SelectedDate { get; set; }

        DateTime? MinimumDate { get; set; }

        DateTime? MaximumDate { get; set; }

        String ReturnDateFormat { get; set; }
    }
}
