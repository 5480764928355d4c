using System.ComponentModel;
using Xamarin.Forms;

namespace Valsaria.UI.Forms.Core
{
    /// <summary>
    /// Row of a multi picker popup. Color is the row background, so a bound cell repaints when it
    /// changes.
    /// </summary>
    public class SelectableListItem : INotifyPropertyChanged
    {
        public string Text { get; set; }

        public bool IsSelected { get; set; }

        private Color _color = Color.Transparent;

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
