/*
 * Builds the themed list of forms and, when a cell is selected, opens that form's detail page
 * titled with its titolo.
 */
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Activity;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using FLP = Prometheus.FirstTheme.Activity.FormsListPage;

namespace Prometheus.Activity
{
    public class FormsListPage : IThemedPage
    {
        public LoadingPage themedPage { get; set; }

        public FormsListPage() : base() { }

        public Page GetThemedPage(params object[] args)
        {
            var currentTheme = Core.Configs.CurrentTheme;

            themedPage = new FirstTheme.Activity.FormsListPage();
            ((FLP)themedPage).CellSelected += (sender, e) =>
            {
                // The arguments are cast to SelectedItemChangedEventArgs and the item to Form, so
                // the list must raise exactly these types.
                var formSelectedEvent = (SelectedItemChangedEventArgs)e;
                var formSelected = (Form)formSelectedEvent.SelectedItem;
				var formDetailPage = new FormDetail(formSelected, null, null).GetThemedPage();
                // When FormDetail returns no page, nothing is pushed.
                if (formDetailPage != null)
                {
					formDetailPage.Title = formSelected.titolo;
					Navigation.ControllerPage.PushNewPage(formDetailPage);
                }
            };

            return themedPage;
        }

    }
}
