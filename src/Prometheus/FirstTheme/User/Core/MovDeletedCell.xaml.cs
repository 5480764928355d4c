/*
 * Empty cell with no selection styling; InitializeComponent supplies all of its content from XAML.
 */
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Widgets;
using Prometheus.Core;
using Xamarin.Forms.Xaml;

namespace Prometheus.FirstTheme.User.Core
{
	public partial class MovDeletedCell : ViewCellSelectionStyleNone
	{
		public MovDeletedCell ()
		{
			InitializeComponent ();
		}
	}
}
