/*
 * Backs the survey detail screen, from which the user either answers the survey or views its
 * results. Answering requires login: CheckLogin either loads the questions at once or shows a
 * login popup and loads them after a successful dismissal. LoadQuestions posts send_answer with
 * only the survey id. The reply decides whether to push a SurveyAnswerPage on the returned
 * question, warn that the survey is already completed, or show an error. LoadResult requests
 * get_result and pushes a SurveyResultPage when at least one question comes back. GetThemedPage
 * must run first, since every handler uses themedPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
	public class SurveyDetailPage : IThemedPage
	{
		public Survey CurrentSurvey { get; set; }
		public LoadingPage themedPage { get; set; }
		public SurveyDetailPage (Survey curentSurvey)
		{
			this.CurrentSurvey = curentSurvey;
		}

		public Page GetThemedPage (params object [] args)
		{
			int index = Configs.CurrentTheme;
		
			themedPage = new global::Prometheus.FirstTheme.Activity.SurveyDetailPage(CurrentSurvey);

			themedPage.Title = Strings.Get("Survey", null);

			((global::Prometheus.FirstTheme.Activity.SurveyDetailPage)themedPage).AnswerButtonClicked += (sender, e) => LoadAnswer();
			((global::Prometheus.FirstTheme.Activity.SurveyDetailPage)themedPage).ResultButtonClicked += (sender, e) => LoadResult();

			return themedPage;
		}

		void LoadAnswer(){
			CheckLogin ();
		}

		void LoadResult() {
			themedPage.IsLoading = true;
		
			var httpHelper = new global::Prometheus.Core.Utils.HttpHelper ();

			httpHelper.Get<SurveyHttpResponse>("api_sondaggi.php", new Dictionary<string, string>
				                            {{"action", "get_result"},
											 {"survey_id", CurrentSurvey.id}});

			httpHelper.OnResult += (sender, e) => {
				try {
					var response = ((HttpHelperEventArgs<SurveyHttpResponse>)e).response;
					// Success with a non-empty question list shows the results. Success 0 shows
					// the server error. Anything else, such as success with an empty list, shows
					// NothingToShow.
					if (response.Success == 1 && response.domande != null && response.domande.Count > 0) {

						var surveyResultPage = new SurveyResultPage(response.domande).GetThemedPage();

						ControllerPage.PushNewPage(surveyResultPage);

					} else if (response.Success == 0) {

						Prometheus.DisplayAlert(strings.Get("Error", null), response.Error, strings.Get("Close", null), AlertKind.Error);

					} else {

						Prometheus.DisplayAlert(strings.Get("Error", null), global::Prometheus.FirstTheme.Resources.Strings.Get("NothingToShow", null), strings.Get("Close", null), AlertKind.Generic);
					}

				} catch (Exception ex) {
					Prometheus.DisplayUnknownError (ex);
				} finally  {
					// The finally block clears the loading state on every path, including
					// exceptions.
					themedPage.IsLoading = false;
				}
			};

			httpHelper.OnError += (sender, e) => {
				themedPage.IsLoading = false;
				Prometheus.DisplayUnknownError (e);
			};
		}

		void CheckLogin() {
			if (Configs.IsUserLogged) {

				LoadQuestions();

			} else {
				// The login page is shown as a popup, not pushed as a page.
				var popup = new LoginPage ("");
				popup.IsPopup = true;
				var accountLoginPage = popup.GetThemedPage();

				((IPopup)accountLoginPage).OnDismiss += async (sender, e) => {
					// A non-null argument is taken as a successful login. A null dismissal does
					// nothing.
					if (e != null) {
						// This polls every 100 ms until the themed page no longer reports a popup,
						// then waits another 100 ms before loading the questions.
						while (themedPage.isShowingPopup) {
							await Task.Delay (100);
						}

						await Task.Delay (100);
						LoadQuestions();
					}	
				};

				ControllerPage.ShowPopup((IPopup)accountLoginPage);
			}
		}

		void LoadQuestions() {
			themedPage.IsLoading = true;

			var queryParams = new System.Collections.Generic.Dictionary<string, string> {
				{ "id_sondaggio", CurrentSurvey.id },
			};

			var httpHelper = new global::Prometheus.Core.Utils.HttpHelper ();

			// No answer fields are sent. A returned question is the one to answer, while success
			// without a question is treated as already completed.
			httpHelper.Post<SurveyQuestionHttpResponse>("api_sondaggi.php", new Dictionary<string, string>
				                            {{"action", "send_answer"}},
				                            queryParams);

			httpHelper.OnResult += (sender, e) => {
				themedPage.IsLoading = false;
				try {
					var response = ((HttpHelperEventArgs<SurveyQuestionHttpResponse>)e).response;
					if (response.Success == 1 && response.domanda != null) {

						var answerPage = new SurveyAnswerPage(response.domanda).GetThemedPage();

						ControllerPage.PushNewPage(answerPage);

					} else if (response.Success == 1) {

						Prometheus.DisplayAlert(strings.Get("Warning", null), Strings.Get("SurveyAlreadyCompleted", null), strings.Get("Close", null), AlertKind.Generic);

					} else {

						Prometheus.DisplayAlert(strings.Get("Error", null), response.Error, strings.Get("Close", null), AlertKind.Error);
					}

				} catch (Exception ex) {
					Prometheus.DisplayUnknownError (ex);
				}
			};

			httpHelper.OnError += (sender, e) => {
				themedPage.IsLoading = false;
				Prometheus.DisplayUnknownError (e);
			};
		}

	}
}
