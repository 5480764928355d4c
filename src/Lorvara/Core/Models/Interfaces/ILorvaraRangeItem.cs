/*
 * A range item holding two labelled string values, a read-only delimiter character and a keyboard
 * type for entering the values.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraRangeItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
        String FirstLabelText { get; set; }

        String SecondLabelText { get; set; }

        String FirstValue { get; set; }

        String SecondValue { get; set; }

        Char DelimiterChar { get; }

        Keyboard KeyboardType { get; set; }
    }
}
