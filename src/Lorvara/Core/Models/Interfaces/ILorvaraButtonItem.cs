/*
 * A form list button item with a read-only bound value and a settable Clicked delegate.
 */
using System;
using System.ComponentModel;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraButtonItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
        Object BindableValue { get; }

        EventHandler Clicked { get; set; }
    }
}
