/*
 * Progress bar with an added BarColor property that raises a property-changed notification each
 * time it is set.
 */
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class ColoredProgressBar : ProgressBar
    {
        Color _barColor 
        {
            get;
            set;
        }

        public Color BarColor
        {
            get { return _barColor; }
            set
            {
                _barColor = value;
                OnPropertyChanged(nameof(BarColor));
            }
        }

        public ColoredProgressBar()
        {

        }
    }
}
