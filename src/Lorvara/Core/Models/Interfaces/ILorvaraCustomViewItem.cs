using System.ComponentModel;
using Xamarin.Forms;

namespace Lorvara.Core.Models.Interfaces
{
    /// <summary>
    /// INotifyPropertyChanged already comes through ILorvaraListViewItem, so listing it again
    /// changes nothing.
    /// </summary>
    public interface ILorvaraCustomViewItem : ILorvaraListViewItem, INotifyPropertyChanged
    {
        View CustomView { get; set; }

        void UpdateCell();
    }
}
