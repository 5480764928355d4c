/*
 * Page whose code only loads its XAML layout.
 */
using Valsaria.UI.Pages;
using Valsaria.Resources;

using Xamarin.Forms;
using Prometheus.Core;

namespace Prometheus.FirstTheme.User
{
	public partial class ReminderDetailPage : BaseContentPage
	{

		public ReminderDetailPage()
		{
			InitializeComponent();
		}

	}
}
