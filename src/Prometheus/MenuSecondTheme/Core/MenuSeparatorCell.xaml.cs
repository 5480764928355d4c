/*
 * Separator row with no code-side logic: its content comes entirely from the markup loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Widgets;

namespace Prometheus.MenuSecondTheme.Core
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuSeparatorCell : ViewCellSelectionStyleNone
	{
		public MenuSeparatorCell()
		{
			InitializeComponent();
		}
	}
}
