/*
 * Round number button whose Selected flag switches the background between green and light gray.
 * SelectionEnabled pairs enabling with half opacity when disabled. Each width change sets the
 * height to the same value and the corner radius to half of it, so the button stays a circle.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
    public class GridLotteriaButton : Button
    {
        public DateTime Date { get; set; }
        public DateTime GiornoSelected { get; set; }

        private bool _Selected { get; set; }
        /// <summary>
        /// Only this setter keeps the color and flag in step; code that sets BackgroundColor
        /// directly, as LotteriaView does, leaves _Selected unchanged.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;
                if (value)
                    BackgroundColor = Color.Green;
                else BackgroundColor = Color.LightGray;
            }
        }

        public bool SelectionEnabled
        {
            get
            {
                return IsEnabled;
            }
            set
            {
                IsEnabled = value;
                Opacity = value ? 1 : 0.5;
            }
        }

        public GridLotteriaButton()
        {
            Margin = 0;
            BorderColor = Color.Red;
        }

        /// <summary>
        /// For example, a width of 60 gives a height of 60 and a BorderRadius of 30.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Width")
            {
                HeightRequest = Width;
                BorderRadius = (int)(Width / 2);
            }
        }
    }
}
