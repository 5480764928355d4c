/*
 * Holds one option of a choice. Only the IsSelected setter raises PropertyChanged, so a bound view
 * can redraw the check mark; Text, Immagine and CheckedImage change without notifying anyone.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Lorvara.Core.Models.Interfaces;

namespace Lorvara.Core.Models
{
    /// <summary>
    /// One option of a choice field. CheckedImage is shown beside the text while IsSelected.
    /// </summary>
    public class LorvaraListCheckChildrenObject : ILorvaraListCheckChildren
    {
        public string Text { get; set; }

        public Prometheus.Core.Entities.Image Immagine { get; set; }

        private bool _isSelected { get; set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Fires on every assignment, even when the value is unchanged, so setting the same
                // state again still reaches every listener.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public ImageSource CheckedImage { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
