/*
 * Check-list items: each option holds text, an image, a selection flag and a checked image, and
 * each item holds Options and SelectedOptions lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraListCheckChildren : INotifyPropertyChanged
    {
        String Text { get; set; }

        /// <summary>
        /// The full name is needed because Xamarin.Forms also has an Image type, so a plain Image
        /// would be ambiguous here.
        /// </summary>
        Prometheus.Core.Entities.Image Immagine { get; set; }

        Boolean IsSelected { get; set; }

        ImageSource CheckedImage { get; set; }
    }

    public interface ILorvaraListCheckItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
        IList<ILorvaraListCheckChildren> Options { get; set; }

        IList<ILorvaraListCheckChildren> SelectedOptions { get; set; }

        Char DelimiterChar { get; }
    }
}
