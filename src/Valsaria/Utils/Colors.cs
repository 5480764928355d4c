/*
 * Helpers over Xamarin.Forms colors, whose channels run from 0 to 1: a brightness test that picks
 * black or white text, darkening by scaling, and hex formatting.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.Utils
{
    public static class Colors
    {
        public static bool IsDark(Color color)
        {
            // Green counts most; pure red (1,0,0) gives 0.213, so it is dark and
            // GetTextColorByBackground returns white.
            double ResultColor = color.R * 0.213 + color.G * 0.715 + color.B * 0.072;

            return ResultColor < 0.5d;
        }

        public static Color GetDarkerColor(Color color, double ratio = 0.75)
        {
            var r = color.R * ratio;
            var g = color.G * ratio;
            var b = color.B * ratio;

            // Alpha is not carried over; the three-argument constructor yields an opaque color.
            return new Color(r, g, b);
        }

        public static Color GetTextColorByBackground(Color backgroundColor)
        {
            if (IsDark(backgroundColor))
            {
                return new Color(1, 1, 1);
            }
            return new Color(0, 0, 0);
        }

        public static string ToHex(Color color)
        {
            return ToHex(color, false);
        }

        public static string ToHex(Color color, bool withAlpha)
        {
            // Casting truncates: 0.5 gives 127.5, then 127, printed as 7F.
            var r = (int)(color.R * 255);
            var g = (int)(color.G * 255);
            var b = (int)(color.B * 255);
            var a = (int)(color.A * 255);

            if (withAlpha)
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", r, g, b, a);

            }
            else
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);

            }
        }
    }
}
