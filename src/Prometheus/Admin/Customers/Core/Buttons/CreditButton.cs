/*
 * Defines rounded credit buttons whose MainColor setter paints them by ButtonType, either as a
 * filled background or as a transparent body with colored border and text. ValueButton and
 * MultiplierButton fix that kind in their constructors, so any color assigned afterwards uses the
 * matching style.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prometheus.Admin.Customers.Core.Buttons
{
    public class ValueButton : CreditButton
    {
        public ValueButton() : base ()
        {
            this.ButtonType = ButtonKind.Full;
        }

        public string Value { get; set; }
    }

    public class MultiplierButton : CreditButton
    {
        /// <summary>
        /// Defaults to 1 when not set.
        /// </summary>
        public int Multiplier { get; set; } = 1;

        public MultiplierButton() : base()
        {
            this.ButtonType = ButtonKind.OnlyBorder;
        }
    }

    public class CreditButton : Button
    {
        public Color MainTextColor { get; set; } = Color.White;

        public CreditButton() : base()
        {
            this.CornerRadius = 10;
            this.HeightRequest = 35;
            this.FontSize = 12;
        }

        /// <summary>
        /// Read only inside the MainColor setter, so changing it after MainColor has been set does
        /// not repaint the button.
        /// </summary>
        public ButtonKind ButtonType { get; set; }

        private Color _mainColor;
        public Color MainColor
        {
            get
            {
                return _mainColor;
            }
            set
            {
                _mainColor = value;
                // Any kind not listed here throws when a color is assigned.
                switch (ButtonType)
                {

                    case ButtonKind.Full:

                        this.BackgroundColor = _mainColor;
                        this.BackgroundColor = _mainColor;
                        // MainTextColor is copied at this moment, so it must be set before
                        // MainColor to take effect.
                        this.TextColor = this.MainTextColor;
                        break;
                    case ButtonKind.OnlyBorder:

                        this.BorderWidth = 2;
                        this.BackgroundColor = Color.Transparent;
                        this.BorderColor = _mainColor;
                        this.TextColor = _mainColor;
                        break;
                    default:
                        throw new NotImplementedException("The button type: " + ButtonType + " is not implemented.");

                }
            }
        }
    }
}
