/*
 * Picks the image tint when the control is created: a fixed pink-red when Configs.IsAppeal is set,
 * otherwise the menu text colour.
 */
using Prometheus.Core;
using Xamarin.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.User.Core
{
	public class ColoredImageDefaultColor : ColouredImage
	{
		public ColoredImageDefaultColor()
		{
			if (Configs.IsAppeal) 
			{
				imageColor = Color.FromHex ("#f12559");	
			}
			else 
			{
				// Falls back to black when no menu colours are loaded yet, so the tint is never
				// left unset.
				imageColor = Configs.CurrentMenuColors != null ? Configs.CurrentMenuColors.AppMenuTestoVoce : Color.Black;
			}
		}
	}
}
