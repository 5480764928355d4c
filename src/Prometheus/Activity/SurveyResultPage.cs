/*
 * Hands the questions returned with survey results to a new themed result page, titled with the
 * SurveyResult string. Each call to GetThemedPage creates a new page and replaces themedPage.
 */
using System.Collections.Generic;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Activity;
using Prometheus.Navigation;
using Prometheus.Resources;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
namespace Prometheus.Activity
{
	public class SurveyResultPage : IThemedPage
	{
		public List<Question> Domande { get; set; }
		public LoadingPage themedPage { get; set; }

		public SurveyResultPage (List<Question> domande)
		{
			Domande = domande;
		}

		public Page GetThemedPage (params object [] args)
		{
			int index = Configs.CurrentTheme;
		
			themedPage = new global::Prometheus.FirstTheme.Activity.SurveyResultPage(Domande);

			themedPage.Title = Strings.Get ("SurveyResult", null);
		
			return themedPage;
		}

	}
}
