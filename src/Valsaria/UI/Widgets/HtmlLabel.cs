/*
 * Label that starts with text colour #333333 and exposes a LinkColor, BlueViolet by default, plus
 * a settable MyLayoutChanged handler.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class HtmlLabel : Label
    {

        public HtmlLabel()
        {
            this.TextColor=Color.FromHex("#333333");
        }
		public Xamarin.Forms.Color LinkColor { get; set; } = Xamarin.Forms.Color.BlueViolet;

		public EventHandler MyLayoutChanged { get; set; }
    }
}
