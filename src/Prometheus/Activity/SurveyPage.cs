/*
 * Builds the themed list of surveys. When a cell is selected, the selected item goes into a new
 * SurveyDetailPage, whose themed page is pushed onto navigation.
 */
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.Activity;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;
using strings = Valsaria.Resources.Strings;
namespace Prometheus.Activity
{
	public class SurveyPage : IThemedPage
	{
		public LoadingPage themedPage { get; set; }

		public SurveyPage ()
		{
		}

		public Page GetThemedPage (params object [] args)
		{
			int index = Configs.CurrentTheme;
		
			themedPage = new global::Prometheus.FirstTheme.Activity.SurveyPage();

			((FirstTheme.Activity.SurveyPage)themedPage).CellSelected += (object sender, SelectedItemChangedEventArgs e) => {
				// The cast throws if the selected item is not a Survey.
				var selectedSurvey = (Survey)e.SelectedItem;
				var surveyDetailPage = new SurveyDetailPage(selectedSurvey).GetThemedPage();
				Navigation.ControllerPage.PushNewPage (surveyDetailPage);
			};

			themedPage.Title = Strings.Get ("Surveys", null);

			return themedPage;
		}
	}
}
