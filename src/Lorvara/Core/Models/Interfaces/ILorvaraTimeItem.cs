/*
 * Mirrors the date item with TimeSpan values: a nullable selected time, nullable minimum and
 * maximum times, and a return format.
 */
using System;
using System.ComponentModel;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraTimeItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
        TimeSpan? SelectedTime { get; set; }

        TimeSpan? MinimumTime { get; set; }

        TimeSpan? MaximumTime { get; set; }

        String ReturnTimeFormat { get; set; }
    }
}
