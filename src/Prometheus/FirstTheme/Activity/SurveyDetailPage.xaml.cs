/*
 * Fills one survey's detail page from a Survey entity and hands the two buttons' Clicked events to
 * the caller, who decides how to answer or show results. Everything is set once in the
 * constructor, so later changes to the survey are not reflected.
 */
using System;
using Prometheus.Core.Entities;
using Valsaria.UI.Pages;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// One survey: its texts, the answer button (until completed) and the results button.
    /// </summary>
    public partial class SurveyDetailPage : LoadingPage
    {
        /// <summary>
        /// Handlers attach to the button's own Clicked event, so the sender they receive is the
        /// button, not this page.
        /// </summary>
        public event EventHandler AnswerButtonClicked
        {
            add { AnswerButton.Clicked += value; }
            remove { AnswerButton.Clicked -= value; }
        }

        public event EventHandler ResultButtonClicked
        {
            add { ResultButton.Clicked += value; }
            remove { ResultButton.Clicked -= value; }
        }

        public SurveyDetailPage(Survey survey)
        {
            InitializeComponent();
            TitleLabel.Text = survey.testo;
            DescriptionLabel.Text = survey.descrizione;
            // completato switches between two states: a completed survey shows the summary with
            // its completion date and hides the answer button.
            SummaryLabel.IsVisible = survey.completato;
            SummaryLabel.Text = Strings.Get("SurveySummary") + survey.DataCompletamentoParsed;
            AnswerButton.IsVisible = !survey.completato;
            // da_completare only chooses which of the two answer texts the button shows.
            AnswerButton.Text = Strings.Get(survey.da_completare ? "CompleteSurvey" : "RespondSurvey");
            ResultButton.Text = Strings.Get("ViewResult");
            AnswerButton.MainColor = ResultButton.MainColor = Configs.MainColors[0];
        }
    }
}
