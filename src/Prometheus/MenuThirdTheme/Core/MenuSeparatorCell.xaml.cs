/*
 * Cell with no behavior beyond loading its XAML layout through InitializeComponent on a
 * ViewCellSelectionStyleNone base.
 */
using Valsaria.UI.Widgets;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.MenuThirdTheme.Core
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
