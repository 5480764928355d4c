/*
 * A text field item with password mode, keyboard type and a focus flag, plus a pluggable
 * string-to-string ValidateText function.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraTextFieldItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
		Boolean IsPassword { get; set; }

        Keyboard KeyboardType { get; set; }

        Func<String, String> ValidateText { get; set; }

        Boolean HasFocus { get; set; }
    }
}
