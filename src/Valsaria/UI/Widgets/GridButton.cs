/*
 * Round day button for the calendar grid, carrying its Date and the palettes it was built with.
 * Today's button is filled with MainColors[1] and uses TextColors[1]; other days are transparent,
 * with black text on Android. Selected toggles a border in MainColors[0], and for today also
 * halves the fill's alpha. Both palettes need at least two entries.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class GridButton : Button
    {
        public DateTime Date { get; set; }

        bool _Selected { get; set; }

        public List<Color> MainColors { get; set; } = new List<Color>();
        public List<Color> TextColors { get; set; } = new List<Color>();

        public bool Selected
        {
            get {
                return _Selected;
            }
            set {
                _Selected = value;
                if(value)
                {
                    // Equality with DateTime.Today holds only for a midnight value of today's
                    // date, which is how the calendar builds its dates.
                    if (Date == DateTime.Today)
                    {
                        BackgroundColor = MainColors[1].MultiplyAlpha(0.5);
                        BorderColor = MainColors[0];
                    }
                    else
                    {
                        BorderColor = MainColors[0];
                    }
                }
                else {
                    if (Date == DateTime.Today)
                    {
                        BackgroundColor = MainColors[1];
                        BorderColor = Color.Transparent;
                    }
                    else {
                        BorderColor = Color.Transparent;
                    }
                }
            }
        }

        public GridButton(DateTime date,List<Color> mainColors, List<Color> textColors)
        {
            Date = date;
            MainColors = mainColors;
            TextColors = textColors;
            if (date == DateTime.Today)
            {
                BackgroundColor = MainColors[1];
                TextColor = TextColors[1];
                BorderColor = Color.Transparent;
                BorderWidth = 1;
            }
            else
            {
                BackgroundColor = Color.Transparent;
                BorderColor = Color.Transparent;
                BorderWidth = 1;
                if(Device.OS == TargetPlatform.Android)
                {
                    TextColor = Color.Black;
                }
            }
            Margin = 0;
        }

        /// <summary>
        /// On each height change, the longer side is shrunk to match the shorter and the radius is
        /// set to half of it, making a circle. For example, width 40 and height 50 give
        /// HeightRequest 40 and BorderRadius 20.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Height" && true)
            {
                if (Height > Width)
                {
                    HeightRequest = Width;
                    BorderRadius = (int)(Width / 2);
                }
                else
                {
                    if (Width > Height)
                    {
                        WidthRequest = Height;
                        BorderRadius = (int)(Height / 2);
                    }
                }
            }
        }
    }
}
