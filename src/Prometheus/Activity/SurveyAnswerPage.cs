/*
 * Drives step-by-step answering of one survey against api_sondaggi.php. GetThemedPage builds the
 * themed answer page for the starting question and wires its Prev and Next buttons to
 * LoadPrevQuestion and LoadNexQuestion, which use the same page both as ISurveyAnswerPage and as
 * LoadingPage. Next checks the chosen answer and posts it with action send_answer. The reply then
 * either swaps in the next question, ends the survey and pops back, or shows the server error.
 * Prev fetches the previous question by id_domanda with a GET. Both methods raise IsLoading for
 * the request and clear it on result or error.
 */
using System;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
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
	public class SurveyAnswerPage : IThemedPage
	{
		public LoadingPage themedPage { get; set; }

		Question Domanda { get; set; }

		public SurveyAnswerPage(Question domanda)
		{
			Domanda = domanda;
		}

		public Page GetThemedPage (params object [] args)
		{
			int index = Configs.CurrentTheme;
		
			themedPage = new global::Prometheus.FirstTheme.Activity.SurveyAnswerPage(Domanda);

			((global::Prometheus.FirstTheme.Activity.SurveyAnswerPage)themedPage).PrevButtonClicked += (sender, e) => LoadPrevQuestion((ISurveyAnswerPage)themedPage);
			((global::Prometheus.FirstTheme.Activity.SurveyAnswerPage)themedPage).NextButtonClicked += (sender, e) => LoadNexQuestion((ISurveyAnswerPage)themedPage);

			themedPage.Title = Strings.Get ("Survey", null);

			return themedPage;
		}

		void LoadNexQuestion(ISurveyAnswerPage page) {
			// An answer must be selected before anything is sent.
			if (page.SelectedAnswer == null) {

				Prometheus.DisplayAlert(strings.Get("Warning", null), Strings.Get("AnswerFirst", null), strings.Get("Close", null), AlertKind.Generic);
           
				return;
			}

			// An answer flagged libera "1" needs free text, and whitespace-only text is rejected.
			if (page.SelectedAnswer.libera == "1" && string.IsNullOrWhiteSpace(page.TestoLibera)) {
				Prometheus.DisplayAlert (strings.Get ("Warning", null), Strings.Get("InsertText", null), strings.Get("Close", null), AlertKind.Generic);
				return;
			}

			((LoadingPage)page).IsLoading = true;

			// risposta_libera is sent with every answer, even when the chosen answer takes no free
			// text.
			var queryParams = new System.Collections.Generic.Dictionary<string, string> {
				{ "id_sondaggio", page.Domanda.id_sondaggio },
				{ "risposta", page.SelectedAnswer.id },
				{ "id_domanda", page.SelectedAnswer.id_domanda },
				{ "risposta_libera", page.TestoLibera }
			};

			var httpHelper = new global::Prometheus.Core.Utils.HttpHelper ();

			httpHelper.Post<SurveyQuestionHttpResponse>("api_sondaggi.php", new System.Collections.Generic.Dictionary<string, string>
				                            {{"action", "send_answer"}},
				                            queryParams);

			// A success reply with a question replaces the page's Domanda, which moves the page
			// on. A success reply without a question means the survey is finished. Any other reply
			// shows the server's error text.
			httpHelper.OnResult += async (sender, e) => {
				((LoadingPage)page).IsLoading = false;
				try {
					var response = ((HttpHelperEventArgs<SurveyQuestionHttpResponse>)e).response;
					if (response.Success == 1 && response.domanda != null) {

						page.Domanda = response.domanda;

					} else if (response.Success == 1) {

						await Prometheus.DisplayAlert(Strings.Get("Great", null), Strings.Get("SurveyCompleted", null), strings.Get("Close", null), AlertKind.Success);

						// After the completion alert is dismissed, the user is taken back off this
						// page.
						Navigation.ControllerPage.PopBack (true);

					} else {

						await Prometheus.DisplayAlert(strings.Get("Error", null), response.Error, strings.Get("Close", null), AlertKind.Error);
					}

				} catch (Exception ex) {
					await Prometheus.DisplayUnknownError (ex);
				}
			};

			httpHelper.OnError += (sender, e) => {
				((LoadingPage)page).IsLoading = false;
				Prometheus.DisplayUnknownError (e);
			};
		}

		void LoadPrevQuestion (ISurveyAnswerPage page)
		{
			((LoadingPage)page).IsLoading = true;

			// Here the action travels with the other GET parameters, whereas the POST in
			// LoadNexQuestion sends it in its own dictionary.
			var queryParams = new System.Collections.Generic.Dictionary<string, string> {
				{ "id_domanda", page.Domanda.id_domanda },
				{ "action", "get_prev_answer"}
			};

			var httpHelper = new global::Prometheus.Core.Utils.HttpHelper ();

			httpHelper.Get<SurveyQuestionHttpResponse>("api_sondaggi.php", queryParams);

			httpHelper.OnResult += (sender, e) => {
				try {
					var response = ((HttpHelperEventArgs<SurveyQuestionHttpResponse>)e).response;
					if (response.Success == 1 && response.domanda != null) {
						page.Domanda = response.domanda;
						((LoadingPage)page).IsLoading = false;
					} else {
						((LoadingPage)page).IsLoading = false;
						Prometheus.DisplayAlert(strings.Get("Error", null), response.Error, strings.Get("Close", null), AlertKind.Error);
					}

				} catch (Exception ex) {
					((LoadingPage)page).IsLoading = false;
					Prometheus.DisplayUnknownError (ex);
				}
			};

			httpHelper.OnError += (sender, e) => {
				((LoadingPage)page).IsLoading = false;
				Prometheus.DisplayUnknownError (e);
			};
		}

	}
}
